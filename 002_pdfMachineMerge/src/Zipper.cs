using System;
namespace pdfMachineMerge
{
    public class Zipper
    {
        public static string parseForRepeat(string text) { throw new NotImplementedException(); }
    }
}
