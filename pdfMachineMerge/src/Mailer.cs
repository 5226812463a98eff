using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using log4net;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using pdfMachineMerge;
using AnalyticsStandIn;
using LicenceServerStandIn;
using MicrosoftSignInStandIn;
using OutlookStandIn;

namespace mailer {
    /// <summary>
    /// Makes each email a MIME message and saves it as a .eml or sends it: by SMTP (one connection
    /// kept across the emails of a merge), by SMTP with a Microsoft OAuth token, or through Outlook
    /// or MAPI. Also the licence and analytics calls.
    /// </summary>
    public class Mailer {
        static log4net.ILog log = log4net.LogManager.GetLogger("mailer");

        // Gmail takes messages up to 25 MB; attachments grow by a third when base64 encoded.
        const long gmailMaxAttachBytes = 18 * 1024 * 1024;

        static SmtpClient smtp;

        static string refreshedFrom;
        static EmailParms refreshed;

        public static bool isHTML(string body) {
            return !String.IsNullOrEmpty(body) && Regex.IsMatch(body, @"<\s*/?\s*[a-z][a-z0-9]*(\s[^>]*)?/?\s*>", RegexOptions.IgnoreCase);
        }

        public static void saveAsMimeFile(EmailParms parms, string fileName) {
            makeMessage(parms).WriteTo(fileName);
        }

        public static void sendEmail(EmailParms parms, bool draft) {
            MimeMessage message = makeMessage(parms);
            if ((parms.sendMethod == EmailSendMethod.EMAIL_SEND_METHOD_OUTLOOK) || (parms.sendMethod == EmailSendMethod.EMAIL_SEND_METHOD_MAPI)) {
                using (MemoryStream ms = new MemoryStream()) {
                    message.WriteTo(ms);
                    ms.Position = 0;
                    log.Info("handed to Outlook: " + Outlook.putMessage(ms, draft, Program.getDataDir() + "outlook"));
                }
                return;
            }
            if (parms.sendMethod == EmailSendMethod.EMAIL_SEND_METHOD_MICROSOFT_OAUTH) {
                // The following emails of a merge still carry the expired token: they take the one
                // already refreshed from the same refresh token.
                if ((refreshed != null) && (parms.refreshToken == refreshedFrom) && (refreshed.tokenExpires > parms.tokenExpires)) {
                    copyToken(refreshed, parms);
                }
                if (parms.tokenExpires < TimeUtil.getMilliSecsSinceJavscriptEpoch() + 60000) {
                    TokenResponse token = MicrosoftSignIn.refreshToken(parms.refreshToken);
                    refreshedFrom = parms.refreshToken;
                    refreshed = new EmailParms();
                    refreshed.accessToken = token.access_token;
                    refreshed.refreshToken = String.IsNullOrEmpty(token.refresh_token) ? parms.refreshToken : token.refresh_token;
                    refreshed.tokenExpires = TimeUtil.getMilliSecsSinceJavscriptEpoch() + token.expires_in * 1000L;
                    copyToken(refreshed, parms);
                    log.Info("Microsoft access token refreshed");
                }
            }
            try {
                connect(parms).Send(message);
            } catch (Exception e) {
                // The next attempt starts on a new connection.
                closeConnection(parms.sendMethod);
                if ((e is SmtpProtocolException) || (e is IOException)) {
                    throw new Exception("The server has closed the connection: " + e.Message, e);
                }
                throw;
            }
        }

