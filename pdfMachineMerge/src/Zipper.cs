using System;
using System.Text.RegularExpressions;
namespace pdfMachineMerge
{
    public class Zipper
    {
        /// <summary>
        /// Each table row holding a {{ ... | repeat_row }} field is wrapped in a Liquid loop over
        /// the email's rows (_rows, each one named row inside the loop). A field outside any table
        /// row is left alone.
        /// </summary>
        public static string parseForRepeat(string text)
        {
            if (String.IsNullOrEmpty(text)) return text;
            Regex field = new Regex(@"\{\{[^}]*\|\s*repeat_row\b[^}]*\}\}");
            Regex rowStart = new Regex(@"<tr[\s>]", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            string loopStart = "{% for row in _rows %}";
            string loopEnd = "{% endfor %}";
            int searcher = 0;
            Match m;
            while ((m = field.Match(text, searcher)).Success)
            {
                searcher = m.Index + m.Length;
                Match tr = rowStart.Match(text, 0, m.Index);
                if (!tr.Success) continue;
                // The field must be inside that row, not after its end.
                if (text.IndexOf("</tr", tr.Index, m.Index - tr.Index, StringComparison.OrdinalIgnoreCase) >= 0) continue;
                int end = text.IndexOf("</tr>", searcher, StringComparison.OrdinalIgnoreCase);
                if (end < 0) continue;
                end += "</tr>".Length;
                text = text.Insert(end, loopEnd);
                text = text.Insert(tr.Index, loopStart);
                searcher = end + loopStart.Length + loopEnd.Length;
            }
            return text;
        }
    }
}
