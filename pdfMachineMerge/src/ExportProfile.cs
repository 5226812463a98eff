/*
 * Packs a merge profile and the files it refers to into one zip, and unpacks such a zip back into
 * a saved profile. Every entry name starts with a tag (--template--, --emailbody--, --data--,
 * --dynamic--, --static--), and import uses that tag to decide where each file goes. Dynamic and
 * static entries may also carry an iN-- index that ties them to a position in the profile's lists.
 * Export rewrites PDF attachment template paths to their entry names before serializing the
 * profile, so import can match files back by name or index. Both directions hold a Zipper handle
 * that their finally blocks release.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using System.Data.SQLite;
using DotLiquid;
using DotLiquid.FileSystems;
using System.IO;
using log4net;

namespace pdfMachineMerge
{
    /// <summary>
    /// Export a profile, as a zip file
    /// </summary>

    class ExportProfile
    {
        // returns a filename of a zip file with the merge profile contents
        public static string exportToFile(string id)
        {
            // z stays 0 until a zip is created, and the finally block closes only a positive
            // handle, so a throw before creation closes nothing.
            int z = 0;
            try
            {
                // template (EmailTemplate) file first
                string templateFile = Program.getEmailTemplateFilename(id);
                // A missing template or body filename stops the export before any folder or zip is
                // made.
                if (string.IsNullOrEmpty(templateFile))
                {
                    throw new Exception("could not get template for id: "+id);
                }

                // email body next
                string emailBodyFile = Program.getEmailBodyFileName(id);
                if (string.IsNullOrEmpty(emailBodyFile))
                {
                    throw new Exception("could not get email body for id: " + id);
                }

                EmailTemplate profile = Program.getEmailTemplate(id); // to get all the filenames easily
                // All exported zips share one folder under the data directory, so exporting the
                // same profile again targets the same zip path.
                string exportFolder = Program.getDataDir() + @"exported-merge-profiles\"; // make sure this folder exists
                if (!System.IO.File.Exists(exportFolder))
                {
                    System.IO.Directory.CreateDirectory(exportFolder);
                }

                string tf = profile.getEmailTemplateFilename(); // not the same as that letTemplate which is temporary used
                // The zip name is the template file's name with its last five characters removed,
                // plus .zip; FileInfo.Name drops the folder part.
                string exportZip = exportFolder+new System.IO.FileInfo(tf.Substring(0, tf.Length - 5)).Name + ".zip"; 

                z = Zipper.zipcreate_create(exportZip);
                // Zipper reports a failed create as handle 0.
                if (z == 0)
                {
                    throw new Exception("Could not create zipfile: " + exportZip);
                }

                var ev = new System.IO.FileInfo(emailBodyFile);
                // A body file missing from disk is skipped, and import treats the --emailbody--
                // entry as optional too.
                if (ev.Exists)
                {
                    Zipper.zipcreate_add(z, "--emailbody--" + ev.Name, emailBodyFile);
                }
                // data file - not necessarily present - a webpage generation email may not need it
                if (!String.IsNullOrEmpty(profile.dataSourceFile))
                {
                    var v = new System.IO.FileInfo(profile.dataSourceFile);
                    if (v.Exists)
                    {
                        Zipper.zipcreate_add(z, "--data--" + v.Name, profile.dataSourceFile);
                    }
                }

                // pdf attachment next - the list is PdfAttachment [] which lists all the templateFiles
                for (int i = 0; i < profile.pdfAttachments.Count; i++)
                {
                    var pdfa = profile.pdfAttachments[i];
                    // The prefix carries the attachment's list position, so the template
                    // letter.docx of the third attachment becomes --dynamic--i2--letter.docx;
                    // import parses the 2 back out to find the attachment.
                    string tfPath = "--dynamic--i" + i.ToString()+"--";
                    if (!String.IsNullOrEmpty(pdfa.templateFile))
                    {
                        tfPath += new FileInfo(pdfa.templateFile).Name;
                        Zipper.zipcreate_add(z, tfPath, pdfa.templateFile);
                        // The serialized profile then holds the entry name instead of the disk
                        // path, which import's EndsWith match depends on; this changes the profile
                        // object fetched above.
                        pdfa.templateFile = tfPath; // redirect it to the export!
                    }
                    if (pdfa.htmlParms != null)
                    {
                        if (!string.IsNullOrEmpty(pdfa.htmlParms.stationeryAll.filename))
                        {
                            // Stationery entries extend the attachment's prefix with their role,
                            // e.g. --dynamic--i2--letter.docx--stationeryAll--back.pdf, so import
                            // can tell both the owning attachment and the slot; with no template
                            // file the prefix stops at --dynamic--i2--.
                            Zipper.zipcreate_add(z, tfPath + "--stationeryAll--" + new FileInfo(pdfa.htmlParms.stationeryAll.filename).Name, pdfa.htmlParms.stationeryAll.filename);
                        }
                        if (!string.IsNullOrEmpty(pdfa.htmlParms.stationeryEven.filename))
                        {
                            Zipper.zipcreate_add(
                                z, 
                                tfPath + "--stationeryEven--" + new FileInfo(pdfa.htmlParms.stationeryEven.filename).Name,
                                pdfa.htmlParms.stationeryEven.filename
                            );
                        }
                        if (!string.IsNullOrEmpty(pdfa.htmlParms.stationeryFirst.filename))
                        {
                            Zipper.zipcreate_add(z, tfPath + "--stationeryFirst--" + new FileInfo(pdfa.htmlParms.stationeryFirst.filename).Name, pdfa.htmlParms.stationeryFirst.filename);
                        }
                        if (!string.IsNullOrEmpty(pdfa.htmlParms.stationeryLast.filename))
                        {
                            Zipper.zipcreate_add(z, tfPath + "--stationeryLast--" + new FileInfo(pdfa.htmlParms.stationeryLast.filename).Name, pdfa.htmlParms.stationeryLast.filename);
                        }
                        if (!string.IsNullOrEmpty(pdfa.htmlParms.stationeryOdd.filename))
                        {
                            Zipper.zipcreate_add(z, tfPath + "--stationeryOdd--" + new FileInfo(pdfa.htmlParms.stationeryOdd.filename).Name, pdfa.htmlParms.stationeryOdd.filename);
                        }
                    }
                }

                // the attachments - static
                if (!String.IsNullOrEmpty(profile.emailParms.attachedFiles))
                {
                    var av = MergeFieldUtils.getAttachedFilesList(profile.emailParms.attachedFiles);
                    for (int i = 0; i < av.Count; i++)
                    {
                        string p = "--static--";
                        // The iN-- index is added only when there is more than one static
                        // attachment, so a single one is stored as just --static--name.
                        if (av.Count > 1)
                        {
                            p += "i" + i.ToString() + "--";
                        }
                        if(!String.IsNullOrEmpty(av[i])) {
                            try
                            {
                                // A {{ followed later by }} marks a merge field in the path, which
                                // can resolve to a different file per row, so it is thrown into
                                // the catch below instead of being added.
                                int j = av[i].IndexOf("{{");
                                if (j != -1 && av[i].IndexOf("}}", j) != -1)
                                {
                                    throw new Exception("Static attachments that use merge fields in their path or file name cannot be exported with the profile.");
                                }

                                p += new FileInfo(av[i]).Name;
                                Zipper.zipcreate_add(z, p, av[i]);
                            }
                            catch (Exception e)
                            {
                                ExportProfile.log.Info("Attached file " + av[i] + " cannot be exported with profile\n" + e.Message);
                                // After any failure in the try, the name becomes the prefix plus
                                // the full original path and nothing is added to the zip, so
                                // import finds no entry for it.
                                p += av[i]; // file won't be present on import but we'll keep as much of the profile as possible
                            }
                            av[i] = p;
                        }
                    }
                }

                // email_template (EmailTemplate) next - append this too
                var t = "--template--" + new System.IO.FileInfo(templateFile).Name;
                var fn = exportFolder + t;
                // The profile is serialized last, after the attachment paths above were
                // redirected, so it carries the entry names rather than local paths.
                System.IO.File.WriteAllText(fn, Serializer.serialize(profile));
                Zipper.zipcreate_add(z, t, fn);
                System.IO.File.Delete(fn); // as soon that's been copied to a zip, we dont need it anymore
                
                return exportZip;
            }
            finally
            {
                if (z > 0)
                {
                    Zipper.zipcreate_close(z);
                }
            }
        }

        /// <summary>
        /// Rebuilds and saves a profile from a zip made by exportToFile, extracting files under
        /// imported-files\&lt;profile name&gt;\ (the email body goes to merge-profiles) and
        /// pointing the profile's paths at them.
        /// </summary>
        public static EmailTemplate importFromFile(string fn)
        {
            // -1 means no handle yet; the finally releases any handle of 0 or more.
            int z = -1;
            try
            {
                z = Zipper.zipper_new();
                Zipper.zipper_unzipFileToMem(z, fn);
                int chkSiz = 100000;
                byte[] buf = new byte[chkSiz];
                // The 100000-byte buffer receives the entry-name list and the call returns its
                // length; zero or a negative value is treated as failure.
                chkSiz = Zipper.zipper_getFileList(z, "", buf, chkSiz);
                if (chkSiz <= 0)
                {
                    throw new Exception("zipper_getFileList failed: " + chkSiz);
                }
                string fileListText = Encoding.UTF8.GetString(buf, 0, chkSiz);
                // Entry names come back tab-separated.
                var flList = fileListText.Split('\t').ToList();

                var templateFile = flList.Find(f => f.StartsWith("--template--"));
                if (String.IsNullOrEmpty(templateFile))
                {
                    throw new Exception(LANG.t("no profile file found in zip"));
                }
                string pn = Path.GetFileName(templateFile.Substring(12).Replace('\\', '/')); // "--template--" look for --data-- to strip that off end too; the name part only, so paths made from it stay in the data folders
                int dx = pn.IndexOf("---");
                // The profile name ends at the first "---" if present, otherwise the last five
                // characters are dropped; e.g. "Invoices---copy.txt" gives "Invoices", and
                // "Invoices" followed by any five characters also gives "Invoices".
                pn = pn.Substring(0, dx == -1 ? pn.Length - 5 : dx); // now pn is profile name
                if (String.IsNullOrEmpty(pn))
                {
                    throw new Exception(LANG.t( "zip file does not contain a merge profile"));
                }
                // Import never overwrites: an existing profile of this name aborts it, and the
                // user must delete that profile first.
                var existingProfile = Program.getEmailTemplate(pn);
                if (existingProfile != null)
                {
                    throw new Exception(LANG.t("profileExists", existingProfile.name)); // you need to delete existing profile
                }

                // Each imported profile gets its own folder named after it, so same-named files
                // from different profiles do not overwrite each other.
                string ifDir = Program.getDataDir() + @"imported-files\" + pn + @"\"; // make sure this folder exists
                if (!System.IO.File.Exists(ifDir))
                {
                    System.IO.Directory.CreateDirectory(ifDir);
                }

                // get the profile object - but the filenames will be wrong
                // we need to change the filename to point to the files that are in the "ifdir + sub dirs as appropriate"

                // load email template object first
                EmailTemplate profile = EmailTemplate.deSerialize(getBytes(z, templateFile));

                // load the email body - 
                string letTemplateFolder = Program.getDataDir() + @"merge-profiles\"; 
                var emailBodyFile = flList.Find(f => f.StartsWith("--emailbody--"));
                if (!String.IsNullOrEmpty(emailBodyFile))
                {
                    // The body bypasses ifDir and is written straight to
                    // merge-profiles\<name>.html, replacing any file already there.
                    save(z, emailBodyFile, letTemplateFolder+pn+".html"); // save it to the real filename
                }

                // data file - optional (some profiles dont need it - download-new-version-webpage
                // also source file does not need to be an excel spreadsheet
                var dataSourcesFile = flList.Find(f => f.StartsWith("--data--"));
                if (!String.IsNullOrEmpty(dataSourcesFile))
                {
                    // Substring(8) removes the 8-character --data-- tag.
                    string dfFn = ifDir + Path.GetFileName(dataSourcesFile.Substring(8).Replace('\\', '/'));
                    save(z, dataSourcesFile, dfFn);

                    profile.dataSourceFile = dfFn;
                }

                // Read from the deserialized profile; entries are replaced below by the paths of
                // extracted files and joined back at the end.
                var attachedFilesList = MergeFieldUtils.getAttachedFilesList(profile.emailParms.attachedFiles);

                // load all the dynamic files:
                foreach (var v in flList)
                {
                    if (v.StartsWith("--dynamic--"))
                    {
                        // 11 is the length of --dynamic--. For --dynamic--i3--a.pdf the next -- is
                        // at 13, so the index parses as 3 and xi becomes 12, and the file is saved
                        // as 3--a.pdf; the index digits stay in the saved name.
                        int xi = 11;
                        int pdfaIndex = -1;
                        if (v.StartsWith("--dynamic--i"))
                        {
                            int ix = v.IndexOf("--", xi);
                            if (ix > 11 + 1) { xi = 11 + 1; pdfaIndex = Int32.Parse(v.Substring(xi, ix - xi)); }
                        }
                        string xfn = Path.GetFileName(v.Substring(xi).Replace('\\', '/')); // only the name part, so the file stays in ifDir

                        string destFn = ifDir + xfn;
                        save(z, v, destFn);

                        // in the profile, we have pdfAttachments - this tells us which file goes where
                        var pdfa = profile.pdfAttachments.Find(s => s.templateFile != null && s.templateFile.EndsWith(xfn));
                        if (pdfaIndex != -1 && pdfaIndex < profile.pdfAttachments.Count)
                        {
                            pdfa = profile.pdfAttachments[pdfaIndex];
                        }
                        if (pdfa == null)
                        {
                            throw new Exception("not found pdfa here");
                        }

                        // Stationery entries fill the matching htmlParms slot, and any other
                        // dynamic entry becomes the attachment's template.
                        if (v.IndexOf("--stationery") != -1)
                        {
                            if (pdfa.htmlParms == null)
                            {
                                throw new Exception("stationery not found here");
                            }
                            if (v.IndexOf("--stationeryAll--") != -1)
                            {
                                pdfa.htmlParms.stationeryAll.filename = destFn;
                            }
                            else if (v.IndexOf("--stationeryEven--") != -1)
                            {
                                pdfa.htmlParms.stationeryEven.filename = destFn;
                            }
                            else if (v.IndexOf("--stationeryFirst--") != -1)
                            {
                                pdfa.htmlParms.stationeryFirst.filename = destFn;
                            }
                            else if (v.IndexOf("--stationeryLast--") != -1)
                            {
                                pdfa.htmlParms.stationeryLast.filename = destFn;
                            }
                            else if (v.IndexOf("--stationeryOdd--") != -1)
                            {
                                pdfa.htmlParms.stationeryOdd.filename = destFn;
                            }
                            else
                            {
                                throw new Exception("unknown stationery");
                            }
                        }
                        else
                        {
                            pdfa.templateFile = destFn;
                        }
                    }
                    else if (v.StartsWith("--static--"))
                    {
                        // 10 is the length of --static--; for --static--i2--x.pdf the index parses
                        // as 2 and the file is saved as 2--x.pdf.
                        int xi = 10;
                        int ai = -1;
                        if (v.StartsWith("--static--i"))
                        {
                            int ix = v.IndexOf("--", xi);
                            if (ix > 11) { xi = 11; ai = Int32.Parse(v.Substring(xi, ix - xi)); }
                        }
                        string xfn = Path.GetFileName(v.Substring(xi).Replace('\\', '/')); // only the name part, so the file stays in ifDir

                        string destFn = ifDir + xfn;
                        save(z, v, destFn);

                        // Without a usable index the attachment is found by name suffix, and a
                        // file that matches nothing aborts the whole import.
                        if (ai == -1 || ai >= attachedFilesList.Count)
                        {
                            ai = attachedFilesList.FindIndex((s => s.EndsWith(xfn)));
                            if (ai == -1)
                            {
                                throw new Exception("afl index = -1");
                            }
                        }
                        attachedFilesList[ai] = destFn;
                    }
                }
                // Attachments are stored newline-separated.
                profile.emailParms.attachedFiles = String.Join("\n", attachedFilesList);

                // finally save the profile
                Program.saveEmailTemplate(profile);
                return profile;
            }
            finally
            {
                if (z >= 0)
                {
                    Zipper.zipper_delete(z);
                }
            }
        }

        private static byte[] getBytes(int zipId, string zipFileName)
        {
            // The whole entry is read into memory: first its length, then its bytes, with a
            // negative return from either call raising an exception.
            int len = Zipper.zipcreate_get_length(zipId, zipFileName);
            if (len < 0)
            {
                throw new Exception("zipcreate_get_length failed");
            }
            byte[] bytes = new byte[len];
            int rv = Zipper.zipcreate_get_bytes(zipId, zipFileName, bytes, len);
            if (rv < 0)
            {
                throw new Exception("zipcreate_get_bytes failed");
            }
            return bytes;
        }

        private static void save(int zipId, string zipFileName, string diskFileName)
        {
            byte [] bytes = getBytes(zipId, zipFileName);
            // WriteAllBytes replaces an existing file of the same name.
            System.IO.File.WriteAllBytes(diskFileName, bytes);
        }


        /// <summary>
        /// Written to only when a static attachment cannot be packed.
        /// </summary>
        private static ILog log = log4net.LogManager.GetLogger("ExportProfile");
    }
}
