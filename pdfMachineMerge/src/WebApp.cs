using log4net;
using log4net.Appender;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace pdfMachineMerge
{
    /// <summary>
    /// The calls that the page makes through JSONMarshler, and the headless start's merge.
    /// </summary>
    public class WebApp
    {
        static ILog log = LogManager.GetLogger("WebApp");

        /// <summary>
        /// The Google helper program (sheets, Gmail, Drive), beside this program.
        /// </summary>
        public static string googleHelperPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "googleHelper.exe");

        Merge merge;
        Thread mergeThread;
        HttpServer.Server webServer;

        public WebApp()
        {
            // The local web server serves the merged files and the log to the page.
            try
            {
                webServer = new HttpServer.Server();
                webServer.Add(new MergeFile());
                webServer.Add(new LogFile());
                webServer.Start(IPAddress.Loopback, int.Parse(ConfigurationManager.AppSettings["webServerPort"] ?? "8182"));
            }
            catch (Exception e)
            {
                log.Error("could not start the web server: " + e.Message);
            }
        }

        /// <summary>
        /// Starts a merge of the profile on its own thread; n above 0 runs only the first n emails.
        /// Returns null when started, else why not.
        /// </summary>
        public string startMerge(string profileId, int n)
        {
            if (mergeInProgress())
            {
                return "A merge is already in progress.";
            }
            EmailTemplate et = Program.getEmailTemplate(profileId);
            string err = et == null ? "template '" + profileId + "' not found." : et.validate(true);
            merge = new Merge(et, n);
            if (err != null)
            {
                merge.mergeStatus.updateStatus("stateError", err);
                return err;
            }
            mergeThread = new Thread(merge.run) { IsBackground = true };
            merge.mergeStatus.updateStatus("stateStarting", "");
            mergeThread.Start();
            return null;
        }

        public MergeStatus getMergeStatus()
        {
            return merge == null ? new MergeStatus() : merge.mergeStatus;
        }

        public bool mergeInProgress()
        {
            return mergeThread != null && mergeThread.IsAlive;
        }

        public void cancelMerge()
        {
            if (merge != null) merge.mergeStatus.cancel = true;
        }

        public void stopSimpleWebServer()
        {
            if (webServer != null) webServer.Stop();
        }

        /// <summary>
        /// Runs the Google helper program with these arguments and returns what it prints:
        /// "success..." or the error.
        /// </summary>
        public static string runGoogleAPI(string args)
        {
            log.Info("google helper: " + args);
            try
            {
                Process p = Program.startProcessInBackground(googleHelperPath, args);
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
            catch (Exception e)
            {
                return "error running the Google helper: " + e.Message;
            }
        }

        public static string runGmailSend(string emlFile, bool draft)
        {
            return runGoogleAPI("/send-gmail \"" + emlFile + "\"" + (draft ? " /draft" : ""));
        }

        /// <summary>
        /// The file of the log4net file appender.
        /// </summary>
        public static string getLogPath()
        {
            foreach (IAppender appender in LogManager.GetRepository().GetAppenders())
            {
                if (appender is FileAppender) return ((FileAppender)appender).File;
            }
            return null;
        }
    }
}
