/*
 * Turns each generated email into a message with Liquid templates filled from the email's rows,
 * then either saves it as a .eml file or sends it through the account's send method. The
 * constructor fixes the template and account. validate renders the template only so that errors
 * surface early. send is called once per generated email, and finishSending closes the connection
 * afterwards. send moves sign-here documents out of the attachments and uploads them, renders the
 * message via subMergeFields, optionally joins per-row PDFs into one, then saves or sends with
 * retries, periodic reconnects and an hourly rate limit. Per-email errors are recorded in the
 * merge status, and only some of them are rethrown to stop the merge.
 */
using DotLiquid;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using System.Threading;
using log4net;

namespace pdfMachineMerge {
    public class SendMergeEmails{
        static log4net.ILog log = log4net.LogManager.GetLogger("sendmergeemails");
        Merge merge;
        EmailTemplate et;
        SendAccount sa;

        /// <summary>
        /// Emails send has finished, whether saved or sent. It is kept across calls and compared
        /// with merge.generatedEmails.Count, so that no reconnect or pause follows the last email.
        /// </summary>
        int count = 0;
        /// <summary>
        /// Set only in the SMTP branch of the constructor. It stays 0 for every other method, which
        /// turns off periodic reconnects.
        /// </summary>
        int maxPerConnection;
        /// <summary>
        /// The unrendered template. Each render builds a new EmailParms from it.
        /// </summary>
        mailer.EmailParms templateParms;

        public SendMergeEmails(Merge merge, EmailTemplate et, SendAccount sa) {
            this.merge = merge;
            this.et = et;
            this.sa = sa;

            templateParms = et.emailParms;

            // The status text depends on config.sendModeSetting. The send-method log line below is
            // written only when mergeRun.sendMode is live or redirect-to-one-address.
            merge.mergeStatus.updateStatus((merge.config.sendModeSetting == Config.sendMode_dontSend) ? "stateEmailSaving" : "stateEmailSending", "");
            if ((merge.mergeRun.sendMode == Config.sendMode_liveMode) || (merge.mergeRun.sendMode == Config.sendMode_sendAllEmailsTo)) {
                if (sa.emailParms.sendMethod == mailer.EmailSendMethod.EMAIL_SEND_METHOD_MAPI) {
                    merge.mergeStatus.logStep("sendMergeEmails", String.Format("Email Account [{0}] using Extended MAPI", et.sendAccountName));
                } else if (sa.emailParms.sendMethod == mailer.EmailSendMethod.EMAIL_SEND_METHOD_OUTLOOK) {
                    merge.mergeStatus.logStep("sendMergeEmails", String.Format("Email Account [{0}] using Outlook", et.sendAccountName));
                } else if (sa.emailParms.sendMethod == mailer.EmailSendMethod.EMAIL_SEND_METHOD_GMAIL) {
                    merge.mergeStatus.logStep("sendMergeEmails", String.Format("Email using [{0}]", et.sendAccountName));
                } else if (sa.emailParms.sendMethod == mailer.EmailSendMethod.EMAIL_SEND_METHOD_MICROSOFT_OAUTH) {
                    merge.mergeStatus.logStep("sendMergeEmails", String.Format("Email using [{0}]", et.sendAccountName));
                }   else {
                    maxPerConnection = sa.emailParms.maxPerConnection;
                    merge.mergeStatus.logStep("sendMergeEmails", String.Format("Email Account [{0}] using SMTP", et.sendAccountName));
                }
            }
        }

        /// <summary>
        /// Renders the full row range and discards the result, so template and merge-field errors
        /// are thrown before anything is sent. Each call also draws a new file id.
        /// </summary>
        public void validate(GeneratedEmail ge) {
            Hash vars = ge.getLiquidVars(ge.rowStart, ge.rowEnd);
            subMergeFields(vars, this.templateParms);
        }
 
