using DotLiquid;
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace pdfMachineMerge
{
	// converts html attachments to pdf via node and a headless chrome
	public class HtmlPrint
	{
		private static ILog log = LogManager.GetLogger("HtmlPrint");

		// it is much faster to have chrome saved as a running process.
		private static Process headlessChromeProc = null;

		public static void cleanup()
		{
			if (headlessChromeProc != null)
			{
				// Temp stationery files are only deleted when a browser was started, and only
				// those matching the pdfmm-* prefix doStationery uses.
				headlessChromeProc.Kill();
				headlessChromeProc = null;

				// delete all temp files created by chrome
				DirectoryInfo tmpd = new DirectoryInfo(Path.GetTempPath());
				foreach (FileInfo file in tmpd.EnumerateFiles("pdfmm-*.*"))
				{
					file.Delete();
				}
			}
		}

		public static void print(Merge merge, GeneratedEmail ge, GeneratedDoc gd)
		{
			string htmlFile = gd.docPath;
			string outputFile = gd.pdfFilePath;

			if (headlessChromeProc == null)
			{
				if (Program.exePath == null)
				{
					throw new Exception("The chrome or chromium browser is required to be installed in order to convert HTML attachments to PDF.");
				}
				string userDataDir = Program.getDataDir() + "chrome-data-dir";
				headlessChromeProc = Program.startProcessInBackground(Program.exePath, "--headless  --remote-debugging-port=29222 --remote-allow-origins=* \"--user-data-dir=" + userDataDir + "\" about:blank", null);
				// A fixed wait for the browser's debug port to come up before node connects.
				Thread.Sleep(3000);
			}

			string node = ".\\node";

			HtmlParms htmlParms = gd.attach.htmlParms;

			// call node to generate the pdf
			string args = "make-pdf.js ";
			args += String.Format("/in \"{0}\" {1} {2} {3} {4} ", htmlFile, htmlParms.margins.top, htmlParms.margins.bottom, htmlParms.margins.left, htmlParms.margins.right);
			args += "/out \"" + outputFile + "\" ";
			if (htmlParms.orientation == "Landscape")
				args += "/landscape true ";
			args += "/size " + htmlParms.pageSize + " ";

			// evalutate the liquid (there may be {{invars}} in the filenames
			Hash liquidVars = ge.getLiquidVars(gd.rowStart, gd.rowEnd);
			// add stationesry page options
			args += doStationery(liquidVars, htmlParms.stationeryFirst, "first");
			args += doStationery(liquidVars, htmlParms.stationeryLast, "last");
			args += doStationery(liquidVars, htmlParms.stationeryOdd, "odd");
			args += doStationery(liquidVars, htmlParms.stationeryEven, "even");
			args += doStationery(liquidVars, htmlParms.stationeryAll, "all");

			log.Info(args);

			Process proc = Program.startProcessInBackground(Path.Combine(".", "node", "node.exe"), args, node);

			string output = "";

			string line;
			// Stderr is read alongside, so a child that fills the stderr pipe does not block.
			Task<string> errorRead = proc.StandardError.ReadToEndAsync();
			while (proc.StandardOutput.EndOfStream == false)
			{
				line = proc.StandardOutput.ReadLine();
				output += line;
			}

			// Get the standard error output
			string error = errorRead.Result;

			string outlower = output.ToLower();
			string errorlower = error.ToLower();
			// Failure is detected by the words "error" or "exception" in either stream, not by the
			// exit code, so a harmless message containing those words also fails the job.
			if (((outlower.IndexOf("error") >= 0 || outlower.IndexOf("exception") >= 0) ||
				(errorlower.IndexOf("error") >= 0 || errorlower.IndexOf("exception") >= 0)))
			{
				string errorMsg = "The following command failed: node " + args + "\n" + output;
				if (error.Length > 0)
					errorMsg += "\nerror: " + error;

				log.Error(errorMsg);
				string userError = "Error calling node to generate PDF " + outputFile + ". Check log for details.";
				if (errorMsg.IndexOf("unable to save") != -1)
					userError += "<br><br>Perhaps the file is in use.";
				throw new Exception(userError);
			}
		}

		static string doStationery(Hash liquidVars, Stationery stat, string name)
		{
			string args = "";

			// A stationery entry with no file adds no arguments.
			if (String.IsNullOrEmpty(stat.filename))
				return args;

			// liquid evaluate it
			string template = File.ReadAllText(stat.filename);
			string newContents = TelvotroLiquid.run(liquidVars, template, "\n", true, "");
			// re-save it
			string newPath = stat.filename;
			// Only a template whose Liquid changed anything is copied; otherwise the original path
			// is passed unchanged.
			if (newContents != template)
			{
				// not in same directory as regular pages/attahcments, as this
				// may be deleted before node/chrome can save the actual files.
				newPath = Path.GetTempPath() + "\\pdfmm-" + Guid.NewGuid().ToString() + ".html";
				File.WriteAllText(newPath, newContents, Encoding.UTF8);
			}

			// now add it as an argument
			args = String.Format("/stationery-{0} \"{1}\" {2} {3} {4} {5} ", name, newPath,
						stat.margins.top, stat.margins.bottom, stat.margins.left, stat.margins.right);

			return args;
		}

	}
}
