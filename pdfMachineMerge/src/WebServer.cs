using System;
using System.IO;
using System.Net;
using System.Web;

namespace pdfMachineMerge {
	public class WebServer {
		/// <summary>
		/// Answers with the file and the content type of its extension, or 404 when there is no
		/// such file. The file is read shared, as the log is open for writing.
		/// </summary>
		public static HttpServer.ProcessingResult returnFile(HttpServer.RequestContext context, string path) {
			if(string.IsNullOrEmpty(path) || !File.Exists(path)) {
				context.Response.Status = HttpStatusCode.NotFound;
				return HttpServer.ProcessingResult.SendResponse;
			}

			context.Response.ContentType = MimeMapping.GetMimeMapping(path);
			using(FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
				fs.CopyTo(context.Response.Body);
			}
			return HttpServer.ProcessingResult.SendResponse;
		}
	}
}
