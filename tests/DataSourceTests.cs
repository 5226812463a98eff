/*
 * Each test writes a data source to a temporary file or to the data folder and loads it into a new
 * Grid. It then compares the headers from makeHeaders and the cell values in cols[i].rows. Bad
 * sources are checked only by a substring of the exception's message.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
namespace pdfMachineMerge.Tests
{
    // Grid.load and Grid.loadColumnNames over CSV, Excel workbooks and online sheets.
    public class DataSourceTests
    {
        /// <summary>
        /// Runs once, before the first test of the class, so relative paths resolve against
        /// TestEnv.programDir and LANG is set up before any Grid is made.
        /// </summary>
        static DataSourceTests()
        {
            Directory.SetCurrentDirectory(TestEnv.programDir);
            LANG.init();
        }

        static Grid loadCsv(string text)
        {
            // The .csv suffix matters because load chooses its reader by extension; the .txt case
            // below is refused for that reason. The file is deleted even when load throws.
            string file = Path.GetTempFileName() + ".csv";
            File.WriteAllText(file, text);
            try { Grid g = new Grid(); g.load(file, ""); return g; }
            finally { File.Delete(file); }
        }

        [Fact]
        public void CsvQuotedFieldsAndBlankRows()
        {
            // The all-empty row ",," and the blank line both drop out, so column 0 holds two
            // values. A quoted comma, a quoted line break and a doubled quote stay in the field,
            // and numbers load as doubles (12.5, 3.0).
            Grid g = loadCsv("name,note,amount\n\"Smith, Jo\",\"line1\nline2\",12.5\n,,\n\n\"say \"\"hi\"\"\",x,3\n");
            Assert.Equal(new[] { "name", "note", "amount" }, g.makeHeaders());
            Assert.Equal(new object[] { "Smith, Jo", "say \"hi\"" }, g.cols[0].rows);
            Assert.Equal("line1\nline2", g.cols[1].rows[0]);
            Assert.Equal(new object[] { 12.5, 3.0 }, g.cols[2].rows);
        }

        /// <summary>
        /// Names differing only in case count as duplicates. In 1,"x"y the stray y is at 1-based
        /// position 6 of record 1, the first row under the header. The extra-field row, the
        /// unclosed header quote and the unknown extension each have their own message.
        /// </summary>
        [Theory]
        [InlineData("a,b,A\n1,2,3\n", ".csv", "have duplicates. They must be unique. Columns:'A'")]
        [InlineData("a,b\n1,\"x\"y\n", ".csv", "corrupt at record 1, field 2, position 6: 1,\"x\"y")]
        [InlineData("a,b\n1,2,3\n", ".csv", "corrupt at record 1, field 3")]
        [InlineData("a,\"b\n1,2\n", ".csv", "The CSV header appears to be corrupt")]
        [InlineData("a,b\n", ".txt", "Unsupported file type [.txt]")]
        public void SourceErrors(string text, string ext, string error)
        {
            string file = Path.GetTempFileName() + ext;
            File.WriteAllText(file, text);
            try { Assert.Contains(error, Assert.ThrowsAny<Exception>(() => new Grid().load(file, "")).Message); }
            finally { File.Delete(file); }
        }

        [Fact]
        public void XlsxLoadsAsTheSameDataInCsv()
        {
            string xlsx = Path.Combine(TestEnv.programDir, "examples", "liquid_demo_invoice_data_source.xlsx");
            Grid x = new Grid();
            x.load(xlsx, "");
            // Dates are formatted with "G" in the current culture and quoted, so the CSV's date
            // text equals what the workbook's date cells load as on this machine.
            string[] d = { "", new DateTime(2024, 3, 1).ToString("G"), new DateTime(2024, 3, 4).ToString("G"), new DateTime(2024, 3, 7).ToString("G") };
            Grid c = loadCsv("invoice_id,reference,invoice_date,Salutation,Name,email,desc,price,qty,total,total_total\n" +
                "1001,INV-1001,\"" + d[1] + "\",Dear,Alice Smith,alice@example.com,Widget,12.5,4,50,95\n" +
                "1001,INV-1001,\"" + d[1] + "\",Dear,Alice Smith,alice@example.com,Gadget,15,3,45,95\n" +
                "1002,INV-1002,\"" + d[2] + "\",Hello,Bob Jones,bob@example.com,Consulting hour,80,2,160,185\n" +
                "1002,INV-1002,\"" + d[2] + "\",Hello,Bob Jones,bob@example.com,Travel,25,1,25,185\n" +
                "1003,INV-1003,\"" + d[3] + "\",Dear,Carol White,carol@example.com,Support plan,120,1,120,198\n" +
                "1003,INV-1003,\"" + d[3] + "\",Dear,Carol White,carol@example.com,Setup,30,2,60,198\n" +
                "1003,INV-1003,\"" + d[3] + "\",Dear,Carol White,carol@example.com,Cable,4.5,4,18,198\n");
            Assert.Equal(c.makeHeaders(), x.makeHeaders());
            for (int i = 0; i < c.cols.Count; i++)
                Assert.Equal(c.cols[i].rows, x.cols[i].rows);
            // The workbook has the one sheet "invoices", and naming a sheet it lacks makes load
            // throw.
            Assert.Equal("invoices", new Grid().getSheets(xlsx));
            Assert.ThrowsAny<Exception>(() => new Grid().load(xlsx, "nosuch"));
        }

        [Fact]
        public void OnlineSheetLoadsThroughHelper()
        {
            string home = TestEnv.newDataDir();
            try
            {
                Directory.CreateDirectory(Program.getDataDir() + "google-account/sheets");
                // "sheet:s1,Sheet1" is read from google-account/sheets/s1.csv in the data folder;
                // the quoted line break must survive.
                File.WriteAllText(Program.getDataDir() + "google-account/sheets/s1.csv", "id,note\n1,\"a\nb\"\n2,c\n");
                Grid g = new Grid();
                g.load("sheet:s1,Sheet1", "");
                Assert.Equal(new object[] { "a\nb", "c" }, g.cols[1].rows);
                // load leaves no temporary copy of the sheet behind, and loadColumnNames fills the
                // headers only, with no rows.
                Assert.False(File.Exists(Program.getDataDir() + "_temp_sheet.csv"));
                Grid h = new Grid();
                h.loadColumnNames("sheet:s1,Sheet1", "");
                Assert.Equal(new[] { "id", "note" }, h.makeHeaders());
                Assert.Empty(h.cols[0].rows);
                Assert.StartsWith("error", Assert.ThrowsAny<Exception>(() => new Grid().load("sheet:nosuch,x", "")).Message);
            }
            finally
            {
                Directory.Delete(home, true);
            }
        }
    }
}