        /// <summary>
        /// Gmail: attachments that would make the message too big are uploaded to Drive through
        /// the Google helper and replaced by links at the end of the body.
        /// </summary>
        public static void checkUploadAttachments(EmailParms parms) {
            bool html = isHTML(parms.body);
            long total = 0;
            for (int i = 0; i < parms.attachmentFilesList.Count; i++) {
                string file = parms.attachmentFilesList[i];
                long size = new FileInfo(file).Length;
                if (total + size <= gmailMaxAttachBytes) {
                    total += size;
                    continue;
                }
                string name = attachmentName(parms, i);
                string result = WebApp.runGoogleAPI("/upload \"" + file + "\" /folder \"" + parms.googleDriveFolderId + "\"");
                if (!result.StartsWith("success")) {
                    throw new Exception("Failed to upload " + name + " to Google Drive: " + result);
                }
                string link = result.Substring("success".Length).Trim();
                parms.body += html ? "<br/><a href=\"" + link + "\">" + HttpUtility.HtmlEncode(name) + "</a>" : "\n" + name + ": " + link;
                int n = nameIndex(parms, i);
                if (n >= 0) {
                    parms.attachmentFileNamesList.RemoveAt(n);
                }
                parms.attachmentFilesList.RemoveAt(i);
                i--;
            }
        }

        public static void forceReconnect(EmailSendMethod m) {
            // The next sendEmail opens a new connection.
            closeConnection(m);
        }

        public static void closeConnection(EmailSendMethod m) {
            if (smtp == null) {
                return;
            }
            try {
                if (smtp.IsConnected) {
                    smtp.Disconnect(true);
                }
            } catch (Exception e) {
                log.Info("closing the SMTP connection: " + e.Message);
            }
            smtp.Dispose();
            smtp = null;
        }

