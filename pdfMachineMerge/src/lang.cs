/*
 * Holds UI text translations loaded from JSON files and returns them by tag. init loads English as
 * the fallback, and if the per-user registry entry names another language it loads that one
 * through setLang; t looks a tag up in the active table, then in English, then falls back to the
 * tag itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Windows.Forms;

namespace pdfMachineMerge
{
    public class LANG
    {
        public static string lang;
        static Dictionary<string, string> en = new Dictionary<string, string>();
        static Dictionary<string, string> dict = new Dictionary<string, string>();

        public static void init()
        {
            try
            {
                en = load("en");
                dict = en;

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\pdfMachineMerge"))
                {
                    if (key != null)
                    {
                        // If the key exists but has no lang value, lang becomes "en"; if the key
                        // itself is absent, lang stays unset while English is still active.
                        lang = (string)key.GetValue("lang");
                        if (lang != null && lang != "en")
                        {
                            setLang(lang);
                        }
                        if (lang == null) lang = "en";
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("init - error: " + ex.Message);
                throw ex;
            }
        }
        public static string t(string tag, object p1=null, object p2=null, object p3=null, object p4=null, object p5=null, object p6 = null)
        {
            string t = "";
            dict.TryGetValue(tag, out t);
            // A missing tag also lands here, because TryGetValue sets the out value to null on a
            // miss.
            if (string.IsNullOrEmpty(t))
            {
                en.TryGetValue(tag, out t);
            }
            if (string.IsNullOrEmpty(t))
            {
                t = tag;
            }
            // Formatting happens only when p1 is non-null, so a text containing {0} comes back
            // unformatted when no arguments are given; e.g. "Saved {0} files" with p1 = 3 gives
            // "Saved 3 files".
            if (p1!=null)
            {
                return String.Format(t, p1, p2, p3, p4, p5, p6);
            }
            return t;
        }

        public static void setLang(string lang)
        {
            LANG.lang = lang;

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\pdfMachineMerge", true))
            {
                if (key != null)
                {
                    key.SetValue("lang", lang);
                }
            }

            if (lang == "en")
            {
                dict = en;
                return;
            }
            dict = load(lang);
        }

        static Dictionary<string, string> load(string lang)
        {
            // The path is relative to the current directory, so "de" reads .\langs\de.json; a
            // missing file throws.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(@".\langs\" + lang + ".json"));
        }
    }
}
