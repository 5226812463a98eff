using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using DotLiquid;
using log4net;
using pdfMachineMerge;
namespace TelvotroLiquidFilters
{
    /// <summary>
    /// Renders a merged field with DotLiquid, the project's filters and the sign_here_list tag.
    /// </summary>
    public class TelvotroLiquid
    {
        static ILog log = LogManager.GetLogger("liquid");

        static TelvotroLiquid()
        {
            Template.RegisterFilter(typeof(TelvotroFilters));
            Template.RegisterTag<SignHereListTag>("sign_here_list");
        }

        /// <summary>
        /// Renders template with vars (plus datetimenow). Line breaks inside string values become
        /// lineFeed (an empty lineFeed leaves them as they are, so a cell can still list several
        /// files); with encode the values are HTML-encoded first. A syntax or render error throws
        /// a DotLiquidException whose message names where.
        /// </summary>
        public static string run(Hash vars, string template, string lineFeed, bool encode, string where)
        {
            if (String.IsNullOrEmpty(template)) return "";

            Hash localVars = new Hash();
            foreach (KeyValuePair<string, object> kv in vars)
            {
                localVars[kv.Key] = prepareValue(kv.Value, lineFeed, encode);
            }
            localVars["datetimenow"] = DateTime.Now;

            try
            {
                Template t = Template.Parse(template);
                return t.Render(new RenderParameters(CultureInfo.CurrentCulture) { LocalVariables = localVars, RethrowErrors = true });
            }
            catch (Exception e)
            {
                string msg = e.Message + (String.IsNullOrEmpty(where) ? "" : " - " + where);
                log.Error(msg);
                throw new DotLiquidException(msg);
            }
        }

        static object prepareValue(object value, string lineFeed, bool encode)
        {
            if (value is string)
            {
                string s = (string)value;
                if (encode) s = HttpUtility.HtmlEncode(s);
                if (!String.IsNullOrEmpty(lineFeed)) s = s.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", lineFeed);
                return s;
            }
            if (value is IDictionary<string, object>)
            {
                Dictionary<string, object> d = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> kv in (IDictionary<string, object>)value)
                {
                    d[kv.Key] = prepareValue(kv.Value, lineFeed, encode);
                }
                return d;
            }
            if (value is IList)
            {
                List<object> l = new List<object>();
                foreach (object o in (IList)value)
                {
                    l.Add(prepareValue(o, lineFeed, encode));
                }
                return l;
            }
            return value;
        }
    }

    /// <summary>
    /// The project's filters beside DotLiquid's own (names follow DotLiquid's Ruby naming:
    /// RepeatRow is repeat_row).
    /// </summary>
    public static class TelvotroFilters
    {
        /// <summary>
        /// A number as currency in the current culture ("$" when the culture has no symbol);
        /// anything that is not a number is left as it is.
        /// </summary>
        public static object Money(object input)
        {
            decimal d;
            if (input == null || !Decimal.TryParse(Convert.ToString(input, CultureInfo.CurrentCulture), NumberStyles.Any, CultureInfo.CurrentCulture, out d)) return input;
            NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            if (nfi.CurrencySymbol == "¤") nfi.CurrencySymbol = "$";
            return d.ToString("C", nfi);
        }

        /// <summary>
        /// A date (or text holding one) moved on by days; anything else is left as it is.
        /// </summary>
        public static object Dateplusdays(object input, object days)
        {
            DateTime dt;
            if (input is DateTime) dt = (DateTime)input;
            else if (input == null || !DateTime.TryParse(input.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)) return input;
            return dt.AddDays(Convert.ToDouble(days, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Marks a table row for repeating, which Zipper.parseForRepeat does before rendering; the
        /// value itself passes through.
        /// </summary>
        public static object RepeatRow(object input)
        {
            return input;
        }

        /// <summary>
        /// Records that input (the signer's email address) signs the document being rendered, at
        /// the place of the text this returns.
        /// </summary>
        public static string SignHere(object input, string name = null)
        {
            List<SignHereParms> recorded = SignHereParms.recorded;
            string anchor = "[sign here " + ((recorded == null ? 0 : recorded.Count) + 1) + "]";
            if (recorded != null)
            {
                recorded.Add(new SignHereParms() { signerEmail = Convert.ToString(input), signerName = name ?? "", anchor = anchor });
            }
            return anchor;
        }
    }

    /// <summary>
    /// {% sign_here_list %}: the links to the email's uploaded sign-here documents.
    /// </summary>
    public class SignHereListTag : Tag
    {
        public override void Render(Context context, TextWriter result)
        {
            result.Write(SignHereDocList.docList);
        }
    }

    public class SignHereDocList
    {
        public static string docList = "";
    }
}
