/*
 * Classifies files by their final extension, which a regex anchored to the end of the name finds
 * case-insensitively; each is* check compares that lower-cased extension with a fixed set.
 */
using System;
using System.Data.SQLite;
using DotLiquid;
using DotLiquid.FileSystems;
using System.Text.RegularExpressions;

namespace pdfMachineMerge
{
    class Extension
    {
        /// <summary>
        /// RightToLeft starts the search at the end of the string, which suits the $-anchored
        /// pattern.
        /// </summary>
        private const RegexOptions extensionRegexOptions = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.RightToLeft | RegexOptions.CultureInvariant;

        private static bool isExtension(String file, String ext)
        {
            Regex rgx = new Regex(@"\.[0-9a-z]+$", extensionRegexOptions);
            return rgx.IsMatch(file.ToLower());
        }

        public static String getExtension(String file)
        {
            Regex rgx = new Regex(@"\.[0-9a-z]+$", extensionRegexOptions);
            // Match yields an empty string when nothing matches, so "README" gives "" and every
            // is* check returns false; "report.final.PDF" gives ".pdf".
            return rgx.Match(file).ToString().ToLower();
        }

        public static bool isWordDoc(String file)
        {
            var ext = getExtension(file);
            return ext == ".docm" || ext == ".docx";
        }

        public static bool isHtmlDoc(String file)
        {
            var ext = getExtension(file);
            return ext == ".html" || ext == ".htm";
        }

        public static bool isTextDoc(String file)
        {
            var ext = getExtension(file);
            return ext == ".txt" || ext == ".text";
        }

        public static bool isPPDoc(String file)
        {
            return getExtension(file) == ".pptx";
        }

        public static bool isExcelDoc(String file)
        {
            var ext = getExtension(file);
            return ext == ".xlsx" || ext == ".xlsm";
        }

        public static bool isPDFDoc(String file)
        {
            return getExtension(file) == ".pdf";
        }

    }
}
