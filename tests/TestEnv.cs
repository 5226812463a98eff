using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pdfMachineMerge.Tests
{
    /// <summary>
    /// The program's output folder, and a fresh data folder for each test that needs one.
    /// </summary>
    static class TestEnv
    {
        public static readonly string programDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "pdfMachineMerge", "bin", "Debug"));

        /// <summary>
        /// Points the program's data folder (and Mono's registry, through HOME) at a new temp
        /// folder, runs from the output folder, and makes what Program.Main makes at first start.
        /// </summary>
        public static string newDataDir(string sendMode = "dontSend")
        {
            string home = Path.Combine(Path.GetTempPath(), "pdfmm-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
            Directory.SetCurrentDirectory(programDir);
            LANG.init();
            Directory.CreateDirectory(Program.getDataDir() + "emails");
            Directory.CreateDirectory(Program.getDataDir() + "merge-profiles");
            using (Db db = new Db()) { db.makeTables(); }
            Program.saveConfig(new Config() { sendModeSetting = sendMode, testModeEmail = "test@example.com", testModeNumberToSend = "All emails" });
            return home;
        }

        /// <summary>
        /// data.csv with columns ID, name, email: a row for each of the comma-separated address
        /// names (ID 1.., name Name0.., email name@example.com).
        /// </summary>
        public static string makeCsv(string home, string emails)
        {
            string csv = "ID,name,email\n";
            string[] to = emails.Split(',');
            for (int i = 0; i < to.Length; i++) csv += (i + 1) + ",Name" + i + "," + to[i] + "@example.com\n";
            File.WriteAllText(Path.Combine(home, "data.csv"), csv);
            return Path.Combine(home, "data.csv");
        }

        public static string makePdf(string home, int pages)
        {
            PdfSharp.Pdf.PdfDocument doc = new PdfSharp.Pdf.PdfDocument();
            for (int i = 0; i < pages; i++) doc.AddPage();
            doc.Save(Path.Combine(home, "template.pdf"));
            return Path.Combine(home, "template.pdf");
        }

        public static Config loadConfig()
        {
            return (Config)Serializer.deSerialize(File.ReadAllText(Program.getDataDir() + "config.json"));
        }

        public static void setConfig(Action<Config> change)
        {
            Config config = loadConfig();
            change(config);
            Program.saveConfig(config);
        }

        public static EmailTemplate saveProfile(string dataSource, string body, params PdfAttach[] attachments)
        {
            EmailTemplate et = new EmailTemplate() { id = Guid.NewGuid().ToString(), name = "test", dataSourceFile = dataSource, dataSheet = "" };
            et.emailParms.toAddress = "{{email}}";
            et.emailParms.subject = "Hello {{name}}";
            et.pdfAttachments.AddRange(attachments);
            Program.saveEmailTemplate(et);
            Program.saveEmailBody(et.id, body);
            return et;
        }

        public static MergeStatus runMerge(WebApp wa, string profileId)
        {
            Assert.Null(wa.startMerge(profileId, 0));
            MergeStatus status;
            do {
                Thread.Sleep(100);
                status = wa.getMergeStatus();
            } while (wa.mergeInProgress());
            return status;
        }

        /// <summary>
        /// Runs pdfMachineMerge.exe from its output folder with HOME at home; returns its output.
        /// </summary>
        public static string runProgram(string home, string args, int timeoutMs = 120000)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "pdfMachineMerge.exe " + args) { WorkingDirectory = programDir, UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(timeoutMs));
                return output;
            }
        }
    }
}
