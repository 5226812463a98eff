using System;
namespace pdfMachineMerge
{
    public class WebServer
    {
        public static HttpServer.ProcessingResult returnFile(HttpServer.RequestContext context, string path) { throw new NotImplementedException(); }
    }
}