        public void send(GeneratedEmail ge) {
            mailer.EmailParms emailParms = null;
            // A missing send mode is treated as dont-send, so messages are saved rather than sent.
            if (merge.config.sendModeSetting == null) {
                merge.config.sendModeSetting = Config.sendMode_dontSend;
            }

            //make a copy of the docs
            List<GeneratedDoc> signHereList = new List<GeneratedDoc>();

            //move sign here files out of the doc list
            for (int i = 0; i < ge.docs.Count(); i++) {
                GeneratedDoc gd =  ge.docs[i];
                if ((gd.signHereParms != null) && (merge.config.sendModeSetting != Config.sendMode_dontSend)) {
                    signHereList.Add(gd);
                    // i steps back because RemoveAt shifts the next document into slot i. In
                    // dont-send mode sign-here documents stay as ordinary attachments.
                    ge.docs.RemoveAt(i);
                    i--;
                }
            }

            try {
                //sign here w/ all the PDFS seen for this email merge
                if ((signHereList.Count() > 0) && (merge.config.sendModeSetting != Config.sendMode_dontSend)) {
                    // The check is done before anything is uploaded.
                    if (this.templateParms.body.IndexOf("sign_here_list") == -1) {
                        throw new Exception("There was no {% sign_here_list %} tag detected in the email body.  The 'sign_here_list' tag is required when using a 'sign_here' filter. Fatal Error, can not continue.");
                    }
                    List<String> links = UploadToSignHere.upload(signHereList, "");
                    //fix up the pdf file names in the removed docs w/ sh link to the doc
                    int i = 0;
                    string docList = "";
                    // Links are paired with signHereList by index. Each link becomes an HTML
                    // anchor labelled with the attachment name.
                    foreach(string link in links) {
                        string pdfAttachName = signHereList[i++].pdfAttachName;
                        docList += "<br/> <a href=\"" + link + "\">" + pdfAttachName + "</a><br/>";
                    }
                    // docList is set before the body is rendered below, and it is cleared when
                    // there are no sign-here documents, so one email's links never appear in the
                    // next.
                    SignHereDocList.docList = docList;
                } else {
                    SignHereDocList.docList = "";
                }

                Hash vars = ge.getLiquidVars(ge.rowStart, ge.rowEnd);
                emailParms = subMergeFields(vars, this.templateParms);

                // Redirect mode keeps the rendered message but sends it only to the test address,
                // with cc and bcc emptied.
                if (merge.config.sendModeSetting == Config.sendMode_sendAllEmailsTo) {
                    emailParms.toAddressList = new List<string> { merge.config.testModeEmail };
                    emailParms.ccAddressList = new List<string> { };
                    emailParms.bccAddressList = new List<string> { };
                }

                // Joins all per-row PDFs into one file when rows append to one attachment. With
                // first path "inv.pdf", the joined file is written to "inv - combined.pdf", all
                // inputs are deleted, and the joined file is moved to "inv.pdf". Only the first
                // document is then kept in the list.
                if ((ge.rowsToEmailsMethod == "each_row_appends_attachment") && (ge.docs.Count > 1)) {
                    List<string> files = new List<string>();
                    foreach (GeneratedDoc gd in ge.docs) {
                        files.Add(gd.pdfFilePath);
                    }
                    GeneratedDoc gdoc = ge.docs[0];
                    string combinedFileName = gdoc.pdfFilePath.Replace(".pdf", " - combined.pdf");
                    AppendPDF.appendPdfs(combinedFileName, files);

                    foreach (GeneratedDoc gd in ge.docs) {
                        File.Delete(gd.pdfFilePath);
                    }
                    try {
                        //combined files are issouig a copy/access
                        File.Move(combinedFileName, gdoc.pdfFilePath);
                    } catch (Exception e) {
                        string m = e.Message;
                        log.Error(m + " Error renaming: " + combinedFileName + " to: " + gdoc.pdfFilePath);
                        throw new Exception(m);
                    }
                    ge.docs.RemoveRange(1, ge.docs.Count-1);

                    //while this is an edge case, we need to move stuff out of wm
                    SecuritySettings ss = gdoc.attach.ss;
                    // The joined file is secured from the first document's settings, with
                    // passwords resolved from the email's last row. Watermark switches are not
                    // rebuilt here.
                    if ((ss != null) && (ss.enable)) {
                        gdoc.setSecurityStampArgs = "";
                        SecurityAndStamp.setSecurity(ge, gdoc, ge.rowEnd);
                        if (!String.IsNullOrEmpty(gdoc.setSecurityStampArgs)) {
                            SecurityAndStamp.runSecurityStamper(gdoc.setSecurityStampArgs);
                        }
                    }
                }

                // Generated PDFs are added after any attachments named by the template.
                foreach (GeneratedDoc gd in ge.docs) {
                    emailParms.attachmentFilesList.Add(gd.pdfFilePath);
                    emailParms.attachmentFileNamesList.Add(gd.pdfAttachName);
                }

                // Each email gets its own .eml path, named by its file id; a missing file is not an
                // error.
                emailParms.saveFileName = Program.getDataDir() + "emails\\" + emailParms.fileId + ".eml";
                try {
                    File.Delete(emailParms.saveFileName);
                } catch (Exception e) {
                    //might not be here, ok
                }

                // preview / dont send or phone to pdf
                bool done = false;
                // An email with no to, cc or bcc address is saved rather than sent when SMS is
                // enabled for the template. When sending live without SMS, it is an error.
                bool noEmailAddress = emailParms.toAddressList.Count == 0 && emailParms.ccAddressList.Count == 0 && emailParms.bccAddressList.Count == 0;
                if (merge.config.sendModeSetting == Config.sendMode_dontSend || (noEmailAddress && this.et.sms.enabled)) {
                    mailer.Mailer.saveAsMimeFile(emailParms, emailParms.saveFileName);
                //live send...
                } else {
                    if (noEmailAddress) {
                        throw new Exception("There are no email addresses listed for this message");
                    }
                    // Unlicensed copies get a credit line, as HTML or plain text to match the
                    // body.
                    if (!Program.isLicensed) {
                        if (mailer.Mailer.isHTML(emailParms.body)) {
                            emailParms.body += "<br/><br/>pdfMachine merge by <a href=\"https://beltaza.com/pdfmachine_merge\">Beltaza Software</a>";
                        } else {
                            emailParms.body += "\n\npdfMachine merge by Beltaza Software\n\n";
                        }
                    }
                    // Gmail goes through a saved file. Attachments are checked, the .eml is
                    // written, and the web app sends it with the account's draft flag. Failure is
                    // detected when its reply lacks "success".
                    if (emailParms.sendMethod == mailer.EmailSendMethod.EMAIL_SEND_METHOD_GMAIL) {
                        mailer.Mailer.checkUploadAttachments(emailParms);
                        mailer.Mailer.saveAsMimeFile(emailParms, emailParms.saveFileName);

                        string result = WebApp.runGmailSend(emailParms.saveFileName, sa.draft);
                        if (result.IndexOf("success") < 0) {
                            throw new Exception("Failed to send email using gmail: " + result);
                        }

                    } else {
                        int tries = 0;
                        // Up to five attempts, three seconds apart, ending early on cancel.
                        while (!merge.mergeStatus.cancel) {
                            tries++;
                            try {
                                SendAccount lsa = merge.config.getSendAccount(et.sendAccountName);
                                // The account is read again from config on each attempt. If
                                // sendEmail changed the token expiry on emailParms, the new tokens
                                // are copied to the account and the config is saved.
                                long emailParmsTokenExpires = lsa.emailParms.tokenExpires;
                                mailer.Mailer.sendEmail(emailParms, lsa.draft);
                                if (emailParmsTokenExpires != emailParms.tokenExpires) {
                                    lsa.emailParms.tokenExpires = emailParms.tokenExpires;
                                    lsa.emailParms.refreshToken = emailParms.refreshToken;
                                    lsa.emailParms.accessToken = emailParms.accessToken;
                                    Program.saveConfig(merge.config);
                                }
                                break;
                            }catch (FileNotFoundException fnfe) {
                                // A missing attachment is not retried; it goes straight to the
                                // FileNotFoundException handler below.
                                throw fnfe;
                            } catch (Exception e) {
                                //"Invalid to Header" relevant only for Gmail as of this time
                                if ((e.Message.ToLower().Contains("outlook cannot resolve name")) || 
                                    ((e.Message.ToLower().Contains("gmail")) && (e.Message.ToLower().Contains("invalid to header")))) {
                                    // These recipient errors are rethrown at once instead of
                                    // retried.
                                    throw e;
                                } else if (tries == 5) {
                                    throw e;
                                } else {
                                    log.Info("sendMail fail, attempt: " + tries.ToString() + ", " + e.ToString());
                                    Thread.Sleep(3000);
                                }
                            }
                        }
                        // A cancelled send closes the connection and returns without logging or
                        // counting the email.
                        if (merge.mergeStatus.cancel) {
                            mailer.Mailer.closeConnection(this.templateParms.sendMethod);

                            return;
                        }
                    }
                    // done marks a live send. Saved messages are still logged and counted but skip
                    // the reconnect and rate-limit steps.
                    done = true;
                }

                merge.mergeStatus.logSentEmail(emailParms, ge, null);
                count++;
                if (done) {
                    // Reconnects after every maxPerConnection emails but not after the last one:
                    // with 50 per connection and 120 emails, after the 50th and 100th.
                    if ((maxPerConnection > 0) && (count > 0) && (count < merge.generatedEmails.Count) && (count % maxPerConnection == 0)) {
                        mailer.Mailer.forceReconnect(this.templateParms.sendMethod);
                    }
                    if (sa.maxEmailsPerHour > 0) {
                        if (count < merge.generatedEmails.Count) {
                            //rateTime in milliseconds
                            int rateTime = 3600000 / sa.maxEmailsPerHour;
                            if (rateTime > 0) {
                                merge.mergeStatus.logStep("send", "Sleeping " + rateTime + " milliseconds.");
                                DateTime endRateTimeout = DateTime.Now.AddMilliseconds(rateTime);
                                // The wait is sliced into a tenth of the pause, kept between 25
                                // and 333 ms, so a cancel is noticed quickly. 30000 ms uses 333 ms
                                // slices; 360 ms (10000 per hour) uses 36 ms.
                                int sleepInterval = rateTime / 10;
                                if (sleepInterval > 333) {
                                    sleepInterval = 333;
                                } else if (sleepInterval < 25) {
                                    sleepInterval = 25;
                                }
                                while (DateTime.Now < endRateTimeout) {
                                    if (merge.mergeStatus.cancel == true) {
                                        merge.mergeStatus.logStep("sendMergeEmails", "User cancelled");
                                        break;
                                    }
                                    Thread.Sleep(sleepInterval);
                                }
                            }
                        }
                    }
                }
            } catch (FileNotFoundException e) {

                // A missing attachment file is logged and recorded against this email, then
                // swallowed so the merge moves on.
                log.Error("Could not attach file. File \"" + e.FileName + "\" not found. note: Lists of Attachments should have the | symbol used as a separator.");
                log.Info(e.ToString() + " problem row: " + merge.grid.ToString(ge.rowEnd));
                merge.mergeStatus.logSentEmail(emailParms, ge, "Could not attach file. File \"" + e.FileName + "\" not found.");

            } catch (Exception e) {

                string errormessage = e.Message;
                if (e.Message.ToLower().Contains("mail relay denied")) {
                    errormessage += " Try setting the From address in the merge profile.";
                }
                log.Error(errormessage + " problem row: " + merge.grid.ToString(ge.rowEnd));

                // Disk-full errors close the connection and stop the merge before the email is
                // recorded.
                if ((e.Message.ToLower().Contains("database or disk is full")) || (e.Message.ToLower().Contains("not enough space"))) {
                    mailer.Mailer.closeConnection(this.templateParms.sendMethod);
                    //we cant send email as no space on disk so rethrow.
                    throw e;
                }
                merge.mergeStatus.logSentEmail(emailParms, ge, errormessage);

                // A connection closed by the server is recorded, the connection is closed, and the
                // error is swallowed. Every other error is recorded and rethrown.
                if (e.Message.ToLower().Contains("server has closed the connection")) {
                    mailer.Mailer.closeConnection(emailParms.sendMethod);
                } else {
                    throw e;
                }
            }
        }

