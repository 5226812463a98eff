/*
 * Starts the built pdfMachineMerge.exe under mono as a child process, with HOME at a new temp
 * folder and XDG_DATA_HOME removed. This makes the program's data folder land at
 * HOME/.local/share/pdfMachine merge, the path dataDir mirrors. The tests check what the program
 * creates on its first start, how it converts and backs up an old-format profile once per build,
 * and how a refused registration ends up in its log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace pdfMachineMerge.Tests
{
    /// <summary>
    /// The program as its README starts it: pdfMachineMerge.exe from its output folder.
    /// </summary>
    public class ProgramTests
    {
        static string newHome()
        {
            // Only the path is built here; the folder does not exist until the program creates it.
            return Path.Combine(Path.GetTempPath(), "pdfmm-home-" + Guid.NewGuid().ToString("N"));
        }

        static string dataDir(string home)
        {
            // This is the XDG default data location under $HOME/.local/share, which applies
            // because runProgram removes XDG_DATA_HOME.
            return Path.Combine(home, ".local", "share", "pdfMachine merge");
        }

        [Fact]
        public void FirstStartMakesTheDataFolderAndRunsAStoredProfileHeadless()
        {
            string home = newHome();
            // An unknown profile id still lets first-start setup run before the lookup fails.
            Assert.Contains("template 'nosuch' not found.", TestEnv.runProgram(home, "nosuch"));
            string data = dataDir(home);
            Assert.True(File.Exists(Path.Combine(data, "mergedb.s3db")));
            Assert.True(File.Exists(Path.Combine(data, "config.json")));
            // First start is expected to leave four profile files in merge-profiles.
            Assert.Equal(4, Directory.GetFiles(Path.Combine(data, "merge-profiles"), "*.json").Length);

            File.WriteAllText(Path.Combine(home, "data.csv"), "ID,name,email\n1,Ann,ann@example.com\n2,Bob,bob@example.com\n");
            EmailTemplate et = new EmailTemplate() { id = "p1", name = "csv", dataSourceFile = Path.Combine(home, "data.csv"), dataSheet = "" };
            et.emailParms.toAddress = "{{email}}";
            et.emailParms.subject = "For {{name}}";
            // Profile files are named id---name.json. This profile has no PDF attachments, so the
            // run reports 0/0 PDFs and two emails.
            File.WriteAllText(Path.Combine(data, "merge-profiles", "p1---csv.json"), Serializer.serialize(et));

            string output = TestEnv.runProgram(home, "p1");

            Assert.Contains("Status: stateComplete, PDF's generated: 0/0,  emails sent: 2/2", output);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(data, "emails"), "*.eml").Length);
        }

        [Fact]
        public void OldFormatProfileIsConvertedWithBackupsAtFirstStartOfABuild()
        {
            string home = newHome();
            string profiles = Path.Combine(dataDir(home), "merge-profiles");
            Directory.CreateDirectory(profiles);
            // The profile is given the old format: an inline body, a null dataSheet, the disabled
            // flag and openPwdFieldName.
            EmailTemplate et = new EmailTemplate() { id = "old", name = "old", dataSourceFile = "x.csv", dataSheet = null };
            et.emailParms.body = "<p>inline</p>";
            PdfAttach pa = new PdfAttach() { templateFile = "t.pdf", pdfAttachmentName = "a", disabled = true };
            pa.ss.openPwdFieldName = "Pwd";
            et.pdfAttachments.Add(pa);
            File.WriteAllText(Path.Combine(profiles, "old---old.json"), Serializer.serialize(et));
            // A config.json that already exists gives the conversion a config to back up as well.
            File.WriteAllText(Path.Combine(dataDir(home), "config.json"), Serializer.serialize(new Config()));

            // The lookup of 'nosuch' fails, but the conversion is expected to have happened at
            // start, before that lookup.
            TestEnv.runProgram(home, "nosuch");

            EmailTemplate converted = EmailTemplate.deSerialize(Path.Combine(profiles, "old---old.json"));
            Assert.Equal("", converted.emailParms.body);
            Assert.Equal("", converted.dataSheet);
            // The inline body moves into old.html beside the profile, and the profile's own body
            // becomes empty.
            Assert.Equal("<p>inline</p>", File.ReadAllText(Path.Combine(profiles, "old.html")));
            // openPwdFieldName Pwd becomes the merge field {{Pwd}} in openPassword.
            Assert.Equal("{{Pwd}}", converted.pdfAttachments[0].ss.openPassword);
            Assert.Equal("disabled", converted.pdfAttachments[0].enableState);
            Assert.Single(Directory.GetFiles(dataDir(home), "config-backup-*.json"));
            string backup = Directory.GetDirectories(dataDir(home), "merge-profiles-backup-*").Single();
            // The backup folder keeps the profile as it was before conversion.
            Assert.Equal(et.emailParms.body, EmailTemplate.deSerialize(Path.Combine(backup, "old---old.json")).emailParms.body);

            // The same build starts again without converting or backing up again.
            TestEnv.runProgram(home, "nosuch");
            // A second start of the same build must not add another profiles backup.
            Assert.Single(Directory.GetDirectories(dataDir(home), "merge-profiles-backup-*"));
        }

        [Fact]
        public void RegistrationIsRefusedByTheLicenceServer()
        {
            string home = newHome();
            ProcessStartInfo psi = new ProcessStartInfo("mono", "pdfMachineMerge.exe -doRegoWithUI SOME-KEY") { WorkingDirectory = TestEnv.programDir, UseShellExecute = false };
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
            string log = Path.Combine(dataDir(home), "pdfMachineMerge.log");
            using (Process p = Process.Start(psi))
            {
                // The refusal is logged, then shown in a message box that waits for the user.
                for (int i = 0; i < 600 && !(File.Exists(log) && File.ReadAllText(log).Contains("registering :")); i++) Thread.Sleep(100);
                if (!p.HasExited) p.Kill();
            }
            // Single requires exactly one registering line in the log.
            string line = File.ReadAllLines(log).Single(l => l.Contains("registering :"));
            Assert.Contains("refused", line.ToLower());
            // The licence check, run in this test process for the build's exe date, is expected to
            // fail.
            Assert.False(mailer.Mailer.isValidLicense(mailer.Mailer.getExeDate()));
        }
    }
}
