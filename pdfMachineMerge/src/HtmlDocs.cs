using log4net;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace pdfMachineMerge
{
	// generates the html for the files to be merged and printed/emailed	
	public class HtmlDocs
	{
		private string html;			// contents of the file being merged
		private string ext;				// extension of the template file
		private Merge merge;			// the raw merged data

		public HtmlDocs(Merge merge, PdfAttach attach, string destDir)
		{
			this.merge = merge;
			ext = Path.GetExtension(attach.templateFile).ToLower();

			if (!File.Exists(attach.templateFile))
				throw new Exception("The file could not be found: " + attach.templateFile);

			html = File.ReadAllText(attach.templateFile);

			// The repeat markup is expanded once, in the constructor, so every generated document
			// starts from the same preprocessed template.
			html = Zipper.parseForRepeat(html);
		}

		// produce the new docs
		public void generate(GeneratedDoc gd)
		{
			GeneratedEmail ge = gd.ge;

			// make a copy of the original template to work on it
			string newHtml = html;
			
			// if this is an html doc then replace the json_here marker with a json representation of the 
			// data rows of this email.
			if (Extension.isHtmlDoc(ext))
			{
				string json_here = "{{json_here}}";
				if (newHtml.IndexOf(json_here) >= 0)
				{
					string strjson = "[\n";
					// One JSON object per data row from rowStart to rowEnd inclusive, with keys in
					// column order.
					for (int i = ge.rowStart; i <= ge.rowEnd; i++)
					{
						if (i > ge.rowStart) strjson += ",\n";
						strjson += "{";
						int j = 0;
						foreach (Col col in merge.grid.cols)
						{
							if (j++ > 0) strjson += ",";

							object val = col.rows[i];
							// Doubles use invariant culture so the decimal point is always ".";
							// all other values are written as JSON strings.
							if (val is double)
								strjson += "\"" + col.name + "\":" + ((double)val).ToString(CultureInfo.InvariantCulture);
							else
								strjson += "\"" + col.name + "\": " + JsonConvert.ToString(Convert.ToString(val));
						}
						strjson += "}";
					}
					// The trailing ";" means the marker is expected to sit in a script assignment
					// such as "var rows = {{json_here}}".
					strjson += "\n];";
					// A lambda is used so that "$" in the data is not read as a substitution
					// pattern. The IgnoreCase matching differs from the case-sensitive IndexOf
					// test above.
					newHtml = Regex.Replace(newHtml, json_here, match => "{% raw %}" + strjson + "{% endraw %}", RegexOptions.IgnoreCase);
				}
			}
			
			// Render it
			newHtml = TelvotroLiquid.run(ge.getLiquidVars(gd.rowStart, gd.rowEnd), newHtml, "\n", true, "");

			// Liquid runs after the JSON insert; the inserted JSON is raw, so Liquid tags inside the
			// data values are not rendered.
			File.WriteAllText(gd.docPath, newHtml, Encoding.UTF8);
			
		}

	}
}