         /// <summary>
         /// Call after the last send to close the connection for the template's send method.
         /// </summary>
         public void finishSending() {
            mailer.Mailer.closeConnection(this.templateParms.sendMethod);
         }
 
        /// <summary>
        /// Builds a new EmailParms for one email. Subject, body, From, unsubscribe, reply-to,
        /// address and attachment fields are rendered as Liquid with vars. Connection and token
        /// settings are copied unchanged, and each call assigns a new fileId.
        /// </summary>
        private mailer.EmailParms subMergeFields(Hash vars, mailer.EmailParms templateParms) {
            mailer.EmailParms subbedParms = new mailer.EmailParms();
            subbedParms.jobId = merge.jobId;
            subbedParms.fileId = Program.getNewId();
            subbedParms.googleDriveFolderId = merge.googleDriveFolderId;
            subbedParms.googleUploaderPath = merge.googleUploaderPath;

            subbedParms.subject = TelvotroLiquid.run(vars, templateParms.subject, "", false, "In email subject.");

            bool isHTML = mailer.Mailer.isHTML(templateParms.body);
            string body = templateParms.body;

            // HTML editors can entity-encode text inside {{ }} and {% %}; decoding it back lets
            // Liquid parse the tags, e.g. "&quot;" becomes a quote.
            int searcher = 0;
            // Each {{ is paired with the next }} after it, and scanning stops at the first
            // unclosed {{. Scanning resumes after the decoded text because decoding can shorten
            // the tag; "&amp;" becomes "&", five characters to one.
            while (true) {
                int start = 0;
                if ((start = body.IndexOf("{{", searcher)) < 0) {
                    break;
                }
                int end = 0;
                if ((end = body.IndexOf("}}", start)) < 0) {
                    break;
                }
                string wholeMergeField = body.Substring(start, end + 2 - start);
                string  wholeMergeFieldDecoded = HttpUtility.HtmlDecode(wholeMergeField);
                if (wholeMergeField != wholeMergeFieldDecoded) {
                    body = body.Remove(start, end + 2 - start);
                    body = body.Insert(start, wholeMergeFieldDecoded);
                }
                searcher = start + wholeMergeFieldDecoded.Length;
            }

            searcher = 0;
            // The same decoding pass for {% %} tags.
            while (true) {
                int start = 0;
                if ((start = body.IndexOf("{%", searcher)) < 0) {
                    break;
                }
                int end = 0;
                if ((end = body.IndexOf("%}", start)) < 0) {
                    break;
                }
                string wholetag = body.Substring(start, end + 2 - start);
                string wholetagDecoded = HttpUtility.HtmlDecode(wholetag);
                if (wholetag != wholetagDecoded) {
                    body = body.Remove(start, end+ 2 - start);
                    body = body.Insert(start, wholetagDecoded);
                }
                searcher = start + wholetagDecoded.Length;
            }

            //check for {=true=} or false...
            body = Zipper.parseForRepeat(body);
            string lineFeed = "<br/>";
            // Only the body is rendered with "<br/>" and true as the extra arguments; every other
            // field uses "" and false.
            subbedParms.body = TelvotroLiquid.run(vars, body, lineFeed, true, "email body");

            subbedParms.smtpFromAddress = TelvotroLiquid.run(vars, templateParms.smtpFromAddress, "", false, "email 'From' address");
            subbedParms.smtpUnsubscribeAddress = TelvotroLiquid.run(vars, templateParms.smtpUnsubscribeAddress, "", false, "email 'Unsubscribe address'");
            subbedParms.smtpUnsubscribeSubject = TelvotroLiquid.run(vars, templateParms.smtpUnsubscribeSubject, "", false, "email 'Unsubscribe subject'");
            subbedParms.smtpUnsubscribeLink = TelvotroLiquid.run(vars, templateParms.smtpUnsubscribeLink, "", false, "email 'Unsubscribe link'");

            subbedParms.replyToAddress = TelvotroLiquid.run(vars, templateParms.replyToAddress, "", false, "");
            // Address fields are rendered one template entry at a time with blanks dropped.
            // separateEmails then splits each entry into single addresses in place.
            subbedParms.toAddressList = subList(vars, templateParms.toAddressList);
            separateEmails(subbedParms.toAddressList);
            subbedParms.ccAddressList = subList(vars, templateParms.ccAddressList);
            separateEmails(subbedParms.ccAddressList);
            subbedParms.bccAddressList = subList(vars, templateParms.bccAddressList);
            separateEmails(subbedParms.bccAddressList);

            subbedParms.attachmentFilesList = subList(vars, templateParms.attachmentFilesList);
            subbedParms.attachmentFileNamesList = subList(vars, templateParms.attachmentFileNamesList);
            // Both attachment lists are split into one entry per file, so a single merge value can
            // list several files.
            splitFileNamesIntoList(ref subbedParms.attachmentFilesList);
            splitFileNamesIntoList(ref subbedParms.attachmentFileNamesList);
            //remove file paths, since attachments go in same <folder>/tmp
            //ie.. a filename of w:\Airtable_3feb2021_bus_doc_test\output\bus_8777_2057_1237.pdf becomes bus_8777_2057_1237.pdf
            for (int i = 0; i < subbedParms.attachmentFileNamesList.Count; i++) {
                subbedParms.attachmentFileNamesList[i] = Path.GetFileName(subbedParms.attachmentFileNamesList[i]).Trim();
            }
            subbedParms.sendMethod = templateParms.sendMethod;
            subbedParms.smtpHostPort = templateParms.smtpHostPort;
            subbedParms.smtpPassword = templateParms.smtpPassword;
            subbedParms.smtpSecurity = templateParms.smtpSecurity;
            subbedParms.smtpUser = templateParms.smtpUser;
            subbedParms.outlookDisplayName = templateParms.outlookDisplayName;
            subbedParms.outlookSMTPAddress = templateParms.outlookSMTPAddress;
            subbedParms.accessToken = templateParms.accessToken;
            subbedParms.refreshToken = templateParms.refreshToken;
            subbedParms.tokenExpires = templateParms.tokenExpires;
            subbedParms.embededImageDPI = templateParms.embededImageDPI;
            subbedParms.attachPDF = templateParms.attachPDF;
            return subbedParms;
        }
        private void separateEmails(List<String> l) {
            List<string> addresses = new List<string>();
            foreach (string s in l) {
                char[] splitters = new char[] { '"', ';', ',', ':' };
                int idx = 0;
                int searcher = 0;
                int start = 0;
                int nameStart = 0;
                bool inQuote = false;
                bool inName = false;
                do {
                    idx = s.IndexOfAny(splitters, searcher);
                    // At the end, the text after the last split point is added, unless a quote is
                    // still open or nothing is left.
                    if (idx == -1) {
                        if ((!inQuote) && (start != s.Length)) {
                            addresses.Add(s.Substring(start).Trim());
                        }
                    } else {
                        switch (s[idx]) {
                            case '"':
                                if ((idx == searcher) || ((idx > searcher) && (s[idx - 1] != '\\'))) {
                                    inQuote = !inQuote;
                                    if (inQuote) {
                                        start = searcher;
                                    }
                                }
                                break;
                            case ':':
                                // A colon outside quotes starts a group that ends at the next
                                // semicolon. For "Team: a@x, b@y;" the comma does not split, and
                                // the semicolon adds "Team: a@x,b@y;" as one entry, with the
                                // semicolon kept and ", " collapsed to ",".
                                if (!inQuote && !inName) {
                                    inName = true;
                                    nameStart = start;
                                }
                                break;
                            case ';':
                                if (!inQuote) {
                                    if (inName) {
                                        start = nameStart;
                                        string addressName = Regex.Replace(s.Substring(start, idx-start+1).Trim(), ",\\s+", ",", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                        addresses.Add(addressName);
                                        inName = false;
                                    } else {
                                        addresses.Add(s.Substring(start, idx - start).Trim());
                                    }
                                    start = idx + 1;
                                }
                                break;
                            case ',':
                                if (!inQuote) {
                                    if (!inName) {
                                        addresses.Add(s.Substring(start, idx - start).Trim());
                                    }
                                    start = idx + 1;
                                }
                                break;
                        }
                        searcher = idx + 1;
                    }
                } while (idx != -1);
            }
            l.Clear();
            l.AddRange(addresses);
        }

        /// <summary>
        /// Takes ref because it swaps in a new list. It splits on tab, newline, carriage return and
        /// |, and drops pieces that are empty or only spaces.
        /// </summary>
        private void splitFileNamesIntoList(ref List<string> list) {
            List<string>  filenames = new List<string>();

            foreach (string f in list) {
                if (!string.IsNullOrEmpty(f)) {
                    char[] splitters = new char[] { '\t', '\n', '\r', '|' };
                    string[] list2 = f.Split(splitters, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string ff in list2) {
                        if (ff.Trim(new char[] { ' ' }).Length > 0) {
                            filenames.Add(ff.Trim(new char[] { ' ' }));
                        }
                    }
                }
            }
            list = filenames;
        }

        /// <summary>
        /// Entries that render blank are dropped, so an address field whose merge value is empty
        /// produces no recipient.
        /// </summary>
        private List<string> subList(Hash vars, List<string> templateList) {
            List<string> list = new List<string>();
            foreach (string tField in templateList) {
                list.Add(TelvotroLiquid.run(vars, tField, "", false, ""));
            }
            list = list.FindAll(s => !string.IsNullOrWhiteSpace(s));
            return list;
        }
    }
}
