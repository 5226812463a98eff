/*
 * Holds the serializable configuration for mail merges: the global Config with its send accounts,
 * saved merge profiles (EmailTemplate) and send mode names, plus a separately stored ServerConfig.
 * Profiles can be loaded from bytes or a file, and each one knows its own storage path under the
 * data directory. A profile can also check itself for missing required fields. ServerConfig keeps
 * one cached instance, loading it from serverconfig.json the first time it is asked for and
 * writing a default file if the read fails.
 */
using mailer;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace pdfMachineMerge
{
    [DataContract]
    public class SendAccount
    {
        [DataMember]
        public string name;
        [DataMember]
        public int maxEmailsPerHour;
        [DataMember]
        public bool draft;
        [DataMember]
        public EmailParms emailParms = new EmailParms();

        public SendAccount()
        {
        }

        /// <summary>
        /// Performs no checks and always returns true.
        /// </summary>
        public bool validate()
        {
            return true;
        }
    }

    [DataContract]
    public class EmailTemplate
    {
        [DataMember]
        public string id;
        [DataMember]
        public string name;
        [DataMember]
        public string dataSourceFile;
        [DataMember]
        public string dataSheet;
        [DataMember]
        public string sendAccountName;
        [DataMember]
        public List<PdfAttach> pdfAttachments = new List<PdfAttach>();
        [DataMember]
        public EmailParms emailParms = new EmailParms();
        [DataMember]
        public long lastUsedTicks;
        [DataMember]
        public bool saveFolderSettings;
        [DataMember]
        public bool saveToFolder;
        [DataMember]
        public string saveDir;
        [DataMember]
        public string charts;


        [DataMember]
        public SMS sms;
        [DataMember]
        public bool showSMSTab;
        [DataMember]
        public bool showChartTab;
        [DataMember]
        public bool showRowsToEmailTab;


        [DataMember]
        public string rowsToEmailsMethod = "each_row_generates_email";

        [DataMember]
        public List<int> selectedRows = new List<int>();


        [DataMember]
        public string sendActiveTab = "";

        public EmailTemplate()
        {
            sms = new SMS();
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 before deserializing. If the result has no sms, it is given a
        /// new SMS so callers can use it without a null check.
        /// </summary>
        public static EmailTemplate deSerialize(byte[] bytes)
        {
            var s = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            var et = (EmailTemplate)Serializer.deSerialize(s);
            if (et.sms == null) et.sms = new SMS();
            return et;
        }

        /// <summary>
        /// Reads the whole file as text and repairs a missing sms the same way as the byte
        /// overload.
        /// </summary>
        public static EmailTemplate deSerialize(string fn)
        {
            var s = System.IO.File.ReadAllText(fn);
            var et = (EmailTemplate)Serializer.deSerialize(s);
            if (et.sms == null) et.sms = new SMS();
            return et;
        }

        /// <summary>
        /// Builds the text for full-text search as the subject, a newline, then the body; a subject
        /// "Hi" and body "Dear X" give "Hi\nDear X".
        /// </summary>
        public string getFTSstring()
        {
            string s = "";
            s += emailParms.subject;
            s += "\n";
            s += emailParms.body;
            
            return s;
        }

        /// <summary>
        /// Replaces each character that the platform does not allow in file names with '_'; for
        /// example, "a/b" becomes "a_b".
        /// </summary>
        public static string MakeSafeFilename(string filename)
        {
            var replaceChar = '_';
            foreach (var c in System.IO.Path.GetInvalidFileNameChars()) filename = filename.Replace(c,replaceChar);
            return filename;
        }

        /// <summary>
        /// The id prefix keeps two profiles with the same name apart; id "7" and name "a/b" give
        /// "merge-profiles/7---a_b.json" under the data directory.
        /// </summary>
        public string getEmailTemplateFilename()
        {
            return Program.getDataDir() + "merge-profiles/" + id + "---" + MakeSafeFilename(name) + ".json";
        }

        /// <summary>
        /// Returns null when nothing is wrong, or else the problems joined by ", ", for example
        /// "datasource file empty, email subject empty". Email fields are only checked when
        /// doEmailFields is true.
        /// </summary>
        public string validate(bool doEmailFields)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger("validate");
            List<string> lstIssues = new List<string>();
            if (string.IsNullOrWhiteSpace(dataSourceFile))
                lstIssues.Add("datasource file empty");
            if (doEmailFields) if (string.IsNullOrWhiteSpace(emailParms.toAddress))
                lstIssues.Add("email 'to address' is empty");
            if (doEmailFields) if (string.IsNullOrWhiteSpace(emailParms.subject))
                lstIssues.Add("email subject empty");
            // Attachments already marked "disabled" are skipped. An attachment with both its name
            // and its template empty is switched to "disabled" on the object itself, so validating
            // changes the profile. If only one of the two is empty, it is reported as an issue.
            foreach (var x in pdfAttachments)
            {
                if (x.enableState == "disabled") continue;
                if (string.IsNullOrWhiteSpace(x.pdfAttachmentName) && string.IsNullOrWhiteSpace(x.templateFile))
                {
                    logger.Info("Disabling empty dynamic attachment");
                    x.enableState = "disabled";
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(x.pdfAttachmentName))
                        lstIssues.Add(" PDF Attachment Name empty");
                    if (string.IsNullOrWhiteSpace(x.templateFile))
                        lstIssues.Add("PDF template File empty");
                }
            }

            if (lstIssues.Count == 0) return null;

            return string.Join(", ", lstIssues);
        }

        /// <summary>
        /// The profile's own save settings count only when saveFolderSettings is on; after that,
        /// saving needs saveToFolder set and a saveDir that is not blank.
        /// </summary>
        public bool saveFilesEnabled()
        {
            if (!saveFolderSettings) return false;
            return saveToFolder && !string.IsNullOrWhiteSpace(saveDir);
        }
    }

    [DataContract]
    public class Config
    {
        public Config()
        {
        }

        [DataMember]
        public string sendModeSetting;
        [DataMember]
        public string testModeEmail;
        [DataMember]
        public string saveDir;
        [DataMember]
        public bool saveToFolder;
        [DataMember]
        public string logFile;
        [DataMember]
        public string lastUsedProfile;
        [DataMember]
        public string testModeNumberToSend;
        [DataMember]
        public bool usingOutlook;
        [DataMember]
        public bool viewAboutAtStartup = true;
        [DataMember]
        public bool doingGA = true;
        [DataMember]
        public string plivoSenderId;
        [DataMember]
        public string plivoAuthID;
        [DataMember]
        public string plivoAuthToken;

        [DataMember]
        public List<EmailTemplate> emailTemplates = new List<EmailTemplate>();
        [DataMember]
        public List<SendAccount> sendAccounts = new List<SendAccount>();
        [DataMember]
        public EmailParms emailParms = new EmailParms();

        /// <summary>
        /// Returns the first account whose name matches exactly, or null when none does.
        /// </summary>
        public SendAccount getSendAccount( string sendAccountName)
        {
            return sendAccounts.Find(sa => sa.name == sendAccountName);
        }


        public bool saveFilesEnabled()
        {
            return saveToFolder && !string.IsNullOrWhiteSpace(saveDir);
        }


        /// <summary>
        /// These are the values sendModeSetting is compared against; they are static fields, not
        /// constants, so they can be reassigned at run time.
        /// </summary>
        public static string sendMode_liveMode = "livemode";
        public static string sendMode_sendAllEmailsTo = "sendAllEmailsTo";
        public static string sendMode_dontSend = "dontSend";
        public static string sendMode_fileMode = "filemode";
    }

    [DataContract]
    public class ServerConfig
    {
        [DataMember]
        public long testMergeRunId;

        public ServerConfig()
        {
            
        }

        /// <summary>
        /// The single cached instance returned by every later getConfig call.
        /// </summary>
        private static ServerConfig currentConfig;

        /// <summary>
        /// The config is written to the file before the cache is updated, so if the write throws,
        /// the cached instance stays as it was.
        /// </summary>
        public static void saveConfig(ServerConfig cfg)
        {
            var s = Serializer.serialize(cfg);
            System.IO.File.WriteAllText(Program.getDataDir() + "serverconfig.json", s);
            currentConfig = cfg;
        }

        /// <summary>
        /// On the first call, any failure to read or deserialize the file results in a new default
        /// config, which is saved at once. If that save also throws, the exception escapes, because
        /// it happens inside the catch block.
        /// </summary>
        public static ServerConfig getConfig()
        {
            if (currentConfig != null) return currentConfig;

            var configFileName = Program.getDataDir() + "serverconfig.json";
            try
            {
                var s = System.IO.File.ReadAllText(configFileName);
                currentConfig = (ServerConfig)Serializer.deSerialize(s);           
            }
            catch (Exception)
            {
                //no config
                currentConfig = new ServerConfig();
                saveConfig(currentConfig);
            }
            return currentConfig;
        }
    }
}
