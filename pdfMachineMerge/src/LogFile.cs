/*
 * Serves the log file at the exact path /logFile and passes every other request on to the next
 * module.
 */
using HttpServer.Modules;
using System;
using System.Data.SQLite;
using static System.Web.HttpUtility;
using log4net;

namespace pdfMachineMerge {
	public class LogFile : IModule {
		public HttpServer.ProcessingResult Process(HttpServer.RequestContext context) {
			if(context.Request.Uri.LocalPath != "/logFile") {
				return HttpServer.ProcessingResult.Continue;
			}

			string fileName = WebApp.getLogPath();
			return WebServer.returnFile(context, fileName);
		}

	}
}
