/*
 * Checks the PDFs a merge attaches by reading them back out of the saved .eml files and examining
 * them two ways: page text comes from the external pdftotext command, and page count and size come
 * from PdfSharp. attachedPdfs turns each email's single attachment into a file under the test's
 * home, and pageText extracts one page's text, returning null when the file will not open. The
 * tests cover HTML templates printed through a browser, with stationery and per-row merged text on
 * the pages, per-row open passwords, and rows appended into one combined PDF, both emailed and
 * saved to a folder.
 */
using MimeKit;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace pdfMachineMerge.Tests
{
    public class PdfTests
    {
        /// <summary>
        /// The PDF attachment of each saved email, by subject, written to a file.
        /// </summary>
        static string[] attachedPdfs(string home)
        {
            // Ordering by subject makes out0.pdf the first row's attachment (Hello Name0) and
            // out1.pdf the second's. Single requires exactly one attachment per email, and
            // DecodeTo writes the part's decoded bytes rather than its transfer-encoded text.
            return Directory.GetFiles(Program.getDataDir() + "emails", "*.eml").Select(f => MimeMessage.Load(f)).OrderBy(m => m.Subject).Select((m, i) => {
                string pdf = Path.Combine(home, "out" + i + ".pdf");
                using (FileStream fs = File.Create(pdf)) ((MimePart)m.Attachments.Single()).Content.DecodeTo(fs);
                return pdf;
            }).ToArray();
        }

        /// <summary>
        /// pdftotext of one page, or null when the PDF does not open with the password.
        /// </summary>
        static string pageText(string pdf, int page, string password = "")
        {
            // -f and -l bound extraction to a single page, -upw supplies the user password (empty
            // by default), and the trailing - sends the text to standard output.
            ProcessStartInfo psi = new ProcessStartInfo("pdftotext", $"-f {page} -l {page} -upw \"{password}\" \"{pdf}\" -") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // stall the child process.
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // A nonzero exit, as when the password does not open the file, becomes null. The
                // tests assert null to show that a PDF is locked.
                return p.ExitCode == 0 ? text : null;
            }
        }

        [Fact]
        public void HtmlTemplatePrintsThroughChromeWithStationeryOnItsPagesUnderTheWatermark()
        {
            string home = TestEnv.newDataDir();
            // The page-break paragraph pushes 'Terms' onto a second page, so each row's PDF has
            // two pages.
            File.WriteAllText(Path.Combine(home, "invoice.html"), "<h1>Invoice for {{name}}</h1><p>Widget 3.50</p><p style='page-break-before:always'>Terms</p>");
            File.WriteAllText(Path.Combine(home, "stat.html"), "<p>LETTERHEAD of {{name}}</p>");
            File.WriteAllText(Path.Combine(home, "all.html"), "<p style='margin-top:300px'>BACKGROUND</p>");
            // the watermark merges to nothing for the first row, which keeps its PDF as printed
            File.WriteAllText(Path.Combine(home, "data.csv"), "ID,name,email,mark\n1,Name0,a@example.com,\n2,Name1,b@example.com,CONFIDENTIAL Name1\n");
            PdfAttach pa = new PdfAttach() { templateFile = Path.Combine(home, "invoice.html"), pdfAttachmentName = "invoice {{ID}}" };
            pa.htmlParms.pageSize = "Letter";
            pa.htmlParms.orientation = "Landscape";
            // The test expects stationeryFirst on page 1 only and stationeryAll on every page.
            pa.htmlParms.stationeryFirst.filename = Path.Combine(home, "stat.html");
            pa.htmlParms.stationeryAll.filename = Path.Combine(home, "all.html");
            pa.wm.t = "{{mark}}";
            EmailTemplate et = TestEnv.saveProfile(Path.Combine(home, "data.csv"), "<p>Hi</p>", pa);
            // Runs stubs/register-chrome.sh with HOME set to this test's home, which is the same
            // HOME runProgram passes to the program, and waits for it to finish.
            Process.Start(new ProcessStartInfo(Path.Combine(TestEnv.programDir, "..", "..", "..", "stubs", "register-chrome.sh")) { UseShellExecute = false, EnvironmentVariables = { ["HOME"] = home } }).WaitForExit();

            // This merge runs in a separate mono process through runProgram rather than through
            // WebApp in this process.
            Assert.Contains("stateComplete, PDF's generated: 2/2", TestEnv.runProgram(home, et.id));

            string[] pdfs = attachedPdfs(home);
            Assert.Equal(2, pdfs.Length);
            foreach (string text in new[] { "Invoice for Name0", "Widget 3.50", "LETTERHEAD of Name0", "BACKGROUND" }) Assert.Contains(text, pageText(pdfs[0], 1));
            Assert.DoesNotContain("LETTERHEAD", pageText(pdfs[0], 2));
            foreach (int page in new[] { 1, 2 })
            {
                Assert.Contains("BACKGROUND", pageText(pdfs[1], page));
                Assert.Contains("CONFIDENTIAL Name1", pageText(pdfs[1], page));
            }
            using (PdfDocument doc = PdfReader.Open(pdfs[0], PdfDocumentOpenMode.Import))
            {
                Assert.Equal(2, doc.PageCount);
                // Letter is 8.5 by 11 inches, and landscape swaps the two. At 72 points per inch
                // that gives 792 wide by 612 high.
                Assert.Equal(792, doc.Pages[0].Width.Point, 0);
                Assert.Equal(612, doc.Pages[0].Height.Point, 0);
            }
        }

        [Fact]
        public void HtmlTemplateWithoutChromeEndsWithHtmlPrintsMessage()
        {
            string home = TestEnv.newDataDir();
            File.WriteAllText(Path.Combine(home, "invoice.html"), "<p>{{name}}</p>");
            EmailTemplate et = TestEnv.saveProfile(TestEnv.makeCsv(home, "a"), "<p>Hi</p>", new PdfAttach() { templateFile = Path.Combine(home, "invoice.html"), pdfAttachmentName = "invoice" });
            // With Program.exePath cleared, the merge is expected to stop with the
            // browser-required message instead of producing a PDF.
            Program.exePath = null;

            MergeStatus status = TestEnv.runMerge(new WebApp(), et.id);

            Assert.Equal("stateError", status.state);
            Assert.Contains("chrome or chromium browser is required", status.message);
        }

        [Fact]
        public void EachPdfOpensOnlyWithItsRowsPasswordAndCarriesItsWatermarkOnEveryPage()
        {
            string home = TestEnv.newDataDir();
            PdfAttach pa = new PdfAttach() { templateFile = TestEnv.makePdf(home, 2), pdfAttachmentName = "doc {{ID}}" };
            pa.ss.enable = true;
            // pw{{ID}} merges to pw1 for row 1 and pw2 for row 2.
            pa.ss.openPassword = "pw{{ID}}";
            pa.wm.t = "Copy for {{name}}";
            EmailTemplate et = TestEnv.saveProfile(TestEnv.makeCsv(home, "a,b"), "<p>Hi</p>", pa);

            Assert.Equal("stateComplete", TestEnv.runMerge(new WebApp(), et.id).state);

            string[] pdfs = attachedPdfs(home);
            // Row 1's PDF must open neither with no password nor with row 2's password.
            Assert.Null(pageText(pdfs[0], 1));
            Assert.Null(pageText(pdfs[0], 1, "pw2"));
            Assert.Contains("Copy for Name0", pageText(pdfs[0], 1, "pw1"));
            // The template has two pages, and the merged text is expected on both.
            Assert.Contains("Copy for Name0", pageText(pdfs[0], 2, "pw1"));
            Assert.Contains("Copy for Name1", pageText(pdfs[1], 2, "pw2"));
        }

        [Fact]
        public void AppendedRowsGiveOneCombinedPdfSecuredOnceCombinedAndInFileModeOneSecuredPdfARow()
        {
            string home = TestEnv.newDataDir();
            string saveDir = Path.Combine(home, "saved");
            TestEnv.setConfig(c => {
                c.saveToFolder = true;
                c.saveDir = saveDir.Replace('/', '\\'); // a rooted Windows path, as Program.makeDir asks
            });
            PdfAttach pa = new PdfAttach() { templateFile = TestEnv.makePdf(home, 1), pdfAttachmentName = "doc" };
            pa.ss.enable = true;
            pa.ss.openPassword = "pw{{ID}}";
            pa.wm.t = "Copy for {{name}}";
            // Three rows to the same address with each_row_appends_attachment should give one
            // email whose single PDF combines the three one-page PDFs.
            EmailTemplate et = TestEnv.saveProfile(TestEnv.makeCsv(home, "a,a,a"), "<p>Hi</p>", pa);
            et.rowsToEmailsMethod = "each_row_appends_attachment";
            Program.saveEmailTemplate(et);

            Assert.Equal("stateComplete", TestEnv.runMerge(new WebApp(), et.id).state);

            string pdf = attachedPdfs(home).Single();
            Assert.Null(pageText(pdf, 1));
            // The combined PDF opens only with pw3, the last row's password, while each page keeps
            // the text merged for its own row.
            Assert.Contains("Copy for Name0", pageText(pdf, 1, "pw3"));
            Assert.Contains("Copy for Name2", pageText(pdf, 3, "pw3"));
            using (PdfDocument doc = PdfReader.Open(pdf, "pw3", PdfDocumentOpenMode.Import)) Assert.Equal(3, doc.PageCount);
            Assert.Equal(new[] { "doc.pdf" }, Directory.GetFiles(saveDir).Select(Path.GetFileName));
            // The copy saved to the folder is expected to be byte-for-byte identical to the
            // emailed attachment.
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(Path.Combine(saveDir, "doc.pdf")));

            // The folder is removed so that file mode's output can be checked on its own.
            // saveToFolder stays set, because setConfig only changes the send mode.
            Directory.Delete(saveDir, true);
            TestEnv.setConfig(c => c.sendModeSetting = Config.sendMode_fileMode);
            Assert.Equal("stateComplete", TestEnv.runMerge(new WebApp(), et.id).state);

            // In file mode each row gets its own PDF, locked with that row's password. The second
            // row's file is doc1.pdf and opens only with pw2.
            string second = Path.Combine(saveDir, "doc1.pdf");
            Assert.Null(pageText(second, 1));
            Assert.Null(pageText(second, 1, "pw3"));
            Assert.Contains("Copy for Name1", pageText(second, 1, "pw2"));
        }
    }
}
