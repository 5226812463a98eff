/*
 * Concatenates PDF files into one new file: each source is opened for import, its pages are added
 * to a new document in list order, and that document is saved to destFile once every source has
 * been read.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
namespace pdfMachineMerge
{
    public class AppendPDF
    {
        /// <summary>
        /// Writes the pages of files, in order, into one new PDF destFile.
        /// </summary>
        public static void appendPdfs(string destFile, List<string> files)
        {
            using (PdfDocument dest = new PdfDocument())
            {
                foreach (string file in files)
                {
                    // PdfSharp only lets pages be added to another document from a document opened
                    // in Import mode; each source is disposed as soon as its pages are copied.
                    using (PdfDocument src = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                    {
                        foreach (PdfPage page in src.Pages)
                        {
                            dest.AddPage(page);
                        }
                    }
                }
                dest.Save(destFile);
            }
        }
    }
}
