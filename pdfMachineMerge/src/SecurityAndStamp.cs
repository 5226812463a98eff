/*
 * Builds the switches for an external PDF stamping program and runs it, to password-protect and/or
 * watermark a generated PDF. saveStamp turns a document's watermark settings into switches kept in
 * gd.wm, so it must run before setStamp or setSecurityAndStamp for a watermark to be included.
 * setStamp, setSecurity and setSecurityAndStamp each start from the /f file switch, add security
 * and/or watermark switches, and store the string in gd.setSecurityStampArgs only when something
 * beyond the file was added. Passwords and watermark text may contain {{field}} merge fields,
 * filled in by insertMergeFields. runSecurityStamper takes the finished string and runs the
 * program.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.IO;


namespace pdfMachineMerge {
    public class SecurityAndStamp {
        /// <summary>
        /// Returns one switch with a leading space so calls can simply be concatenated:
        /// makeArg("size", "12") gives ` /size 12`. A value that is empty or contains a space is
        /// wrapped in double quotes, so "Times New Roman" becomes `"Times New Roman"` and an empty
        /// value still fills its slot as `""`.
        /// </summary>
        static private String makeArg(String name, String val) {
            String arg = " /" + name + " ";
            if ((val.IndexOf(' ') >= 0) || (val == "")) {
                arg += "\"" + val;
                arg += "\"";
            } else {
                arg += val;
            }
            return arg;
        }

        /// <summary>
        /// Appends to gd.wm rather than replacing it. Nothing is added when there are no watermark
        /// settings, when the text is empty, or when the text is empty after its merge fields are
        /// filled in from gd.rowNum.
        /// </summary>
        static public void saveStamp(GeneratedEmail ge, GeneratedDoc gd) {
            WatermarkSettings w = gd.attach.wm;         
            if ((w != null) && (!String.IsNullOrEmpty(w.t))) { 
                String wt = insertMergeFields(w.t, ge, gd.rowNum);
                if (!String.IsNullOrEmpty(wt)) {
                    gd.wm += makeArg("t", wt);
                    gd.wm += makeArg("color", w.color);
                    gd.wm += makeArg("font", w.font);
                    gd.wm += makeArg("size", w.size.ToString());
                    gd.wm += makeArg("opacity", w.opacity.ToString());
                    gd.wm += makeArg("page", w.page.ToString());
                    gd.wm += makeArg("rot", w.rot.ToString());
                    gd.wm += makeArg("x", w.x.ToString());
                    gd.wm += makeArg("y", w.y.ToString());
                    gd.wm += makeArg("pos", w.position);
                } 
            } 
        }

        /// <summary>
        /// Uses only the switches saveStamp already put in gd.wm; when gd.wm is empty the file
        /// switch is discarded and gd.setSecurityStampArgs is left as it was.
        /// </summary>
        static public void setStamp(GeneratedEmail ge, GeneratedDoc gd) {
            bool any = false;

            //add the file or files.
             String args = ""; 
            args += makeArg("f", gd.pdfFilePath); 
            if (!String.IsNullOrEmpty(gd.wm)) {
                any = true;
                args += gd.wm;
            }
            if (!any) {
                return;
            }
            gd.setSecurityStampArgs = args;
        }

        //gd.setSecurityStampArgs  is the target field.
        static public void setSecurity(GeneratedEmail ge, GeneratedDoc gd, int rowNum) {
            // Security-only variant. The caller supplies rowNum instead of gd.rowNum, which lets a
            // combined file be secured with the email's last row.
            bool any = false;

            //add the file or files.
            string args = ""; 
            args += makeArg("f", gd.pdfFilePath); 

            //add in any security
            SecuritySettings ss = gd.attach.ss;
            if (ss != null) {
                string openPass = insertMergeFields(ss.openPassword.Trim(), ge, rowNum);
                string permPass = insertMergeFields(ss.permPassword.Trim(), ge,  rowNum);
                //String.IsNullOrEmpty(openPass) && not allwoed.  permPass and openpass needs to be the same
                if (String.IsNullOrEmpty(permPass)) {
                    // An empty permissions password falls back to the open password, so giving
                    // only an open password sends the same value in both switches.
                    permPass = openPass;
                }
                if (ss.enable) {
                    if (!String.IsNullOrEmpty(openPass) || !String.IsNullOrEmpty(permPass)) {
                        any = true;
                        args += makeArg("sec-openpass", openPass);
                        args += makeArg("sec-permpass", permPass);
                        args += makeArg("sec-flags", ss.permissions.ToString());
                    }
                }
            }

            if (!any)  {
                return;
            }

            gd.setSecurityStampArgs = args;
        }

        //set security and watermark
        static public void setSecurityAndStamp(GeneratedEmail ge, GeneratedDoc gd) {
            // Security switches come before watermark switches. Security is added only when
            // enabled and at least one password is non-empty after merging; merge fields use
            // gd.rowNum.
            bool any = false;

            //add the file or files.
            String args = ""; 
            args += makeArg("f", gd.pdfFilePath); 

            //add in any security
            SecuritySettings ss = gd.attach.ss;
            if ((ss != null) && (ss.enable)) {
                string openPass = insertMergeFields(ss.openPassword.Trim(), ge, gd.rowNum);
                string permPass = insertMergeFields(ss.permPassword.Trim(), ge, gd.rowNum);
                //String.IsNullOrEmpty(openPass) && not allwoed.  permPass and openpass needs to be the same
                if (String.IsNullOrEmpty(permPass)) {
                    permPass = openPass;
                }
                 if (!String.IsNullOrEmpty(openPass) || !String.IsNullOrEmpty(permPass)) {
                    any = true;
                    args += makeArg("sec-openpass", openPass);
                    args += makeArg("sec-permpass", permPass);
                    args += makeArg("sec-flags", ss.permissions.ToString());
                }
            }

            //add in any watermarks
            if (!String.IsNullOrEmpty(gd.wm)) {
                any = true;
                args += gd.wm;
            }
            if (!any) {
                return;
            }
            gd.setSecurityStampArgs = args;
        }

        //in xlsx2list all mergefields are {{mergefly}}.
        //here we support multiple mergefields ie Open {{fname}} {{lname}}
        static private string insertMergeFields(string pwd, GeneratedEmail ge, int _rowNum) {
            // Lazy match, so each field ends at its first closing braces: "Open {{fname}}
            // {{lname}}" gives two matches, not one spanning both.
            string rxMergeField = @"{{.+?}}";
         
            var sb = new StringBuilder();
           
            //split the pwd string to handle multuiple merge fields ie... Open {{fname}} {{lname}}   
            int lastIdx = 0;
            // For "A{{x}}B" the single match is at index 1 with length 5. "A" is copied, the name
            // is pwd.Substring(3, 1) = "x", its value is appended, lastIdx becomes 6, and "B" is
            // added after the loop. Names are not trimmed, so "{{ x }}" looks up " x ".
            for (Match m = Regex.Match(pwd, rxMergeField); m.Success; m = m.NextMatch()) {

                if (lastIdx < m.Index) {
                    sb.Append(pwd.Substring(lastIdx, m.Index - lastIdx));
                }

                //the merge field's name, without the {{}}, ie... mergefield
                string fieldName = pwd.Substring(m.Index + 2, m.Length - 4);

                //find the field
                int rowNum = ge.rowEnd;
                // Values come from the email's last row unless each row has its own attachment;
                // then the row passed in by the caller is used.
                if ((ge.rowsToEmailsMethod == "each_row_generates_attachment") || ge.rowsToEmailsMethod == "each_row_appends_attachment") {
                    rowNum = _rowNum;
                }
                object ovalue = ge.findHeaderVal(fieldName, rowNum);

                // A null lookup fails the whole build with an exception that names the field.
                if (ovalue == null) {
                    throw new Exception("Merge field in password or watermark not found : " + fieldName);
                }

                string value = ovalue.ToString();
                sb.Append(value);
                lastIdx = m.Index + m.Length;
            }

            if (lastIdx < pwd.Length) {
                sb.Append(pwd.Substring(lastIdx, pwd.Length - lastIdx));
            }
            return sb.ToString();
        }

        static public void runSecurityStamper(string args) {
            Process proc = new Process();
           
            //args could be long
            string argsFile = Program.getDataDir() + "_stamper_args" + Program.RandomString(5, true) + ".txt";
            File.WriteAllText(argsFile, args);

            Exception exception = null;
            string output = "";
            proc.StartInfo.FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pdfMachineStamp.exe");
            proc.StartInfo.Arguments = "\"@" + argsFile + "\"";

            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.UseShellExecute = false;
            using (proc) try {
                proc.Start();
                // Standard output is read to the end before WaitForExit, the usual order with
                // redirected output so the child cannot block on a full pipe.
                output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
            } catch (Exception e) {
                // Win32 error 2 (file not found) when the executable is missing, reported here as a
                // missing install.
                if ((e is Win32Exception) && (((Win32Exception)e).NativeErrorCode == 2)) {
                    output = "Reinstallation required: " + proc.StartInfo.FileName + " not found";
                } else {
                    output = "Exception : " + e.Message;
                }
                exception = e;
            } finally {
                // This runs on both paths. A failed start leaves no "success" in the output, so
                // the error is logged with the command line and rethrown. The args file is deleted
                // only on success.
                output = output.ToLower();
                if (output.IndexOf("success") == -1) {
                    var log = LogManager.GetLogger("runSecurityStamper");
                    if (exception != null) {
                        log.Error(exception.Message);
                    }
                    log.Error("exec cmd: " + proc.StartInfo.FileName + " args: " + proc.StartInfo.Arguments);
                    throw new Exception("error calling pdfMachineStamp: " + output);
                } else {
                    File.Delete(argsFile);
                }
            }
        }
    }
}
