namespace HttpServer
{
    public enum ProcessingResult { Continue, Abort, SendResponse }
    public class RequestContext { public IRequest Request; }
    public interface IRequest { System.Uri Uri { get; } }
}
namespace HttpServer.Modules
{
    public interface IModule { HttpServer.ProcessingResult Process(HttpServer.RequestContext context); }
}
namespace HttpServer
{
    public class Server { public void Add(Modules.IModule m) { } public void Start(System.Net.IPAddress a, int port) { } public void Stop() { } }
}
