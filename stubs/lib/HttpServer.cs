// Replacement for the HttpServer library (not served by NuGet), over System.Net.HttpListener, with
// the members the program calls: a server that asks its modules in order, and the request context
// they answer through.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace HttpServer
{
    public enum ProcessingResult { Continue, Abort, SendResponse }

    public interface IRequest { Uri Uri { get; } }

    public interface IResponse
    {
        HttpStatusCode Status { get; set; }
        string ContentType { get; set; }
        /// <summary>What is written here is sent when the module returns SendResponse.</summary>
        Stream Body { get; }
    }

    public class RequestContext
    {
        public IRequest Request;
        public IResponse Response;
    }

    class Request : IRequest
    {
        public Uri Uri { get; set; }
    }

    class Response : IResponse
    {
        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; }
        public Stream Body { get; } = new MemoryStream();
    }

    public class Server
    {
        List<Modules.IModule> modules = new List<Modules.IModule>();
        HttpListener listener;

        public void Add(Modules.IModule module)
        {
            modules.Add(module);
        }

        public void Start(IPAddress address, int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://" + address + ":" + port + "/");
            listener.Start();
            new Thread(accept) { IsBackground = true, Name = "HttpServer" }.Start();
        }

        public void Stop()
        {
            if (listener != null) listener.Close();
            listener = null;
        }

        void accept()
        {
            HttpListener l = listener;
            while (l.IsListening)
            {
                HttpListenerContext hc;
                try
                {
                    hc = l.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => process(hc));
            }
        }

        void process(HttpListenerContext hc)
        {
            RequestContext context = new RequestContext { Request = new Request { Uri = hc.Request.Url }, Response = new Response() };
            try
            {
                foreach (Modules.IModule module in modules)
                {
                    ProcessingResult result = module.Process(context);
                    if (result == ProcessingResult.Abort)
                    {
                        hc.Response.Abort();
                        return;
                    }
                    if (result == ProcessingResult.SendResponse)
                    {
                        send(hc.Response, context.Response);
                        return;
                    }
                }
                context.Response = new Response { Status = HttpStatusCode.NotFound };
            }
            catch (Exception)
            {
                context.Response = new Response { Status = HttpStatusCode.InternalServerError };
            }
            send(hc.Response, context.Response);
        }

        static void send(HttpListenerResponse hr, IResponse response)
        {
            try
            {
                hr.StatusCode = (int)response.Status;
                if (response.ContentType != null) hr.ContentType = response.ContentType;
                MemoryStream body = (MemoryStream)response.Body;
                hr.ContentLength64 = body.Length;
                body.WriteTo(hr.OutputStream);
                hr.Close();
            }
            catch (Exception)
            {
                hr.Abort(); // the client went away
            }
        }
    }
}

namespace HttpServer.Modules
{
    public interface IModule { HttpServer.ProcessingResult Process(HttpServer.RequestContext context); }
}
