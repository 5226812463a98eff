using System;
using System.Collections.Generic;
namespace pdfMachineMerge
{
    public class SignHereParms
    {
        [ThreadStatic] public static List<SignHereParms> recorded;
    }
    public class UploadToSignHere
    {
        public static List<string> upload(List<GeneratedDoc> docs, string s) { throw new NotImplementedException(); }
    }
}
