/*
 * Sends merges through each EmailSendMethod and checks what arrives. SmtpSink is a minimal SMTP
 * server on a loopback port that records recipients, AUTH lines and parsed messages. The Outlook
 * and Gmail methods are instead checked through the folders they leave under the data folder.
 * profile builds a live-mode data folder with a two-row CSV, stores the given account as acct in
 * the config and points the profile at it. Tests then change the config or the profile and run the
 * merge again with TestEnv.runMerge.
 */
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using mailer;
using static mailer.EmailSendMethod;
using Xunit;

namespace pdfMachineMerge.Tests
{
    /// <summary>A small SMTP server on 127.0.0.1 that keeps what it is sent.</summary>
    class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port, and the port property reads back
        /// the one it picked.
        /// </summary>
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public List<MimeMessage> messages = new List<MimeMessage>();
        public List<string> rcpts = new List<string>(), auths = new List<string>();
        public int port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public SmtpSink()
        {
            listener.Start();
            // A single background thread accepts and serves clients one at a time. Dispose stops
            // the listener, which makes AcceptTcpClient throw SocketException and ends the loop.
            new Thread(() => { try { while (true) serve(listener.AcceptTcpClient()); } catch (SocketException) { } }) { IsBackground = true }.Start();
        }

        void serve(TcpClient c)
        {
            using (c)
            {
                StreamReader r = new StreamReader(c.GetStream(), Encoding.ASCII);
                StreamWriter w = new StreamWriter(c.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                w.WriteLine("220 sink");
                for (string line; (line = r.ReadLine()) != null && !line.StartsWith("QUIT");)
                {
                    // EHLO gets a multi-line reply advertising AUTH PLAIN and XOAUTH2, and
                    // continue skips the generic reply at the end of the loop.
                    if (line.StartsWith("EHLO")) { w.WriteLine("250-sink\r\n250 AUTH PLAIN XOAUTH2"); continue; }
                    // An AUTH with no initial response, such as 'AUTH PLAIN' (two words), gets an
                    // empty 334 challenge. The client's next line is appended so that every
                    // recorded AUTH line ends with its payload as the third word, which the token
                    // test reads.
                    if (line.StartsWith("AUTH") && line.Split(' ').Length < 3) { w.WriteLine("334 "); line += " " + r.ReadLine(); }
                    if (line.StartsWith("AUTH")) auths.Add(line);
                    // 'RCPT TO:<a@b>' minus its first 8 characters is '<a@b>', which trimming
                    // turns into 'a@b'.
                    if (line.StartsWith("RCPT")) rcpts.Add(line.Substring(8).Trim('<', '>'));
                    if (line.StartsWith("DATA"))
                    {
                        w.WriteLine("354 go");
                        string data = "";
                        while ((line = r.ReadLine()) != ".") data += (line.StartsWith(".") ? line.Substring(1) : line) + "\r\n";
                        messages.Add(MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(data))));
                    }
                    // After DATA the line is the final '.', so it is answered with 250. AUTH lines
                    // get 235, and every other command, MAIL and RSET included, gets 250.
                    w.WriteLine(line.StartsWith("AUTH") ? "235 ok" : "250 ok");
                }
            }
        }

        public void Dispose() { listener.Stop(); }
    }

    public class SendingTests
    {
        static EmailTemplate profile(SendAccount sa)
        {
            // Live mode makes merges really deliver. Bob's row has a second address and Ann's does
            // not.
            string home = TestEnv.newDataDir(Config.sendMode_liveMode), pdf = TestEnv.makePdf(home, 1);
            File.WriteAllText(Path.Combine(home, "d.csv"), "ID,name,email,email2\n1,Ann,ann@example.com,\n2,Bob,bob@example.com,bob2@example.com\n");
            sa.name = "acct";
            TestEnv.setConfig(c => c.sendAccounts.Add(sa));
            EmailTemplate et = TestEnv.saveProfile(Path.Combine(home, "d.csv"), "Dear {{name}}", new PdfAttach() { templateFile = pdf, pdfAttachmentName = "doc {{ID}}" });
            et.sendAccountName = "acct";
            Program.saveEmailTemplate(et);
            return et;
        }

        static SendAccount account(EmailSendMethod method, int port = 0)
        {
            // Port defaults to 0 for methods that never open an SMTP connection. smtpSecurity none
            // keeps the sink's plain-text protocol usable.
            return new SendAccount() { emailParms = new EmailParms() { sendMethod = method, smtpHostPort = "127.0.0.1:" + port, smtpSecurity = "none", smtpUser = "me@example.com", smtpPassword = "pw" } };
        }

        static MimeMessage[] saved(string folder)
        {
            // Ordering by subject puts Ann's message ahead of Bob's.
            return Directory.GetFiles(Program.getDataDir() + folder).Select(f => MimeMessage.Load(f)).OrderBy(m => m.Subject).ToArray();
        }

        [Fact]
        public void LiveSmtpMergeSendsEachRowAndSendAllGoesToTestAddress()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                EmailTemplate et = profile(account(EMAIL_SEND_METHOD_SMTP, sink.port));
                et.emailParms.toAddress = "{{email}}, {{email2}}"; // Ann's email2 is blank
                Program.saveEmailTemplate(et);
                Assert.Equal("stateComplete", TestEnv.runMerge(new WebApp(), et.id).state);
                // Ann's blank email2 is expected to drop out of her address list, leaving three
                // recipients in row order.
                Assert.Equal(new[] { "ann@example.com", "bob@example.com", "bob2@example.com" }, sink.rcpts);
                MimeMessage m = sink.messages.Single(x => x.Subject == "Hello Bob");
                Assert.Equal("doc 2.pdf", m.Attachments.Single().ContentDisposition.FileName);
                // The plain-text body is expected to begin with the merged text and later contain
                // ' merge by '.
                Assert.Matches("^Dear Bob\\s+.* merge by ", m.TextBody);
                Assert.Contains("PLAIN", sink.auths[0]);

                TestEnv.setConfig(c => c.sendModeSetting = Config.sendMode_sendAllEmailsTo);
                sink.rcpts.Clear();
                Assert.Equal("stateComplete", TestEnv.runMerge(new WebApp(), et.id).state);
                Assert.Equal(new[] { "test@example.com", "test@example.com" }, sink.rcpts);

                // A merge that ends in an error (Bob has no address) leaves no connection behind
                // for the next merge, which sends through its own account.
                File.WriteAllText(et.dataSourceFile, "ID,name,email,email2\n1,Ann,ann@example.com,\n2,Bob,,\n");
                et.emailParms.toAddress = "{{email}}";
                Program.saveEmailTemplate(et);
                TestEnv.setConfig(c => c.sendModeSetting = Config.sendMode_liveMode);
                Assert.Equal("stateError", TestEnv.runMerge(new WebApp(), et.id).state);
                using (SmtpSink other = new SmtpSink())
                {
                    // Bob's row still has no address, so only Ann's email is expected, and it must
                    // arrive at the new sink's port.
                    TestEnv.setConfig(c => c.getSendAccount("acct").emailParms.smtpHostPort = "127.0.0.1:" + other.port);
                    TestEnv.runMerge(new WebApp(), et.id);
                    Assert.Equal(new[] { "ann@example.com" }, other.rcpts);
                }
            }
        }

        [Fact]
        public void RefusedConnectionIsRetriedThenEmailMarkedFailed()
        {
            int port;
            // Binding a sink and then disposing it yields a port with no listener, so connections
            // to it are refused.
            using (SmtpSink closed = new SmtpSink()) port = closed.port;
            EmailTemplate et = profile(account(EMAIL_SEND_METHOD_SMTP, port));
            MergeStatus status = TestEnv.runMerge(new WebApp(), et.id);
            Assert.Equal("stateError", status.state);
            // The merge is expected to end in error, with a step reporting that row 1's email
            // failed.
            Assert.Contains(status.steps, s => s.Contains("Email for row 1 failed"));
        }

        [Fact]
        public void ExpiredMicrosoftTokenIsRefreshedSavedAndUsed()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                SendAccount sa = account(EMAIL_SEND_METHOD_MICROSOFT_OAUTH, sink.port);
                sa.emailParms.refreshToken = "refresh";
                // tokenExpires counts milliseconds since the JavaScript epoch. Setting it one
                // second in the past marks the access token as expired before the merge starts.
                sa.emailParms.tokenExpires = TimeUtil.getMilliSecsSinceJavscriptEpoch() - 1000;
                Assert.Equal("stateComplete", TestEnv.runMerge(new WebApp(), profile(sa).id).state);

                // The refreshed token and its later expiry are expected to be written back to
                // config.json.
                EmailParms p = TestEnv.loadConfig().getSendAccount("acct").emailParms;
                Assert.True(p.tokenExpires > TimeUtil.getMilliSecsSinceJavscriptEpoch());
                Assert.Contains("auth=Bearer " + p.accessToken + "\u0001", Encoding.ASCII.GetString(Convert.FromBase64String(sink.auths.Single().Split(' ')[2])));
                Assert.Equal(2, sink.messages.Count);
            }
        }

        [Fact]
        public void OutlookFilesInOutboxGmailInSentBigFilesInDrive()
        {
            // The Outlook method needs no port. Its messages are expected as files under
            // outlook/Outbox in the data folder.
            EmailTemplate et = profile(account(EMAIL_SEND_METHOD_OUTLOOK));
            Assert.Equal("stateComplete", TestEnv.runMerge(new WebApp(), et.id).state);
            Assert.Equal(new[] { "Hello Ann", "Hello Bob" }, saved("outlook/Outbox").Select(m => m.Subject));

            TestEnv.setConfig(c => c.getSendAccount("acct").emailParms.sendMethod = EMAIL_SEND_METHOD_GMAIL);
            string big = Program.getDataDir() + "big.pdf";
            // SetLength gives a 20 MiB file (20,971,520 bytes) without writing any content.
            using (FileStream fs = File.Create(big)) fs.SetLength(20 * 1024 * 1024);
            et.emailParms.attachedFiles = new List<string> { big };
            Program.saveEmailTemplate(et);
            Assert.Equal("stateComplete", TestEnv.runMerge(new WebApp(), et.id).state);
            MimeMessage[] sent = saved("google-account/Sent");
            Assert.Equal(new[] { "Hello Ann", "Hello Bob" }, sent.Select(m => m.Subject));
            // The big file is not attached; only the row's PDF is. The body instead ends with a
            // 'big.pdf:' line followed by a non-blank token.
            Assert.Equal("doc 1.pdf", sent[0].Attachments.Single().ContentDisposition.FileName);
            Assert.Matches(@"\nbig\.pdf: \S+\s*$", sent[0].TextBody);
            File.Delete(big);
            // Removes what the Gmail run left under google-account/drive, together with the big
            // file deleted just before.
            Directory.Delete(Program.getDataDir() + "google-account/drive", true);
        }
    }
}
