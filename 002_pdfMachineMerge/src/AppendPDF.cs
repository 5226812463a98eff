using System;
using System.Collections.Generic;
namespace pdfMachineMerge
{
    public class AppendPDF
    {
        public static void appendPdfs(string destFile, List<string> files) { throw new NotImplementedException(); }
    }
}
