/*
 * Copies a PDF named by an attachment's template path into the generated document's PDF path,
 * after merging row values into that path.
 */
using System;
using TelvotroLiquid = TelvotroLiquidFilters.TelvotroLiquid;

namespace pdfMachineMerge
{
    public class GeneratePDFdocs
    {
        public static void generate(Merge merge, GeneratedDoc gd, string destDir) {
            var attach = gd.attach;

            // ok now load in this file and send it back as a doc...
            string rawPDFtemplate = attach.templateFile;
            if (!string.IsNullOrWhiteSpace(rawPDFtemplate))
            {
                // The template path is itself a Liquid template, so merge fields in it resolve to
                // a per-row file name.
                rawPDFtemplate = TelvotroLiquid.run(gd.ge.getLiquidVars(gd.rowStart, gd.rowEnd), attach.templateFile, "\n", false, "");
            }
            rawPDFtemplate = Merge.sanitizeFileName(rawPDFtemplate);
            if (!Extension.isPDFDoc(rawPDFtemplate))
            {
                // A missing .pdf extension is added, so "invoice-42" looks for "invoice-42.pdf".
                rawPDFtemplate += ".pdf";
            }

            if (!System.IO.File.Exists(rawPDFtemplate))
            {
                throw new Exception(LANG.t("The PDF file could not be found") + rawPDFtemplate);
            }
            var docPath = gd.pdfFilePath;
            // Any previous output is removed first, because File.Copy without overwrite throws if
            // the destination exists.
            System.IO.File.Delete(docPath);
            try
            {
                System.IO.File.Copy(rawPDFtemplate, docPath);
                // docPath is set only after the copy succeeds.
                gd.docPath = docPath;
            }
            catch (Exception ie) {
                throw new Exception(LANG.t("Error copying PDF file to temporary directory") + rawPDFtemplate + " " + docPath, ie);
            }
        }
    }
}
