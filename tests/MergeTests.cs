/*
 * Runs whole merges through WebApp, or through Merge directly, against a fresh data folder from
 * TestEnv.newDataDir, whose default send mode is dontSend. Each test checks the outcome through
 * the final MergeStatus fields, the .eml files the merge leaves in the data folder's emails
 * directory, and the records kept in Db. TestEnv.runMerge starts a merge and polls until WebApp
 * reports it finished, so every status read here is the final one.
 */
using MimeKit;
using System.IO;
using System.Linq;
using Xunit;

namespace pdfMachineMerge.Tests
{
    public class MergeTests
    {
        [Fact]
        public void DontSendMakesOneEmlPerRowWithItsPdfAndRecordsIt()
        {
            string home = TestEnv.newDataDir();
            string pdf = TestEnv.makePdf(home, 1);
            // each row names its PDF template: one with an upper-case extension, one without
            File.Copy(pdf, Path.Combine(home, "Form.PDF"));
            File.Copy(pdf, Path.Combine(home, "other.pdf"));
            File.WriteAllText(Path.Combine(home, "data.csv"), "ID,name,email,form\n1,Name0,p0@example.com,Form.PDF\n2,Name1,p1@example.com,other\n");
            // templateFile is itself merged per row: {{form}} becomes home/Form.PDF for row 1 and
            // home/other for row 2, and the test expects both to resolve to a PDF.
            // pdfAttachmentName 'doc {{ID}}' becomes 'doc 1.pdf' for row 1.
            EmailTemplate et = TestEnv.saveProfile(Path.Combine(home, "data.csv"), "<p>Dear {{name}}</p>", new PdfAttach() { templateFile = Path.Combine(home, "{{form}}"), pdfAttachmentName = "doc {{ID}}" });

            MergeStatus status = TestEnv.runMerge(new WebApp(), et.id);

            Assert.Equal("stateComplete", status.state);
            // Both counters are expected to reach 2, one per row, even though this mode sends
            // nothing.
            Assert.Equal(2, status.numDocsPrinted);
            Assert.Equal(2, status.numEmailsSent);
            // Ordering by subject puts row 1's email (Hello Name0) at index 0 and row 2's at index
            // 1.
            MimeMessage[] emails = Directory.GetFiles(Program.getDataDir() + "emails", "*.eml").Select(f => MimeMessage.Load(f)).OrderBy(m => m.Subject).ToArray();
            Assert.Equal(new[] { "Hello Name0", "Hello Name1" }, emails.Select(m => m.Subject));
            Assert.Equal("doc 1.pdf", emails[0].Attachments.Single().ContentDisposition.FileName);
            Assert.Equal("p1@example.com", emails[1].To.Mailboxes.Single().Address);
            using (Db db = new Db())
            {
                long count;
                // getWithSameParent is expected to return one record per email of this merge run,
                // and ftsSearch exactly one record for Name1.
                Assert.Equal(2, db.getWithSameParent(status.mergeRun.id, out count).Count);
                Assert.Single(db.ftsSearch("Name1", out count));
            }
        }

        [Fact]
        public void RowsWithTheSameToAddressMakeOneEmail()
        {
            string home = TestEnv.newDataDir();
            string pdf = TestEnv.makePdf(home, 1);
            TestEnv.makeCsv(home, "a,a,b");
            EmailTemplate et = TestEnv.saveProfile(Path.Combine(home, "data.csv"), "<p>{{name_array | join: ','}}</p>", new PdfAttach() { templateFile = pdf, pdfAttachmentName = "doc {{ID}}" });
            // The profile is saved again because saveProfile has already written it without this
            // method.
            et.rowsToEmailsMethod = "each_row_generates_attachment";
            Program.saveEmailTemplate(et);

            MergeStatus status = TestEnv.runMerge(new WebApp(), et.id);

            Assert.Equal("stateComplete", status.state);
            // Three rows fold into two emails, because the two a@ rows share one, yet each row
            // still prints its own PDF.
            Assert.Equal(2, status.maxEmails);
            Assert.Equal(3, status.numDocsPrinted);
            MimeMessage first = Directory.GetFiles(Program.getDataDir() + "emails", "*.eml").Select(f => MimeMessage.Load(f)).Single(m => m.To.Mailboxes.Single().Address == "a@example.com");
            Assert.Equal(2, first.Attachments.Count());
            // name_array collects the grouped rows' names, so the join filter renders Name0,Name1.
            Assert.Contains("Name0,Name1", first.HtmlBody);
        }

