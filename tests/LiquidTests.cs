/*
 * Most tests save a profile into a fresh data folder, run the whole merge with TestEnv.runMerge
 * and read the .eml files it writes with MimeKit. The outcome is MergeStatus.state, either
 * "stateComplete" or "stateError", with the reason in message. TelvotroLiquid.run and
 * Zipper.parseForRepeat are also called directly.
 */
using DotLiquid;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelvotroLiquidFilters;
using Xunit;

namespace pdfMachineMerge.Tests
{
    public class LiquidTests
    {
        /// <summary>
        /// Two rows share one address. The profile is saved again after the method change because
        /// runMerge gets only the id, so both rows make a single email.
        /// </summary>
        static EmailTemplate invoiceProfile(string home, string body, params PdfAttach[] attachments)
        {
            File.WriteAllText(Path.Combine(home, "data.csv"), "email,Salutation,Name,desc,price,qty,total,total_total\nann@example.com,Ms,Ann,Widget,1234.5,1,1234.5,1300\nann@example.com,Ms,Ann,Gadget,32.75,2,65.5,1300\n");
            EmailTemplate et = TestEnv.saveProfile(Path.Combine(home, "data.csv"), body, attachments);
            et.rowsToEmailsMethod = "multi_rows_generates_email";
            Program.saveEmailTemplate(et);
            return et;
        }

        [Fact]
        public void HtmlSampleBodyRendersOneLinePerRowAndBadSubjectTagFails()
        {
            string home = TestEnv.newDataDir();
            MakeExampleProfiles.ensureExamplesExist();
            string sample = Directory.GetFiles(Program.getDataDir() + "merge-profiles", "*HTML template using Liquid*.json").Single();
            EmailTemplate et = invoiceProfile(home, Program.getEmailBody(EmailTemplate.deSerialize(sample).id));

            Assert.Equal("stateComplete", TestEnv.runMerge(new WebApp(), et.id).state);
            string html = MimeMessage.Load(Directory.GetFiles(Program.getDataDir() + "emails", "*.eml").Single()).HtmlBody;
            // Splitting on "<td>" and counting cells that begin with a product name gives one per
            // data row, 2 here. 1234.5 must render as "1,234.50".
            Assert.Equal(2, html.Split(new[] { "<td>" }, StringSplitOptions.None).Count(s => s.StartsWith("Widget</td>") || s.StartsWith("Gadget</td>")));
            Assert.Contains("1,234.50", html);
            Assert.Contains("32.75", html);
            Assert.Contains("is due " + DateTime.Now.AddDays(30).ToString("d MMM yyyy"), html);

            // An unknown tag in the subject fails the merge, and the message names the subject.
            et.emailParms.subject = "Invoice {% nosuchtag %}";
            Program.saveEmailTemplate(et);
            MergeStatus status = TestEnv.runMerge(new WebApp(), et.id);
            Assert.Equal("stateError", status.state);
            Assert.Contains("In email subject.", status.message);
        }

