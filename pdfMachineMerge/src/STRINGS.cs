/*
 * Looks up display strings: under "en" it returns the id itself, and under any other lang it
 * throws.
 */
using System;

namespace pdfMachineMerge
{
    public class STRINGS
    {
        public static string lang = "en";

        public static string get(string id)
        {
            // The default lang "en" makes the id act as its own English text.
            if (lang == "en") return id;

            throw new Exception("no string resource for: " + id);
        }
    }
}
