/*
 * Entry point and shared helpers for a desktop mail-merge tool that keeps its settings, merge
 * profiles and email bodies as files under the user's local application-data folder. Main checks
 * the processor, enforces one instance per user and creates the data folders and database. It then
 * migrates or backs up settings when the build changes, optionally starts a helper print process,
 * and either runs a single merge from the command line or opens the main form over a local web UI.
 * The profile and body file helpers share syncLock so that reads and writes of those files do not
 * interleave. Rc4String hex-encodes RC4-processed strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;
using log4net;
using mailer;
using Microsoft.Win32;

namespace pdfMachineMerge {
    static class Program {
        public static WebApp app = null;
        public static JSONMarshler jsonMarshler = null;
        public static DateTime lastPingTime;
        public static List<String> filesToDelete = new List<string>();
        public static String title = "pdfMachine merge";
        /// <summary>
        /// Guards reads and writes of profile JSON and email body files in this class;
        /// getEmailTemplate takes it and then calls getEmailBody, which takes it again, which works
        /// because C# locks are re-entrant on the same thread.
        /// </summary>
        public static Object syncLock = new object();

        public static bool isLicensed = false;

        public static Form1 form;

        public static string exePath;

        /// <summary>
        /// Machine type that IsWow64Process2 reports as the native machine on an ARM64 host; Main
        /// compares against it.
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_ARM64 = 0xAA64;

        public enum ProcessDpiAwareness
        {
            ProcessDpiUnaware = 0,
            ProcessSystemDpiAware = 1,
            ProcessPerMonitorDpiAware = 2
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool IsWow64Process2(IntPtr hProcess, out ushort processMachine, out ushort nativeMachine);

        [DllImport("Shcore.dll")]
        private static extern int SetProcessDpiAwareness(ProcessDpiAwareness value);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern void OutputDebugString(string message);

        public static void exit() {
            LogManager.GetLogger("shutdown").Info("exit called");
            Application.Exit();
        }

        /// <summary>
        /// The result always ends in a backslash, so callers append file and folder names directly,
        /// as in getDataDir() + "config.json".
        /// </summary>
        public static string getDataDir() {
            return Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\pdfMachine merge\";
        }

        public static string getExamplesDir() {
            // Derived from the web folder path, so it throws whenever getWebDir throws.
            return getWebDir().Replace(@"\dist\", @"\examples\");
        }

        /// <summary>
        /// Resolved from the current working directory rather than the executable's location, so
        /// launching from another folder makes this throw.
        /// </summary>
        public static string getWebDir() {
            string webDir = Directory.GetCurrentDirectory() + @"\dist\";

            if (Directory.Exists(webDir)) {
                return webDir;
            }
            else {
                throw new Exception("could not locate directory 'dist' - run app from its installed directory");
            }
        }

        public static string getVersion() {
            return AssemblyName.GetAssemblyName(Assembly.GetAssembly(typeof(Program)).Location).Version.ToString();
        }

        public static void saveEmailTemplate(EmailTemplate et) {
            String filename = et.getEmailTemplateFilename();
            lock (syncLock) {
                File.WriteAllText(filename, Serializer.serialize(et));
            }
        }

        /// <summary>
        /// Any read failure, including a profile that has no body file yet, yields an empty body
        /// instead of an exception.
        /// </summary>
        public static String getEmailBody(String id) {
            lock (syncLock) {
                try {
                    return File.ReadAllText(getEmailBodyFileName(id));
                }
                catch (Exception) {
                    return "";
                }
            }
        }

        /// <summary>
        /// Each character is drawn from codes 65 to 90 (A to Z); for example, NextDouble 0.5 gives
        /// floor(13 + 65) = 78, which is 'N'. Lowercasing happens once at the end.
        /// </summary>
        public static String RandomString(int size, bool lowerCase) {
            StringBuilder builder = new StringBuilder();
            Random random = new Random();
            for (int i = 0; i < size; i++) {
                char ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }

            if (lowerCase) {
                return builder.ToString().ToLower();
            }

            return builder.ToString();
        }



        public static void saveEmailBody(String id, String html) {
            lock (syncLock) {
                File.WriteAllText(getEmailBodyFileName(id), html);
            }
        }

        public static String getEmailBodyFileName(String id) {
            return getDataDir() + "merge-profiles/" + id + ".html";
        }

        public static String getEmailTemplateFilename(String templateId) {
            // Returns the first .json profile whose full path contains the id at an index above 0,
            // or null when none matches. Since the path starts with the data folder, a real match
            // is never at index 0.
            String[] filenames = Directory.GetFiles(getDataDir() + "merge-profiles", "*.json");
            for (int i = 0; i < filenames.Length; i++) {
                if (filenames[i].IndexOf(templateId) > 0) {
                    return filenames[i];
                }
            }
            return null;
        }

        public static EmailTemplate getEmailTemplate(String templateId) {
            lock (syncLock) {
                String filename = getEmailTemplateFilename(templateId);
                // A missing profile gives null rather than an exception; runNoUI depends on this
                // to report an unknown template id.
                if (string.IsNullOrEmpty(filename)) { return null; }
                EmailTemplate et = EmailTemplate.deSerialize(filename);
                // The body is stored in a separate .html file named by the id, so it is loaded
                // back into the template here.
                et.emailParms.body = getEmailBody(et.id);
                return et;
            }
        }

        /// <summary>
        /// Upgrades each profile JSON file in place. It fills a null dataSheet, moves an inline
        /// body into its own .html file, and turns password field names into {{field}}
        /// placeholders. It also maps the old disabled flag to enableState, and shows the SMS or
        /// rows-to-emails tabs where those features are in use. A file is rewritten only when at
        /// least one change was made.
        /// </summary>
        private static void convertOldFormatMergeProfiles() {
            string[] templateFiles = Directory.GetFiles(getDataDir() + "/merge-profiles");
            foreach(String file in templateFiles) {
                if (file.EndsWith(".json")) {
                    EmailTemplate et = EmailTemplate.deSerialize(file);
                    bool dirty = false;
                    if (string.IsNullOrEmpty(et.dataSheet)) { 
                        et.dataSheet = ""; 
                        dirty = true; 
                    }
                    if (!string.IsNullOrEmpty(et.emailParms.body)) {
                        // The inline body is written out only if no .html file exists for the path
                        // prefix before "---", so an existing body file is never overwritten. The
                        // inline copy is always cleared afterwards.
                        int i = file.IndexOf("---");
                        if (!File.Exists(file.Substring(0, i) + ".html")) {
                            saveEmailBody(et.id, et.emailParms.body);
                        }
                        et.emailParms.body = "";
                        dirty = true;
                    }

                    foreach (PdfAttach pa in et.pdfAttachments) {
                        if (!string.IsNullOrEmpty(pa.ss.openPwdFieldName) && string.IsNullOrEmpty(pa.ss.openPassword)) {
                            // For example, openPwdFieldName "Pwd" becomes openPassword "{{Pwd}}",
                            // so the password is taken from that merge field. The old field name
                            // is then dropped.
                            pa.ss.openPassword = "{{" + pa.ss.openPwdFieldName + "}}";
                            pa.ss.openPwdFieldName = null;
                            dirty = true;
                        }
                        if (!string.IsNullOrEmpty(pa.ss.permPwdFieldName) && string.IsNullOrEmpty(pa.ss.permPassword)) {
                            pa.ss.permPassword = "{{" + pa.ss.permPwdFieldName + "}}";
                            pa.ss.permPwdFieldName = null;
                            dirty = true;
                        }
                        if (pa.disabled) {
                            pa.disabled = false;
                            pa.enableState = "disabled";
                            dirty = true;
                        }
                    } // end for each pdfattachment

                    if (et.sms.enabled) {
                        et.showSMSTab = true;
                        dirty = true;
                    }

                    // Any rows-to-emails method other than one email per row makes that tab
                    // visible.
                    if (et.rowsToEmailsMethod != "each_row_generates_email") {
                        et.showRowsToEmailTab = true;
                        dirty = true;
                    }

                    if (dirty) {
                        File.WriteAllText(file, Serializer.serialize(et));
                    }
                } // end if ends with .json
            } // end foreach file
        }


        /// <summary>
        /// Writes config.json without its templates, then writes each template to its own file. The
        /// list is detached before serializing and reattached afterwards, so the caller's config
        /// still holds every template when this returns.
        /// </summary>
        public static void saveConfig(Config cfg) {

            String filename = getDataDir() + "config.json";

            List<EmailTemplate> saveEmailTemplates = new List<EmailTemplate>();
            foreach (EmailTemplate et in cfg.emailTemplates) {
                saveEmailTemplates.Add(et);
            }

            // clear em so we don't save em in config.json
            cfg.emailTemplates.Clear();

            File.WriteAllText(filename, Serializer.serialize(cfg));

            cfg.emailTemplates = saveEmailTemplates;
            // now save em
            foreach (EmailTemplate et in cfg.emailTemplates) {
                File.WriteAllText(et.getEmailTemplateFilename(), Serializer.serialize(et));
            }
        }

        /// <summary>
        /// Returns true when the recorded per-user build is missing or older than the installed
        /// build. The installed build comes from the machine registry value or, failing that, the
        /// assembly version. Versions are compared token by token as integers. A recorded build
        /// with more tokens counts as not new, one with fewer counts as new, and any non-numeric
        /// token counts as new.
        /// </summary>
        private static bool checkNewBuild() {
            // check the build number against the registry. if they are different, then backup the files
            RegistryKey machineRegKey = Registry.LocalMachine;
            String machineRegPath = "Software\\pdfMachineMerge\\";
            machineRegKey = machineRegKey.OpenSubKey(machineRegPath);
            object installedVersion;
            if (machineRegKey == null) {
                installedVersion = Program.getVersion();
            }
            else {
                installedVersion = machineRegKey.GetValue("Build");
                if (installedVersion == null) {
                    installedVersion = Program.getVersion();
                }
            }
            RegistryKey regKey = Registry.CurrentUser;
            String regPath = "Software\\pdfMachineMerge\\";
            regKey = regKey.OpenSubKey(regPath, true);

            if (regKey == null) {
                // No per-user key means the app has never recorded a build for this user, so the
                // first run is treated as a new build.
                return true;
            }
            object recordedVersion = regKey.GetValue("Build");
            if (recordedVersion == null) {
                return true;
            }

            string[] installedVersionTokens = installedVersion.ToString().Split('.');
            string[] recordedVersionTokens = recordedVersion.ToString().Split('.');

            if (recordedVersionTokens.Length > installedVersionTokens.Length) {
                return false;
            }
            if (recordedVersionTokens.Length < installedVersionTokens.Length) {
                return true;
            }
            // Example: installed 1.1.10069 against recorded 1.0.9000 differ at the second token,
            // and 1 > 0 returns true. Recorded 1.2.0 against installed 1.1.5 returns false, and
            // equal versions fall through to false.
            for (int i = 0; i < recordedVersionTokens.Length; i++) {
                try {
                    int installed = int.Parse(installedVersionTokens[i]);
                    int recorded = int.Parse(recordedVersionTokens[i]);
                    if (installed == recorded) { continue; }
                    return installed > recorded;
                }
                catch (FormatException) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Records the installed build under the user's key, creating the key if needed, so the
        /// next checkNewBuild compares equal and returns false.
        /// </summary>
        private static void updateBuild() {
            // check the build number against the registry. if they are different, then backup the files
            RegistryKey machineRegKey = Registry.LocalMachine;
            String machineRegPath = "Software\\pdfMachineMerge\\";
            machineRegKey = machineRegKey.OpenSubKey(machineRegPath);
            object installedVersion;
            if (machineRegKey == null) {
                installedVersion = Program.getVersion();
            } else {
                installedVersion = machineRegKey.GetValue("Build");
                if (installedVersion == null) {
                    installedVersion = Program.getVersion();
                }
            }
            RegistryKey regKey = Registry.CurrentUser;
            String regPath = "Software\\pdfMachineMerge\\";
            regKey = regKey.OpenSubKey(regPath, true);

            if (regKey == null) {
                regKey = Registry.CurrentUser.CreateSubKey(regPath);
            }

            regKey.SetValue("Build", installedVersion);
        }

        /// <summary>
        /// Needs the data and merge-profiles folders to exist already, since it lists that folder
        /// without checking; Main creates them first. On a new build, config.json and every profile
        /// file are copied to timestamped backups. The build is then recorded, so the backup
        /// happens once.
        /// </summary>
        private static void checkConfigFile() {
            String configFilename = Program.getDataDir() + "config.json";
            ILog log = LogManager.GetLogger("checkConfigFile");

            bool newBuild = checkNewBuild();

            // we're moving to a single file, email template approach, so on first startup of a new build
            // create a backup of existing files, and convert the email templates to single files
            if (newBuild) {
                // Hyphens replace colons in the time part because colons are not allowed in
                // Windows file names.
                String tstamp = System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                try {
                    if (File.Exists(configFilename)) {
                        String bkupFilename = configFilename.Replace("config.json", "config-backup-" + tstamp + ".json");
                        File.Copy(configFilename, bkupFilename);
                        log.Info("Saved config file: " + bkupFilename);
                    }
                } catch (Exception e) {
                    log.Error("Failed to backup the config file [" + configFilename + "]: " + e.ToString());
                }
                String backupDir = Program.getDataDir() + "merge-profiles-backup-" + tstamp;
                String profilesDir = Program.getDataDir() + "merge-profiles";
                String[] fileNames = Directory.GetFiles(profilesDir);
                // The backup folder is created only when there is at least one profile file to
                // copy, and only on the first iteration.
                bool needToMake = true;
                foreach (String name in fileNames) {

                    try {
                        if (needToMake) {
                            Directory.CreateDirectory(backupDir);
                        }
                        needToMake = false;
                        File.Copy(name, name.Replace(profilesDir, backupDir));
                    }
                    catch (Exception e) {
                        log.Error("Failed to backup the merge profiles file [" + name + "]: " + e.ToString());
                    }
                }

                // now make sure the backup works only once
                updateBuild();

            }

            Config config = null;
            try {
                // A missing or unreadable config is replaced with a default one that is saved
                // straight away, so the later steps always have a config.
                config = (Config)Serializer.deSerialize(File.ReadAllText(configFilename));
            }
            catch (System.Exception) {
                log.Info("could not de-serialize config file, creating new one");
                config = new Config();
                Program.saveConfig(config);
            }

            // convert merge profiles to json, and fill in any missing fields for version 1.1.10069
            if (config.emailTemplates.Count > 0) {
                if (newBuild) {
                    MessageBox.Show("This version has different a data structure than 1.0.xxxx.xxxxx builds.  \n\nIf you wish to roll back to an earlier version at some point, you need to immediately backup the directory:\n\n" + getDataDir(), "pdfMachine merge - IMPORTANT UPGRADE NOTE");

                }
                // give every email template an id
                foreach (EmailTemplate et in config.emailTemplates) {
                    if (string.IsNullOrEmpty(et.id)) {
                        et.id = System.Guid.NewGuid().ToString();
                    }
                }
                saveConfig(config);
                
            }

            if (newBuild) {
                // After migration the templates live only in their own files, so the in-memory
                // list is emptied before saving.
                config.emailTemplates.Clear();
                config.viewAboutAtStartup = true;
                convertOldFormatMergeProfiles();
                String[] possibleValues = { "1 selected", "5 selected", "First row", "First 5", "All emails", "All selected emails" };
                // An unrecognised test-mode value is reset to the first option, "1 selected".
                if (!possibleValues.Contains(config.testModeNumberToSend)) {
                    config.testModeNumberToSend = possibleValues[0];
                }

                saveConfig(config);
                MakeExampleProfiles.ensureExamplesExist();
            }
        }

        /// <summary>
        /// Runs without a window. The first argument is either the registration switch, followed by
        /// a key, or a merge profile id. A merge is started and polled every 500 ms until it
        /// completes, is cancelled or fails, and the final counts are written to the console and
        /// the log.
        /// </summary>
        private static void runNoUI(String[] args) {
            ILog log = LogManager.GetLogger("runNoUI");
            long exeDate = Mailer.getExeDate();
            if (args[0].IndexOf("-doRegoWithUI") != -1) {
                if (args.Length < 2) {
                    log.Info("Command line mode detected, with no key.");
                    return;
                }
                String msg = Mailer.doRegister(args[1], exeDate);
                log.Info("Command line mode detected, registering : " + msg);
                MessageBox.Show(msg);
                return;
            }
            // The license state is read before the merge starts, since isLicensed is a shared
            // field.
            isLicensed = Mailer.isValidLicense(exeDate);

            String templateId = args[0];
            log.Info("Command line mode detected, template: " + templateId);
            WebApp wa = new WebApp();
            if (getEmailTemplate(templateId) == null) {
                String msg = "template '" + templateId + "' not found. ";
                Console.WriteLine(msg);
                log.Error(msg);
                return;
            }
            wa.startMerge(templateId, 0);
            MergeStatus status;
            do {
                Thread.Sleep(500);
                status = wa.getMergeStatus();
            } while (status.state != "stateComplete" && status.state != "stateCancelled" && status.state != "stateError");
            // Prints, for example, "Status: stateComplete, PDF's generated: 10/10,  emails sent:
            // 10/10 ".
            String retStr = String.Format("Status: {0}, PDF's generated: {1}/{2},  emails sent: {3}/{4} ", status.state, status.numDocsPrinted, status.maxDocs, status.numEmailsSent, status.maxEmails);
            Console.WriteLine(retStr);
            log.Info(retStr);

        }

        public static bool isProcessRunning(String procName) {
            return Program.countInstances(procName) >= 1;
        }

        /// <summary>
        /// Counts only processes of the given name that are owned by the current user. It asks WMI
        /// for each process's owner, and a GetOwner return value of 0 means the owner was found.
        /// Other users' instances on the same machine are not counted.
        /// </summary>
        public static int countInstances(String procName) {
            String myUser = Environment.UserName;
            int num = 0;
            foreach (Process proc in Process.GetProcessesByName(procName)) {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_Process Where ProcessID = " + proc.Id);
                foreach (ManagementObject mo in searcher.Get()) {
                    String[] oResult = new String[] { string.Empty, string.Empty };
                    int iReturnVal = Convert.ToInt32(mo.InvokeMethod("GetOwner", oResult));

                    if (iReturnVal == 0 && myUser == oResult[0]) {
                        num++;
                    }
                }
            } // end foreach
            return num;
        }

        /// <summary>
        /// UseShellExecute must be false for standard output and error to be redirected. Both are
        /// redirected here, and the started process is returned to the caller.
        /// </summary>
        public static Process startProcessInBackground(string exePath, string args, string workingDir = null) {
            Process p = new Process();
            p.StartInfo.FileName = exePath;
            p.StartInfo.Arguments = args;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.UseShellExecute = false;
            if (workingDir != null) {
                p.StartInfo.WorkingDirectory = workingDir;
            }

            p.Start();
            return p;
        }

        /// <summary>
        /// Looks for the browser's App Paths entry in the machine registry, then the user registry,
        /// then a Chromium install's launch command line, and returns null when none is found. One
        /// leading and one trailing quote are removed, so "C:\x\chrome.exe" in quotes becomes
        /// C:\x\chrome.exe.
        /// </summary>
        private static String getChromePath() {
            String chromePath = null;
            ILog log = LogManager.GetLogger("getChromePath");

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe")) {
                if (key != null) {
                    // A null name reads the key's default value, which holds the executable path.
                    chromePath = key.GetValue(null).ToString();
                }
            }
            if (string.IsNullOrEmpty(chromePath)) {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe")) {
                    if (key != null) {
                        chromePath = key.GetValue(null).ToString();
                    }
                }
            }

            if (string.IsNullOrEmpty(chromePath)) {
                log.Info("chrome not detected, looking for chromium");
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Chromium")) {
                    if (key != null) {
                        Object o = key.GetValue("InstallerSuccessLaunchCmdLine");
                        if (o != null) {
                            chromePath = o.ToString();
                        }
                    }
                }
                if (string.IsNullOrEmpty(chromePath)) { return null; }
            }

            if (chromePath.StartsWith("\"")) {
                chromePath = chromePath.Substring(1);
            }
            if (chromePath.EndsWith("\"")) {
                chromePath = chromePath.Substring(0, chromePath.Length - 1);
            }
            return chromePath;
        }

        [STAThread]
        static void Main(string[] args) {

            // Execute the IsWow64Process2 Win32 API function. This Win32
            // API function determines whether a specified process is running
            // under WOW64 on an ARM64 machine.
            ushort processMachine = 0, nativeMachine = 0;
            bool bres = false;
            try {
                bres = IsWow64Process2(
                    Process.GetCurrentProcess().Handle, out processMachine, out nativeMachine);
            } catch (EntryPointNotFoundException) {
                // Windows before 10 version 1709 lacks the function; no ARM64 host is that old.
            }

            // The check runs only when the API call succeeded; on systems without the function,
            // bres stays false and startup continues.
            if (bres && nativeMachine == IMAGE_FILE_MACHINE_ARM64) {
                MessageBox.Show("Sorry, pdfMachine merge is not ARM64 compatible", "Error - Processor Mismatch", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            SetProcessDpiAwareness(ProcessDpiAwareness.ProcessPerMonitorDpiAware);
            LANG.init();

            // The count includes this process, so any count above 1 means another instance is
            // already running for the same user.
            if (Program.countInstances("pdfmachinemerge") > 1) {
                MessageBox.Show("Only one instance of pdfMachine merge can be run at one time", "pdfMachine merge is already running");
                return;
            }
            String dataDir = Program.getDataDir();
            if (!Directory.Exists(dataDir)) { Directory.CreateDirectory(dataDir); }
            String emailDir = dataDir + "emails";
            if (!Directory.Exists(emailDir)) { Directory.CreateDirectory(emailDir); }
            String templatesDir = Program.getDataDir() + "merge-profiles";
            if (!Directory.Exists(templatesDir)) { Directory.CreateDirectory(templatesDir); }
            // The database tables are created only when the database file does not exist yet.
            if (!File.Exists(dataDir + "mergedb.s3db")) {
                Db db = new Db();
                db.makeTables();
                db.Dispose();
            }

            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            log4net.Config.XmlConfigurator.Configure();
            ILog log = LogManager.GetLogger("global");
            log.Info("Application_Start ");
            log.Info("Build = " + getVersion());

            // Logging is configured before this call because checkConfigFile writes to the log.
            Program.checkConfigFile();

            // The helper is started only if the printer registry settings ask for PDFs to be
            // generated through it and it is not already running. The 64-bit driver folder is
            // tried first, then the 32-bit one.
            if (RegUtils.usePdfmachineToGeneratePDF() && !Program.isProcessRunning("bgsmsnd")) {
                String helperPath = "c:\\Windows\\System32\\spool\\drivers\\x64\\3\\bgsmsnd.exe";
                if (!File.Exists(helperPath)) {
                    helperPath = "c:\\Windows\\System32\\spool\\drivers\\W32X86\\3\\bgsmsnd.exe"; // will fail if not exist
                }
                if (!System.IO.File.Exists(helperPath)) {
                    log.Error("pdfMachine not installed, no bgsmsnd.exe found");
                    if (MessageBox.Show("It does not look like pdfMachine is installed.  Please download and install pdfMachine from https://www.vendor.example/download. Visit now?", "pdfMachine not installed", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                        Process.Start("https://www.vendor.example/download");
                    }
                    return;
                } else {
                    Program.startProcessInBackground(helperPath, "");
                }
            }

            // Any command-line argument switches to the windowless mode, and the app exits when
            // that merge finishes.
            if (args.Length > 0) {
                Program.exePath = Program.getChromePath();
                Program.runNoUI(args);
                return;
            }

            String htmlFilename = Program.getWebDir() + "index.html";
            Program.exePath = Program.getChromePath();

            String userDataFolder = Program.getDataDir() + "webview2-data-dir";

            Program.app = new WebApp();
            Program.jsonMarshler = new JSONMarshler(Program.app);

            Program.form = new Form1(htmlFilename, userDataFolder);
            Application.Run(Program.form);
            // Application.Run returns only after the form closes, so a merge still running at that
            // point is cancelled before the web server is stopped.
            if (Program.app.mergeInProgress()) {
                LogManager.GetLogger("global").Info("pdfMachine merge closed while merge still in progress");
                app.cancelMerge();
            }
            Program.app.stopSimpleWebServer();
            Mailer.analLogLast();
            log.Info("exiting");
        }

        private static void setFeatureBrowserEmulation(ref ILog log) {
            RegistryKey rk = null;
            String feature = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            try {
                rk = Registry.CurrentUser.OpenSubKey(feature, true);
            }
            catch (Exception) { }

            if (rk == null) {
                try {
                    rk = Registry.CurrentUser.CreateSubKey(feature);
                }
                catch (Exception) { }
            }

            if (rk == null) {
                log.Error("failed to set registry feature browser emulation mode");
                return;
            }

            rk.SetValue("pdfMachineMerge.exe", 11001, RegistryValueKind.DWord);
            rk.Close();
        }

        private static void Application_ApplicationExit(object sender, EventArgs e) {
        }

        /// <summary>
        /// Returns false for null or for a path that neither has a colon after its first character
        /// nor starts with a backslash. For example, "C:\out" and "\\server\share" pass but "out"
        /// fails. An existing folder returns true without being created.
        /// </summary>
        public static bool makeDir(String dirName) {
            if (dirName == null) return false;
            if (dirName.IndexOf(':') <= 0 && dirName.IndexOf('\\') != 0) return false;
            if (!Directory.Exists(dirName)) {
                try {
                    Directory.CreateDirectory(dirName);
                }
                catch (System.Exception) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each of the 16 random bytes is written as unpadded hex, so 10 becomes "A" and 255
        /// becomes "FF". The id is therefore 16 to 32 characters long.
        /// </summary>
        public static String getNewId() {
            // an arbitrary string, like an adobe license key
            var random = new Random();
            string s = "";
            for (int i = 0; i < 16; i++) {
                s += random.Next(256).ToString("X");
            }
            return s;

        }
        /**
        * ***
        * check if the specified dir is a network drive or onedrive or dropbox or google drive
        *
        **/
        public static String checkValidSaveToFolder(String dir) {
            String banStr = "The 'Save to folder' [" + dir + "] is not allowed.  The 'Save to folder' needs to be on a local drive (e.g. drive C: ) and not continually backed up to the cloud.";

            dir = dir.ToLower();
            if (dir.IndexOf("google drive") >= 0 || dir.IndexOf("onedrive") >= 0 || dir.IndexOf("dropbox") >= 0) {
                return banStr;
            }
            bool allowNetwork = false;
            RegistryKey rk = Microsoft.Win32.Registry.CurrentUser;
            string regPath = "Software\\pdfMachineMerge\\";
            rk = rk.OpenSubKey(regPath, true);
            if (rk != null) {
                object allowIt = rk.GetValue("allowNetworkSave");
                allowNetwork = allowIt != null && (int)allowIt == 1;
            }
            if (!allowNetwork) {
                if (dir.StartsWith("\\\\")) {
                    return banStr;
                }
                // The first three characters are taken as the drive root, with forward slashes
                // turned into backslashes, so "c:/data" is compared as "c:\" with DriveInfo.Name.
                // A drive that matches no listed drive is allowed.
                String driveName = dir.Substring(0, 3).ToLower();
                driveName = driveName.Replace('/', '\\');

                foreach (DriveInfo info in DriveInfo.GetDrives()) {
                    if (info.Name.ToLower() == driveName) {
                        if (info.DriveType == DriveType.Network) {
                            return banStr;
                        } else {
                            return "";
                        }
                    }
                }
            }
            return "";
        }
    }

    /// <summary>
    /// Turns a string into a hex string of RC4 output, and turns such a hex string back into the
    /// original string, using one fixed key for both directions.
    /// </summary>
    class Rc4String {
        // placeholder key
        private static byte[] thekey = { 0, 0, 0, 0 };

        public static String encrypt(String str) {
            if (str == null || str.Length == 0) return "";
            byte[] c = System.Text.Encoding.Unicode.GetBytes(str);
            // Two zero bytes are appended to the UTF-16 bytes, which is one null character;
            // decrypt uses it to find the end of the text.
            byte[] b = new byte[c.Length + 2];
            c.CopyTo(b, 0);
            b[b.Length - 1] = 0;
            b[b.Length - 2] = 0;
            byte[] a = new byte[b.Length];
            RC4 rc4 = new RC4();
            rc4.SetKey(thekey);
            rc4.ProcessBytes(b, 0, b.Length, a, 0);
            return HexStr.encode(a);
        }


        public static String decrypt(String str) {
            if (str == null || str.Length == 0) return "";
            byte[] b = HexStr.decode(str);
            byte[] a = new byte[b.Length];

            RC4 rc4 = new RC4();
            rc4.SetKey(thekey);
            // RC4 is symmetric, so running the same keystream over the encrypted bytes gives back
            // the plain bytes.
            rc4.ProcessBytes(b, 0, b.Length, a, 0);
            char[] caResult = System.Text.Encoding.Unicode.GetChars(a);
            // A trailing null character is dropped; for example, "AB" encrypts as three UTF-16
            // characters and decrypts back to "AB".
            String strResult = new String(caResult, 0, caResult[caResult.Length - 1] != 0 ? caResult.Length : caResult.Length - 1);
            return strResult;
        }
    }

}