        /// <summary>
        /// The program file's time, in milliseconds since 1970.
        /// </summary>
        public static long getExeDate() {
            return (long)(File.GetLastWriteTimeUtc(Assembly.GetExecutingAssembly().Location) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        public static bool isValidLicense(long exeDate) {
            return LicenceServer.isLicensed(exeDate);
        }

        /// <summary>
        /// Returns the licence server's answer to the key.
        /// </summary>
        public static string doRegister(string key, long exeDate) {
            string message;
            LicenceServer.register(key, exeDate, out message);
            log.Info("register: " + message);
            return message;
        }

        public static void analLogLast() {
            Analytics.logEvent("last");
        }

        /// <summary>
        /// The index in attachmentFileNamesList of attachment i's name, or -1. The merge adds the
        /// generated PDFs last to both lists, so names are matched from the end: the profile's
        /// static attachments before them may have none.
        /// </summary>
        static int nameIndex(EmailParms parms, int i) {
            int n = i - Math.Max(0, parms.attachmentFilesList.Count - parms.attachmentFileNamesList.Count);
            return (n >= 0) ? n : -1;
        }

        /// <summary>
        /// Its name from the list, else its own file name.
        /// </summary>
        static string attachmentName(EmailParms parms, int i) {
            int n = nameIndex(parms, i);
            string file = parms.attachmentFilesList[i];
            return (n >= 0) ? parms.attachmentFileNamesList[n] : file.Substring(file.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
        }

        static void copyToken(EmailParms from, EmailParms to) {
            to.accessToken = from.accessToken;
            to.refreshToken = from.refreshToken;
            to.tokenExpires = from.tokenExpires;
        }

        static SmtpClient connect(EmailParms parms) {
            if ((smtp != null) && smtp.IsConnected) {
                return smtp;
            }
            closeConnection(parms.sendMethod);
            if (String.IsNullOrWhiteSpace(parms.smtpHostPort)) {
                throw new Exception("No SMTP server (host:port) is set for this email account.");
            }
            string[] hostPort = parms.smtpHostPort.Trim().Split(':');
            // Port 0 lets MailKit choose the port that goes with the security.
            int port = (hostPort.Length > 1) ? int.Parse(hostPort[1]) : 0;
            SmtpClient client = new SmtpClient();
            try {
                client.Connect(hostPort[0], port, getSecurity(parms.smtpSecurity));
                if (parms.sendMethod == EmailSendMethod.EMAIL_SEND_METHOD_MICROSOFT_OAUTH) {
                    client.Authenticate(new SaslMechanismOAuth2(String.IsNullOrEmpty(parms.smtpUser) ? parms.smtpFromAddress : parms.smtpUser, parms.accessToken));
                } else if (!String.IsNullOrEmpty(parms.smtpUser)) {
                    client.Authenticate(parms.smtpUser, parms.smtpPassword);
                }
            } catch (Exception) {
                client.Dispose();
                throw;
            }
            smtp = client;
            return smtp;
        }

        /// <summary>
        /// "ssl": SSL on connect, "tls": STARTTLS, else a MailKit SecureSocketOptions name; empty
        /// or unknown: Auto.
        /// </summary>
        static SecureSocketOptions getSecurity(string security) {
            string s = (security ?? "").Trim().ToLower();
            SecureSocketOptions options;
            if (s == "ssl") {
                return SecureSocketOptions.SslOnConnect;
            } else if (s == "tls") {
                return SecureSocketOptions.StartTls;
            } else if (Enum.TryParse(s, true, out options)) {
                return options;
            }
            return SecureSocketOptions.Auto;
        }

        /// <summary>
        /// A blank entry, which the merge leaves where a list ends in a separator or holds two in a
        /// row, adds no address.
        /// </summary>
        static void addAddresses(InternetAddressList list, List<string> addresses) {
            foreach (string a in addresses) {
                if (!String.IsNullOrWhiteSpace(a)) {
                    list.AddRange(InternetAddressList.Parse(a));
                }
            }
        }

        static MimeMessage makeMessage(EmailParms parms) {
            MimeMessage message = new MimeMessage();
            if (!String.IsNullOrWhiteSpace(parms.smtpFromAddress)) {
                message.From.AddRange(InternetAddressList.Parse(parms.smtpFromAddress));
            } else if (((parms.sendMethod == EmailSendMethod.EMAIL_SEND_METHOD_OUTLOOK) || (parms.sendMethod == EmailSendMethod.EMAIL_SEND_METHOD_MAPI)) && !String.IsNullOrWhiteSpace(parms.outlookSMTPAddress)) {
                message.From.Add(new MailboxAddress(parms.outlookDisplayName, parms.outlookSMTPAddress));
            } else if ((parms.smtpUser ?? "").Contains("@")) {
                message.From.Add(MailboxAddress.Parse(parms.smtpUser));
            }
            if (!String.IsNullOrWhiteSpace(parms.replyToAddress)) {
                message.ReplyTo.AddRange(InternetAddressList.Parse(parms.replyToAddress));
            }
            addAddresses(message.To, parms.toAddressList);
            addAddresses(message.Cc, parms.ccAddressList);
            addAddresses(message.Bcc, parms.bccAddressList);
            message.Subject = parms.subject ?? "";

            string unsubscribe = "";
            if (!String.IsNullOrWhiteSpace(parms.smtpUnsubscribeAddress)) {
                unsubscribe = "<mailto:" + parms.smtpUnsubscribeAddress.Trim() + (String.IsNullOrWhiteSpace(parms.smtpUnsubscribeSubject) ? "" : "?subject=" + Uri.EscapeDataString(parms.smtpUnsubscribeSubject)) + ">";
            }
            if (!String.IsNullOrWhiteSpace(parms.smtpUnsubscribeLink)) {
                unsubscribe += (unsubscribe.Length > 0 ? ", " : "") + "<" + parms.smtpUnsubscribeLink.Trim() + ">";
            }
            if (unsubscribe.Length > 0) {
                message.Headers.Add("List-Unsubscribe", unsubscribe);
            }

            BodyBuilder builder = new BodyBuilder();
            if (isHTML(parms.body)) {
                builder.HtmlBody = parms.body;
            } else {
                builder.TextBody = parms.body ?? "";
            }
            for (int i = 0; i < parms.attachmentFilesList.Count; i++) {
                builder.Attachments.Add(attachmentName(parms, i), File.ReadAllBytes(parms.attachmentFilesList[i]));
            }
            message.Body = builder.ToMessageBody();
            return message;
        }
    }
}
