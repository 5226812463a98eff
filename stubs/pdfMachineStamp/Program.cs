// Replacement for pdfMachineStamp.exe, which the program runs as pdfMachineStamp.exe "@argsfile"
// (see SecurityAndStamp). The args file holds " /name value" pairs, values with spaces in double
// quotes. The PDF named by /f is stamped with the /t watermark text (/color /font /size /opacity
// /page /rot /x /y /pos) and encrypted with /sec-openpass, /sec-permpass and the /sec-flags
// permission bits, using PDFsharp. Prints "success", or the error.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace pdfMachineStamp
{
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                if (args.Length != 1 || !args[0].StartsWith("@")) throw new Exception("usage: pdfMachineStamp \"@argsfile\"");
                Dictionary<string, string> a = parseArgs(File.ReadAllText(args[0].Substring(1)));
                if (!a.ContainsKey("f")) throw new Exception("no /f file given");
                string file = a["f"];

                PdfDocument doc = PdfReader.Open(file, PdfDocumentOpenMode.Modify);
                if (a.ContainsKey("t")) stamp(doc, a);
                if (a.ContainsKey("sec-openpass") || a.ContainsKey("sec-permpass")) secure(doc, a);
                MemoryStream ms = new MemoryStream();
                doc.Save(ms, false);
                File.WriteAllBytes(file, ms.ToArray());
                Console.WriteLine("success");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// " /name value /name "value with spaces"" into name → value; quotes are not escaped.
        /// </summary>
        static Dictionary<string, string> parseArgs(string text)
        {
            Dictionary<string, string> a = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(text, "/([\\w-]+)\\s+(?:\"([^\"]*)\"|(\\S+))"))
            {
                a[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            }
            return a;
        }

        static string get(Dictionary<string, string> a, string name, string def)
        {
            string v;
            return a.TryGetValue(name, out v) && v != "" ? v : def;
        }

        static double num(Dictionary<string, string> a, string name, double def)
        {
            return double.Parse(get(a, name, def.ToString(CultureInfo.InvariantCulture)).Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Permission bits as in a PDF /P value: 4 print, 8 modify, 16 copy, 32 annotations,
        /// 256 fill forms, 1024 assemble, 2048 full quality print.
        /// </summary>
        static void secure(PdfDocument doc, Dictionary<string, string> a)
        {
            PdfSecuritySettings s = doc.SecuritySettings;
            string open = get(a, "sec-openpass", "");
            string perm = get(a, "sec-permpass", open);
            int flags = (int)num(a, "sec-flags", -3904);
            s.UserPassword = open;
            s.OwnerPassword = perm;
            s.PermitPrint = (flags & 4) != 0;
            s.PermitModifyDocument = (flags & 8) != 0;
            s.PermitExtractContent = (flags & 16) != 0;
            s.PermitAnnotations = (flags & 32) != 0;
            s.PermitFormsFill = (flags & 256) != 0;
            s.PermitAssembleDocument = (flags & 1024) != 0;
            s.PermitFullQualityPrint = (flags & 2048) != 0;
        }

        static void stamp(PdfDocument doc, Dictionary<string, string> a)
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            string text = a["t"];
            string fontName = get(a, "font", "Arial");
            XFont font = new XFont(fontName, num(a, "size", 25), fontName.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0 ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            double opacity = num(a, "opacity", 1);
            if (opacity > 1) opacity /= 100;
            XColor c = parseColor(get(a, "color", "black"));
            XBrush brush = new XSolidBrush(XColor.FromArgb((int)Math.Round(Math.Max(0, Math.Min(1, opacity)) * 255), c.R, c.G, c.B));
            int pageNum = (int)num(a, "page", 0);
            double rot = num(a, "rot", 0), dx = num(a, "x", 0), dy = num(a, "y", 0);
            string pos = get(a, "pos", "center").ToLower();

            for (int i = 0; i < doc.PageCount; i++)
            {
                if (pageNum > 0 && i != pageNum - 1) continue;
                PdfPage page = doc.Pages[i];
                // Appending wraps the page's first and last content streams in q/Q; pdf-lib shares
                // its wrapper streams between pages, so such a page first gets one stream of its own.
                if (page.Contents.Elements.Count > 1)
                {
                    PdfContent own = page.Contents.CreateSingleContent();
                    doc.Internals.AddObject(own);
                    page.Contents.Elements.Clear();
                    page.Contents.Elements.Add(own.Reference);
                }
                using (XGraphics g = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
                {
                    XSize size = g.MeasureString(text, font);
                    // the text's centre, from /pos and moved by /x and /y (points, y downwards)
                    double x = pos.Contains("left") ? size.Width / 2 : pos.Contains("right") ? page.Width.Point - size.Width / 2 : page.Width.Point / 2;
                    double y = pos.Contains("top") ? size.Height / 2 : pos.Contains("bottom") ? page.Height.Point - size.Height / 2 : page.Height.Point / 2;
                    x += dx;
                    y += dy;
                    // /rot is counter-clockwise degrees, as seen on the page
                    g.RotateAtTransform(-rot, new XPoint(x, y));
                    g.DrawString(text, font, brush, new XPoint(x, y), XStringFormats.Center);
                }
            }
        }

        /// <summary>
        /// "#rrggbb", "rrggbb" or a colour name such as "red".
        /// </summary>
        static XColor parseColor(string color)
        {
            string hex = color.TrimStart('#');
            if (Regex.IsMatch(hex, "^[0-9a-fA-F]{6}$"))
            {
                return XColor.FromArgb(int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber), int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber), int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber));
            }
            XKnownColor known;
            if (Enum.TryParse(color.Replace(" ", ""), true, out known)) return XColor.FromKnownColor(known);
            throw new Exception("unknown colour: " + color);
        }
    }

    /// <summary>
    /// Windows font names mapped to the DejaVu fonts Debian installs (fonts-dejavu-core):
    /// serif names to DejaVu Serif, fixed-width names to DejaVu Sans Mono, all others to DejaVu
    /// Sans; "Black" and "Bold" names and bold requests to the bold face.
    /// </summary>
    class DejaVuFontResolver : IFontResolver
    {
        const string dir = "/usr/share/fonts/truetype/dejavu/";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string name = familyName.ToLower();
            string face = "DejaVuSans";
            if (name.Contains("mono") || name.Contains("courier") || name.Contains("consol")) face = "DejaVuSansMono";
            else if (name.Contains("times") || name.Contains("georgia") || name.Contains("garamond") || (name.Contains("serif") && !name.Contains("sans"))) face = "DejaVuSerif";
            if (isBold || name.Contains("black") || name.Contains("bold") || name.Contains("heavy")) face += "-Bold";
            return new FontResolverInfo(face);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(dir + faceName + ".ttf");
        }
    }
}
