using TelvotroLiquidFilters;
using DotLiquid;
using log4net;
using pdfMachineMerge;
using System;
using System.Collections.Generic;
using System.IO;

namespace pdfMachineMerge
{

    public class GeneratedDoc
    {
        public GeneratedEmail ge;
        public string docPath; // destDir + baseName + extension of the template file - varieties of .doc .txt etc
        public string pdfFilePath; // same as docPath but .pdf
        public string pdfAttachName; // the attachment name without the path part
        public string baseName;
        public PdfAttach attach;
        public string setSecurityStampArgs;
        public string wm; // watermark
        public int rowStart;
        public int rowEnd;
        public int rowNum;
        public bool isLast;
        public List<SignHereParms> signHereParms;

        public GeneratedDoc(GeneratedEmail ge, PdfAttach _attach, string destDir, String ext, List<String> baseNames, String inputName, int attachNum, int _rowNum)
        {
            this.ge = ge;
            rowStart = ge.rowStart;
            rowEnd = ge.rowEnd;
            rowNum = _rowNum;
            if ((ge.rowsToEmailsMethod == "each_row_generates_attachment" || ge.rowsToEmailsMethod == "each_row_appends_attachment"))
            {
                rowStart = rowEnd = rowNum; // make a separate PDF for each email - otherwise a whole lot of rows will have to go into 1 PDF
            }

            string uniqueID = rowNum.ToString();
            if (attachNum > 0)
            {
                uniqueID += "-" + attachNum.ToString();
            }

            wm = "";

            this.attach = _attach;
            if (!String.IsNullOrWhiteSpace(attach.pdfAttachmentName))
            {
                baseName = TelvotroLiquid.run(ge.getLiquidVars(rowStart, rowEnd), attach.pdfAttachmentName, "", false, ""); // '' - don't encode the attachment name
            }
            else
            {
                baseName = System.IO.Path.GetFileName(inputName);
            }
            baseName = Merge.sanitizeFileName(baseName);
            if (Extension.isPDFDoc(baseName)) // strip off the old extension before adding the new one (below)
            {
                baseName = baseName.Substring(0, baseName.Length - ".pdf".Length);
            }

            if (baseName.Length == 0)
            {
                baseName += uniqueID;
                LogManager.GetLogger("merge").Info(STRINGS.get("Attachment name blank : naming it as " + baseName + ".pdf for row " + rowNum) + " attachment " + attachNum);
            }

            pdfAttachName = baseName + ".pdf";
            if (baseNames.Find(x => string.Equals(x, baseName, StringComparison.OrdinalIgnoreCase)) != null) // if file name is a duplicate of another one already in the baseNames array
            {
                baseName += uniqueID; // make it unique
            }
            baseNames.Add(baseName);
            string file_no_ext = destDir + Path.DirectorySeparatorChar + baseName;
            docPath = file_no_ext + ext;
            pdfFilePath = file_no_ext + ".pdf";

            try
            {
                if (ext.ToLower() != ".pdf")
                {
                    File.Delete(docPath);
                }
                File.Delete(pdfFilePath);
            }
            catch (Exception)
            {
                throw new Exception("Problem with Delete " + pdfFilePath);
            }

        }


    }

}
