/*
 * Runs one profile's merge from start to end. It reads config.json, stores a MergeRun so that the
 * run has an id, loads the data source into the grid, groups rows into GeneratedEmail objects, and
 * generates every email's documents. Then, unless the run is in file mode, it validates and sends
 * the emails, and finally copies the documents to the save folder. MergeStatus carries the
 * progress and the cancel flag that the document and send loops check, and any exception from
 * these stages is logged and ends in stateError. MergeRun, MergeStatus and TimeUtil support the
 * run; each sent email is stored under the run's id.
 */
using log4net;
using mailer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace pdfMachineMerge
{
    /// <summary>
    /// One run of a profile: loads its data source, groups the rows into emails, makes each
    /// email's documents, then sends or saves the emails.
    /// </summary>
    public class Merge
    {
        static ILog log = LogManager.GetLogger("merge");

        /// <summary>
        /// Recomputed on each read; makeDocs creates the folder before any document is written.
        /// </summary>
        public static string mergeFilesDir { get { return Program.getDataDir() + "mergeFiles"; } }

        public EmailTemplate et;
        public Config config;
        public MergeRun mergeRun;
        public MergeStatus mergeStatus = new MergeStatus();
        public Grid grid = new Grid();
        public List<GeneratedEmail> generatedEmails = new List<GeneratedEmail>();
        public string jobId = Program.getNewId();
        public string googleDriveFolderId = "";
        public string googleUploaderPath = WebApp.googleHelperPath;
        /// <summary>
        /// 0 or less means no limit (see groupRowsIntoEmails).
        /// </summary>
        int maxEmailsToRun;

        public Merge(EmailTemplate et, int n)
        {
            this.et = et;
            maxEmailsToRun = n;
        }

        /// <summary>
        /// Characters that no file name may hold become '_'; path separators stay, as template
        /// paths pass through here too.
        /// </summary>
        public static string sanitizeFileName(string name)
        {
            // For example "a?b.pdf " becomes "a_b.pdf"; ':' is not replaced, so drive paths
            // survive.
            foreach (char c in "<>\"|?*\r\n\t") name = name.Replace(c, '_');
            return name.Trim();
        }

        public void run()
        {
            try
            {
                // The config is read fresh for each run, so changes to the settings apply to the
                // next merge.
                config = (Config)Serializer.deSerialize(File.ReadAllText(Program.getDataDir() + "config.json"));
                // When no send mode is set, the run falls back to dontSend.
                mergeRun = new MergeRun() { profileId = et.id, profileName = et.name, sendMode = config.sendModeSetting ?? Config.sendMode_dontSend };
                using (Db db = new Db())
                {
                    // The run is inserted before any email is logged because logSentEmail stores
                    // each email under this id.
                    mergeRun.id = db.strInsert(Serializer.serialize(mergeRun), 0);
                }
                mergeStatus.mergeRun = mergeRun;

                mergeStatus.updateStatus("stateLoadingData", "");
                grid.load(et.dataSourceFile, et.dataSheet);
                groupRowsIntoEmails();
                mergeStatus.maxEmails = generatedEmails.Count;
                // The row count comes from the first column; a grid with no columns reports 0.
                mergeStatus.logStep("merge", generatedEmails.Count + " emails from " + (grid.cols.Count > 0 ? grid.cols[0].rows.Count : 0) + " rows");

                makeDocs();

                // In file mode, or after a cancel during document generation, nothing is sent.
                if (!mergeStatus.cancel && mergeRun.sendMode != Config.sendMode_fileMode)
                {
                    SendAccount sa = config.getSendAccount(et.sendAccountName);
                    // Account settings overwrite the profile's send fields before SendMergeEmails
                    // is built, so it sends with them; with no matching account the profile's own
                    // settings stay.
                    if (sa != null) useAccountSettings(sa.emailParms, et.emailParms);
                    SendMergeEmails sme = new SendMergeEmails(this, et, sa);
                    try
                    {
                        // Every email goes through validate before the first one is sent.
                        foreach (GeneratedEmail ge in generatedEmails) sme.validate(ge);
                        foreach (GeneratedEmail ge in generatedEmails)
                        {
                            // Cancel is checked between emails, so an email already being sent
                            // still finishes.
                            if (mergeStatus.cancel) break;
                            sme.send(ge);
                        }
                    }
                    finally
                    {
                        // Runs even when validate or send throws, so sending is always closed out.
                        sme.finishSending();
                    }
                }
                // After sending, so the folder gets the documents as they were attached.
                if (!mergeStatus.cancel) saveFiles();
                mergeStatus.updateStatus(mergeStatus.cancel ? "stateCancelled" : "stateComplete", "");
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                // The page shows only the message, while the log gets the full exception.
                mergeStatus.updateStatus("stateError", e.Message);
            }
            finally
            {
                // Runs on completion, cancel and error alike.
                HtmlPrint.cleanup();
            }
        }

        /// <summary>
        /// each_row_generates_email gives one email a row; the other methods put consecutive rows
        /// whose merged To address is the same into one email.
        /// </summary>
        void groupRowsIntoEmails()
        {
            int numRows = grid.cols.Count > 0 ? grid.cols[0].rows.Count : 0;
            string method = et.rowsToEmailsMethod;
            string lastTo = null;
            GeneratedEmail ge = null;
            for (int i = 0; i < numRows; i++)
            {
                string to = null;
                // The To template is rendered only when grouping depends on it.
                if (method != "each_row_generates_email")
                {
                    GeneratedEmail one = new GeneratedEmail(grid, method) { rowStart = i, rowEnd = i };
                    // Each row is rendered alone, with rowStart = rowEnd = i, so the key is that
                    // row's To alone.
                    to = TelvotroLiquid.run(one.getLiquidVars(i, i), et.emailParms.toAddress, "", false, "email 'To' address");
                }
                // Only adjacent rows join: To values a, a, b, a give emails for rows 0–1, 2 and 3.
                if (ge == null || method == "each_row_generates_email" || to != lastTo)
                {
                    ge = new GeneratedEmail(grid, method) { rowStart = i };
                    generatedEmails.Add(ge);
                }
                ge.rowEnd = i;
                lastTo = to;
            }

            // The limit is applied before test picking, so test mode chooses only among the first
            // maxEmailsToRun emails.
            if (maxEmailsToRun > 0)
            {
                generatedEmails = generatedEmails.Take(maxEmailsToRun).ToList();
            }
            if (config.sendModeSetting == Config.sendMode_sendAllEmailsTo)
            {
                generatedEmails = pickTestEmails();
            }
        }

        /// <summary>
        /// The emails that config.testModeNumberToSend picks; the "selected" choices take only
        /// emails holding a row of the profile's selectedRows.
        /// </summary>
        List<GeneratedEmail> pickTestEmails()
        {
            string pick = config.testModeNumberToSend ?? "1 selected";
            IEnumerable<GeneratedEmail> emails = generatedEmails;
            if (pick.IndexOf("selected") >= 0)
            {
                // Where runs before Take, so "1 selected" yields the first email holding a
                // selected row; "First row" and "First 5" take from every email.
                emails = emails.Where(ge => et.selectedRows.Any(r => r >= ge.rowStart && r <= ge.rowEnd));
            }
            if (pick == "1 selected" || pick == "First row") emails = emails.Take(1);
            if (pick == "5 selected" || pick == "First 5") emails = emails.Take(5);
            return emails.ToList();
        }

        void makeDocs()
        {
            Directory.CreateDirectory(mergeFilesDir);
            // A single list shared by every GeneratedDoc of this merge.
            List<string> baseNames = new List<string>();
            foreach (GeneratedEmail ge in generatedEmails)
            {
                // Per-row methods make one document per row of the email; the other methods make
                // one per attachment, from the email's first row.
                bool perRow = ge.rowsToEmailsMethod == "each_row_generates_attachment" || ge.rowsToEmailsMethod == "each_row_appends_attachment";
                for (int a = 0; a < et.pdfAttachments.Count; a++)
                {
                    PdfAttach pa = et.pdfAttachments[a];
                    if (pa.enableState == "disabled") continue;
                    string ext = Extension.getExtension(pa.templateFile);
                    // For an email of rows 3–5, per-row gives r = 3, 4, 5 (three documents per
                    // enabled attachment); otherwise only r = 3.
                    for (int r = ge.rowStart; r <= (perRow ? ge.rowEnd : ge.rowStart); r++)
                    {
                        ge.docs.Add(new GeneratedDoc(ge, pa, mergeFilesDir, ext, baseNames, pa.templateFile, a, r));
                    }
                }
                // Every document is counted before any is made, so progress has a fixed total.
                mergeStatus.maxDocs += ge.docs.Count;
            }

            mergeStatus.updateStatus("stateGeneratingDocs", "");
            // One HtmlDocs per attachment, reused across all emails.
            Dictionary<PdfAttach, HtmlDocs> htmlDocs = new Dictionary<PdfAttach, HtmlDocs>();
            foreach (GeneratedEmail ge in generatedEmails)
            {
                foreach (GeneratedDoc gd in ge.docs)
                {
                    // The cancel flag stays set, so run then skips both sending and saving.
                    if (mergeStatus.cancel) return;
                    string templateFile = gd.attach.templateFile;
                    if (Extension.isHtmlDoc(templateFile) || Extension.isTextDoc(templateFile))
                    {
                        if (!htmlDocs.ContainsKey(gd.attach)) htmlDocs[gd.attach] = new HtmlDocs(this, gd.attach, mergeFilesDir);
                        // The static list is fresh before generate, so it holds only this
                        // document's sign-here entries, and it is set back to null afterwards so
                        // that later work records nothing into it.
                        SignHereParms.recorded = new List<SignHereParms>();
                        htmlDocs[gd.attach].generate(gd);
                        if (SignHereParms.recorded.Count > 0) gd.signHereParms = SignHereParms.recorded;
                        SignHereParms.recorded = null;
                        HtmlPrint.print(this, ge, gd);
                    }
                    else if (Extension.isPDFDoc(templateFile) || Extension.getExtension(templateFile) == "")
                    {
                        // A template with no extension is treated as a PDF.
                        GeneratePDFdocs.generate(this, gd, mergeFilesDir);
                    }
                    else
                    {
                        throw new Exception(LANG.t("errUnsupFileType") + " [" + Extension.getExtension(templateFile) + "]");
                    }

                    // The stamp is saved for every document, before either branch below sets it.
                    SecurityAndStamp.saveStamp(ge, gd);
                    // Appended rows are secured once combined, in SendMergeEmails, which file mode
                    // does not run.
                    if (ge.rowsToEmailsMethod == "each_row_appends_attachment" && ge.docs.Count > 1 && mergeRun.sendMode != Config.sendMode_fileMode)
                        SecurityAndStamp.setStamp(ge, gd);
                    else
                        SecurityAndStamp.setSecurityAndStamp(ge, gd);
                    // The stamper runs only when the step above left it arguments.
                    if (!string.IsNullOrEmpty(gd.setSecurityStampArgs))
                        SecurityAndStamp.runSecurityStamper(gd.setSecurityStampArgs);

                    mergeStatus.numDocsPrinted++;
                }
            }
        }

        void saveFiles()
        {
            // The profile's own folder settings override the config's when saveFolderSettings is
            // set.
            bool save = et.saveFolderSettings ? et.saveFilesEnabled() : config.saveFilesEnabled();
            if (!save) return;
            string dir = et.saveFolderSettings ? et.saveDir : config.saveDir;
            // An empty err means the folder is usable.
            string err = Program.makeDir(dir) ? Program.checkValidSaveToFolder(dir) : "Could not make the 'Save to folder' [" + dir + "]";
            if (err != "") throw new Exception(err);
            foreach (GeneratedEmail ge in generatedEmails)
            {
                foreach (GeneratedDoc gd in ge.docs)
                {
                    // Existing files with the same name in the folder are overwritten.
                    File.Copy(gd.pdfFilePath, Path.Combine(dir, Path.GetFileName(gd.pdfFilePath)), true);
                }
            }
            mergeStatus.logStep("merge", "PDF files saved to " + dir);
        }

        /// <summary>
        /// The send settings are kept on the account; the emails are sent with the profile's.
        /// </summary>
        static void useAccountSettings(EmailParms from, EmailParms to)
        {
            // Only transport and credential fields are copied; From, reply-to and unsubscribe stay
            // the profile's.
            to.sendMethod = from.sendMethod;
            to.smtpHostPort = from.smtpHostPort;
            to.smtpUser = from.smtpUser;
            to.smtpPassword = from.smtpPassword;
            to.smtpSecurity = from.smtpSecurity;
            to.maxPerConnection = from.maxPerConnection;
            to.outlookDisplayName = from.outlookDisplayName;
            to.outlookSMTPAddress = from.outlookSMTPAddress;
            to.accessToken = from.accessToken;
            to.refreshToken = from.refreshToken;
            to.tokenExpires = from.tokenExpires;
        }
    }

    /// <summary>
    /// What the merge records of one run, stored in mergedb.s3db as the parent of its emails.
    /// </summary>
    [DataContract]
    public class MergeRun
    {
        /// <summary>
        /// Set from the database insert in Merge.run.
        /// </summary>
        [DataMember] public long id;
        [DataMember] public string profileId;
        [DataMember] public string profileName;
        [DataMember] public string sendMode;
        /// <summary>
        /// Taken when the object is created, in milliseconds since 1970.
        /// </summary>
        [DataMember] public long ticks = TimeUtil.getMilliSecsSinceJavscriptEpoch();
    }

    /// <summary>
    /// The progress of a merge as the page and the headless start see it.
    /// </summary>
    public class MergeStatus
    {
        static ILog log = LogManager.GetLogger("mergeStatus");

        /// <summary>
        /// The state is one of the string keys passed to updateStatus, such as "stateLoadingData"
        /// or "stateError".
        /// </summary>
        public string state = "stateIdle";
        public string message = "";
        public int numDocsPrinted;
        public int maxDocs;
        public int numEmailsSent;
        public int maxEmails;
        /// <summary>
        /// Read by run and makeDocs between steps; the step already under way finishes.
        /// </summary>
        public bool cancel;
        public List<string> steps = new List<string>();
        /// <summary>
        /// Kept out of the JSON so the status is serialized without its run.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore] public MergeRun mergeRun;

        public void updateStatus(string state, string message)
        {
            this.state = state;
            this.message = message;
            log.Info(state + " " + message);
        }

        public void logStep(string step, string message)
        {
            log.Info(step + ": " + message);
            lock (steps) { steps.Add(message); }
        }

        /// <summary>
        /// Stores the email under its merge run and indexes it for search; with an error message
        /// it counts as failed.
        /// </summary>
        public void logSentEmail(EmailParms emailParms, GeneratedEmail ge, string errMsg)
        {
            // Uses mergeRun.id, so mergeRun must already be stored (Merge.run sets it before any
            // send).
            EmailSent es = new EmailSent() { mergeRunId = mergeRun.id, row = ge.makeRow(), emailParms = emailParms, errMsg = errMsg };
            using (Db db = new Db())
            {
                es.id = db.strInsert(Serializer.serialize(es), mergeRun.id);
                // A null emailParms leaves only the error message to index.
                string text = emailParms == null ? "" : emailParms.toAddress + "\n" + emailParms.subject + "\n" + emailParms.body;
                db.ftsInsert(es.id, text + "\n" + errMsg);
            }
            // A null errMsg means the email was sent.
            if (errMsg == null)
            {
                numEmailsSent++;
            }
            else
            {
                // The row number is 1-based and taken from the email's last row: rowEnd 4 shows
                // "row 5".
                logStep("send", "Email for row " + (ge.rowEnd + 1) + " failed: " + errMsg);
            }
        }
    }

    public class TimeUtil
    {
        /// <summary>
        /// Milliseconds since 1970 UTC, the scale that JavaScript Date.now uses.
        /// </summary>
        public static long getMilliSecsSinceJavscriptEpoch()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
