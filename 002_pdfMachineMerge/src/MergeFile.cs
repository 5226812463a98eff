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


			string path = Merge.mergeFilesDir + "\\" + 
				context.Request.Uri.LocalPath.Substring("/mergeFiles/".Length);

			return WebServer.returnFile(context, path);
		}
	}
}
