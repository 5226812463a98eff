using HttpServer.Modules;
using System;
using System.Data.SQLite;
using static System.Web.HttpUtility;

namespace pdfMachineMerge {
	public class MergeFile : IModule {
		public HttpServer.ProcessingResult Process(HttpServer.RequestContext context) {
			if(context.Request.Uri.LocalPath.IndexOf("/mergeFiles/") < 0) {
				return HttpServer.ProcessingResult.Continue;
			}


			// the name part only, so a request cannot reach files outside the merge folder
			string path = Merge.mergeFilesDir + "\\" + 
				System.IO.Path.GetFileName(context.Request.Uri.LocalPath.Substring("/mergeFiles/".Length).Replace('\\', '/'));

			return WebServer.returnFile(context, path);
		}
	}
}
