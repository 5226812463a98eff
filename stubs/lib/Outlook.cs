// Stand-in for Outlook and Extended MAPI (a host program that can't be had here): each message
// handed over is kept as a .eml file in a folder standing for the mailbox's Outbox, or its Drafts
// when it is saved as a draft. The folder is the appSetting "outlookFolder"; when that is empty,
// the default folder the caller gives (inside the program's data folder).
using System;
using System.Configuration;
using System.IO;

namespace OutlookStandIn
{
    public class Outlook
    {
        /// <summary>
        /// Keeps the MIME message in the Outbox (or Drafts) folder and returns its file name.
        /// </summary>
        public static string putMessage(Stream mimeMessage, bool draft, string defaultFolder)
        {
            string root = ConfigurationManager.AppSettings["outlookFolder"];
            if (String.IsNullOrEmpty(root)) {
                root = defaultFolder;
            }
            string folder = Path.Combine(root, draft ? "Drafts" : "Outbox");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".eml");
            using (FileStream fs = File.Create(file)) {
                mimeMessage.CopyTo(fs);
            }
            return file;
        }
    }
}
