// Stand-in for the online signing service (a service that can't be had here): each uploaded PDF
// is kept in a local folder with a list of its signers, and its link is the file's URL. The
// folder is the appSetting "signHereFolder", or when that is empty the folder the caller gives.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace SignHereStandIn
{
    public class SignHereService
    {
        /// <summary>
        /// Keeps a copy of pdfFile (named docName, signed by signers: email, name, anchor) and
        /// returns the link to it.
        /// </summary>
        public static string upload(string pdfFile, string docName, List<string[]> signers, string defaultFolder)
        {
            string folder = ConfigurationManager.AppSettings["signHereFolder"];
            if (String.IsNullOrEmpty(folder)) folder = defaultFolder;
            folder = Path.GetFullPath(folder.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(folder);
            string id = Guid.NewGuid().ToString("N");
            string target = Path.Combine(folder, id + ".pdf");
            File.Copy(pdfFile, target);
            List<string> lines = new List<string> { docName };
            foreach (string[] signer in signers)
            {
                lines.Add(String.Join("\t", signer));
            }
            File.WriteAllLines(Path.Combine(folder, id + ".signers.txt"), lines);
            return new Uri(target).AbsoluteUri;
        }
    }
}