        [Fact]
        public void MissingDataSourceEndsInErrorAndUnsupportedTemplateIsReported()
        {
            string home = TestEnv.newDataDir();
            // data.csv is written only so that the second profile below has a data source that
            // exists.
            TestEnv.makeCsv(home, "p0");
            WebApp wa = new WebApp();
            EmailTemplate et = TestEnv.saveProfile(Path.Combine(home, "nosuch.csv"), "x");
            MergeStatus status = TestEnv.runMerge(wa, et.id);
            Assert.Equal("stateError", status.state);
            Assert.Contains("nosuch.csv", status.message);

            // The same WebApp runs a second merge after the first has ended. The message is
            // expected to be the translated text followed by the extension in brackets.
            et = TestEnv.saveProfile(Path.Combine(home, "data.csv"), "x", new PdfAttach() { templateFile = Path.Combine(home, "t.docx"), pdfAttachmentName = "a" });
            status = TestEnv.runMerge(wa, et.id);
            Assert.Equal("stateError", status.state);
            Assert.Equal(LANG.t("errUnsupFileType") + " [.docx]", status.message);
        }

        [Fact]
        public void SecondStartIsRefusedAndCancelEndsTheMerge()
        {
            string home = TestEnv.newDataDir();
            string pdf = TestEnv.makePdf(home, 1);
            // 300 rows keep the merge busy long enough for the second start and the cancel to
            // arrive while it is still running.
            TestEnv.makeCsv(home, string.Join(",", Enumerable.Range(0, 300).Select(i => "p" + i)));
            EmailTemplate et = TestEnv.saveProfile(Path.Combine(home, "data.csv"), "x", new PdfAttach() { templateFile = pdf, pdfAttachmentName = "doc {{ID}}" });
            WebApp wa = new WebApp();

            // startMerge returns null when it accepts a merge and a message string when it refuses
            // one.
            Assert.Null(wa.startMerge(et.id, 0));
            Assert.Equal("A merge is already in progress.", wa.startMerge(et.id, 0));
            wa.cancelMerge();
            while (wa.mergeInProgress()) System.Threading.Thread.Sleep(50);

            Assert.Equal("stateCancelled", wa.getMergeStatus().state);
            Assert.True(wa.getMergeStatus().numDocsPrinted < 300);
        }

        [Fact]
        public void SendAllToTestAddressPicksTheSelectedEmails()
        {
            string home = TestEnv.newDataDir();
            TestEnv.makeCsv(home, "p0,p1,p2,p3");
            TestEnv.setConfig(c => {
                c.sendModeSetting = Config.sendMode_sendAllEmailsTo;
                c.testModeNumberToSend = "All selected emails";
            });
            EmailTemplate et = TestEnv.saveProfile(Path.Combine(home, "data.csv"), "x");
            // In send-all-to mode with 'All selected emails', only the rows listed in
            // selectedRows, here 1 and 3, are expected to become emails.
            et.selectedRows.AddRange(new[] { 1, 3 });
            Program.saveEmailTemplate(et);
            // Merge is run directly and synchronously, so generatedEmails can be inspected as soon
            // as run returns.
            Merge merge = new Merge(Program.getEmailTemplate(et.id), 0);

            merge.run();

            Assert.Equal(new[] { 1, 3 }, merge.generatedEmails.Select(ge => ge.rowStart));
        }
    }
}