        [Fact]
        public void RunEncodesValuesBreaksLinesAndNamesWhereOnError()
        {
            Hash vars = new Hash();
            vars["v"] = "a<b>\r\nc";
            vars["_rows"] = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "x", "1&2" } } };
            Assert.Equal("", TelvotroLiquid.run(vars, "", "<br/>", true, "email body"));
            // "a<b>\r\nc" is encoded to "a&lt;b&gt;", its \r\n becomes "<br/>", and "1&2" inside
            // the _rows loop becomes "1&amp;2". With encoding off and no break text, the value
            // passes through unchanged.
            Assert.Equal("a&lt;b&gt;<br/>c 1&amp;2", TelvotroLiquid.run(vars, "{{v}} {% for row in _rows %}{{row.x}}{% endfor %}", "<br/>", true, "email body"));
            Assert.Equal("a<b>\r\nc", TelvotroLiquid.run(vars, "{{v}}", "", false, "email body"));
            // Parse and runtime errors (division by zero) both throw DotLiquidException carrying
            // the last argument.
            Assert.Contains("email body", Assert.Throws<DotLiquidException>(() => TelvotroLiquid.run(vars, "{% if %}", "", false, "email body")).Message);
            Assert.Contains("In email subject.", Assert.Throws<DotLiquidException>(() => TelvotroLiquid.run(vars, "{{ 1 | divided_by: 0 }}", "", false, "In email subject.")).Message);
        }

        [Fact]
        public void ParseForRepeatWrapsOnlyRowsHoldingTheField()
        {
            string loose = "<p>{{ row.a | repeat_row }}</p><table><tr><td>x</td></tr></table>";
            Assert.Equal(loose, Zipper.parseForRepeat(loose));
            // Only a table row holding a repeat_row field is wrapped in the loop over _rows, with
            // or without spaces in the tag. The rows before and after it, and fields outside any
            // table, stay as they are.
            Assert.Equal("<table><tr><td>h</td></tr>{% for row in _rows %}<tr class=\"r\"><td>{{row.a|repeat_row}}</td><td>{{ row.b | repeat_row }}</td></tr>{% endfor %}<tr><td>t</td></tr></table>",
                Zipper.parseForRepeat("<table><tr><td>h</td></tr><tr class=\"r\"><td>{{row.a|repeat_row}}</td><td>{{ row.b | repeat_row }}</td></tr><tr><td>t</td></tr></table>"));
        }

        [Fact]
        public void SignHereDocumentGoesOutAsALinkInLiveModeAndStaysAttachedInDontSend()
        {
            string home = TestEnv.newDataDir(Config.sendMode_liveMode);
            Program.exePath = Path.Combine(TestEnv.programDir, "..", "..", "..", "stubs", "chrome-launcher");
            File.WriteAllText(Path.Combine(home, "contract.html"), "<p>Contract</p><p>{{ email | sign_here: Name }}</p>");
            // The Outlook send method makes the live-mode message land as a file in
            // outlook/Outbox.
            TestEnv.setConfig(c => c.sendAccounts.Add(new SendAccount() { name = "acct", emailParms = new mailer.EmailParms() { sendMethod = mailer.EmailSendMethod.EMAIL_SEND_METHOD_OUTLOOK } }));
            EmailTemplate et = invoiceProfile(home, "<p>Please sign:</p>{% sign_here_list %}", new PdfAttach() { templateFile = Path.Combine(home, "contract.html"), pdfAttachmentName = "contract {{Name}}" });
            et.sendAccountName = "acct";
            Program.saveEmailTemplate(et);

            Assert.Equal("stateComplete", TestEnv.runMerge(new WebApp(), et.id).state);
            MimeMessage sent = MimeMessage.Load(Directory.GetFiles(Program.getDataDir() + "outlook/Outbox").Single());
            // In live mode the document is not attached: a copy goes to signhere and the body
            // links to its file URL. The signers file lists the rendered name, then email, Name
            // and "[sign here 1]".
            Assert.Empty(sent.Attachments);
            string kept = Directory.GetFiles(Program.getDataDir() + "signhere", "*.pdf").Single();
            Assert.Contains("<a href=\"" + new Uri(kept).AbsoluteUri + "\">contract Ann.pdf</a>", sent.HtmlBody);
            Assert.Equal(new[] { "contract Ann.pdf", "ann@example.com\tAnn\t[sign here 1]" }, File.ReadAllLines(Path.ChangeExtension(kept, ".signers.txt")));

            Program.saveEmailBody(et.id, "<p>Please sign</p>");
            MergeStatus status = TestEnv.runMerge(new WebApp(), et.id);
            // While a document uses sign_here, a body without {% sign_here_list %} fails the
            // merge.
            Assert.Equal("stateError", status.state);
            Assert.Contains("no {% sign_here_list %} tag", status.message);

            TestEnv.setConfig(c => c.sendModeSetting = Config.sendMode_dontSend);
            // In dontSend mode the PDF stays attached under its rendered name, and the message
            // goes to the emails folder.
            Assert.Equal("stateComplete", TestEnv.runMerge(new WebApp(), et.id).state);
            Assert.Equal("contract Ann.pdf", MimeMessage.Load(Directory.GetFiles(Program.getDataDir() + "emails", "*.eml").Single()).Attachments.Single().ContentDisposition.FileName);
        }
    }
}
