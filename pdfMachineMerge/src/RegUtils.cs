/*
 * Reads and writes the PDF printer's per-user registry settings. The printer name is read once and
 * cached, and every per-printer key is opened beneath it. The other methods use that key to pass
 * an output file name to the printer, read back its last message and check which PDF generation
 * path is enabled.
 */
using System;
using System.Data;
using System.Net.Sockets;
using System.Web;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace pdfMachineMerge {
    public class RegUtils {

        // for getting or setting parms in the pdfMachine registry

        public static String pdfMachinePrinterName;

        /// <summary>
        /// The name falls back to a default when the value is missing. Backslashes become commas
        /// because a backslash would split the name into nested registry subkeys. Any failure is
        /// rethrown with a localized message.
        /// </summary>
        public static void getPdfMachinePrinterName() {
            try {
                RegistryKey rk = Registry.CurrentUser;
                rk = rk.OpenSubKey(@"Software\pdfMachine");

                if (rk != null) {
                    pdfMachinePrinterName = (string)rk.GetValue("printerName", "BeltaZa pdfMachine");
                    pdfMachinePrinterName = pdfMachinePrinterName.Replace('\\', ',');
                    rk.Close();
                }
            }
            catch (Exception e) {
                throw new Exception(LANG.t("regErr") + ".  pdfMachine does not seem to be  installed", e);
            }
        }

        /// <summary>
        /// Lazily fills the cached printer name, then opens the per-printer key for writing. It
        /// returns null when that key is absent. extraPath is appended with no separator, so it
        /// must begin with a backslash.
        /// </summary>
        public static RegistryKey openPdfMachineRegKey(String extraPath = null) {
            if (string.IsNullOrEmpty(pdfMachinePrinterName)) {
                getPdfMachinePrinterName();
            }
            String path = null;
            try {
                RegistryKey rk = Registry.CurrentUser;
                path = "Software\\pdfMachine\\" + pdfMachinePrinterName;
                if (extraPath != null) {
                    path += extraPath;
                }
                return rk.OpenSubKey(path, true);
            }
            catch (Exception e) {
                throw new Exception(LANG.t("regErr") + ".  pdfMachine does not seem to be  installed", e);
            }


        }

        public static void setupRegForPrint(String fn) {
            RegistryKey key = RegUtils.openPdfMachineRegKey();
            // Sets a single-use output file name for the next print job and clears MM.
            key.SetValue("saveFileOneShot", fn);
            key.SetValue("MM", "");
            key.Close();
        }

        public static String examineRegForPrintResult() {
            RegistryKey key = RegUtils.openPdfMachineRegKey();
            if (key == null) {
                return ""; // no per-printer key, so no message
            }
            String msg = (String)key.GetValue("lastMsg", "");
            key.Close();
            return msg;
        }

        public static bool usePdfmachineToGeneratePDF() {
            bool usePdfmachine = false;
            try {
                using (RegistryKey key = openPdfMachineRegKey())
                if (key != null) {
                    usePdfmachine = (int)key.GetValue("office_generate_merge_docs_using_pdfmachine", 0) == 1;
                    if (usePdfmachine) {
                        return usePdfmachine;
                    }
                    // Either of the two flags enables printer-based generation, and any registry
                    // error leaves the result false.
                    usePdfmachine = (int)key.GetValue("office_bypassSavePdf", 0) == 1;  // so we maintain backwards compatibility!
                }
            }
            catch (Exception) {
            }
            return usePdfmachine;
        }
    }
}
