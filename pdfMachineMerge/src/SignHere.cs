using System;
using System.Collections.Generic;
using SignHereStandIn;
namespace pdfMachineMerge
{
    /// <summary>
    /// What the sign_here filter records for a document: who signs, and where (the anchor text
    /// the filter put into the document at the signing place).
    /// </summary>
    public class SignHereParms
    {
        [ThreadStatic] public static List<SignHereParms> recorded;
        public string signerEmail;
        public string signerName;
        public string anchor;
    }
    public class UploadToSignHere
    {
        static log4net.ILog log = log4net.LogManager.GetLogger("signhere");

        /// <summary>
        /// Uploads each document's PDF with its signers to the signing service and returns one
        /// link per document, in the order of docs. folder: where the service keeps them, empty
        /// for its setting (by default "signhere" in the data folder).
        /// </summary>
        public static List<string> upload(List<GeneratedDoc> docs, string folder)
        {
            if (String.IsNullOrEmpty(folder)) folder = Program.getDataDir() + "signhere";
            List<string> links = new List<string>();
            foreach (GeneratedDoc gd in docs)
            {
                List<string[]> signers = new List<string[]>();
                foreach (SignHereParms shp in gd.signHereParms)
                {
                    signers.Add(new string[] { shp.signerEmail, shp.signerName, shp.anchor });
                }
                string link = SignHereService.upload(gd.pdfFilePath, gd.pdfAttachName, signers, folder);
                log.Info("Uploaded " + gd.pdfAttachName + " for signing: " + link);
                links.Add(link);
            }
            return links;
        }
    }
}
