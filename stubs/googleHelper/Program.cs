// Stand-in for the Google helper program, which reads Google Sheets, sends by Gmail and uploads to
// Google Drive; those services can't be had here. A local folder stands for the account (the
// setting accountFolder): a sheet <id> is the file sheets/<id>.csv, Gmail's Sent and Drafts are
// the folders Sent/ and Drafts/, a Drive folder <id> is the folder drive/<id>/.
// It prints "success..." or the error.
using System;
using System.Configuration;
using System.IO;
using System.Text;

namespace googleHelper
{
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                string result = run(args);
                Console.WriteLine(result);
                return result.StartsWith("success") ? 0 : 1;
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
                return 1;
            }
        }

        static string run(string[] args)
        {
            string account = ConfigurationManager.AppSettings["accountFolder"];
            if (String.IsNullOrEmpty(account))
                account = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "pdfMachine merge", "google-account");
            account = Path.GetFullPath(account);
            string cmd = args.Length > 0 ? args[0] : "";

            // /get-sheet <id> /out "file" and /get-row <id> <n> /out "file"
            if (cmd == "/get-sheet" && args.Length == 4 && args[2] == "/out")
            {
                writeSheet(account, args[1], 0, args[3]);
                return "success";
            }
            if (cmd == "/get-row" && args.Length == 5 && args[3] == "/out")
            {
                writeSheet(account, args[1], int.Parse(args[2]), args[4]);
                return "success";
            }
            // /send-gmail "file.eml" [/draft]
            if (cmd == "/send-gmail" && (args.Length == 2 || args.Length == 3 && args[2] == "/draft"))
            {
                keep(args[1], Path.Combine(account, args.Length == 3 ? "Drafts" : "Sent"));
                return "success";
            }
            // /upload "file" /folder <folderId>
            if (cmd == "/upload" && args.Length == 4 && args[2] == "/folder")
            {
                return "success " + new Uri(keep(args[1], Path.Combine(account, "drive", args[3]))).AbsoluteUri;
            }
            return "error: unknown command: " + String.Join(" ", args);
        }

        // Writes the sheet as UTF-8 CSV: all of it when row is 0, else only that row (1-based).
        static void writeSheet(string account, string id, int row, string outFile)
        {
            string sheet = Path.Combine(account, "sheets", id + ".csv");
            if (!File.Exists(sheet))
                throw new Exception("sheet not found: " + id);
            string csv = File.ReadAllText(sheet);
            if (row > 0)
                csv = getRow(csv, row);
            File.WriteAllText(outFile, csv, Encoding.UTF8);
        }

        // Record n of the CSV text; a line break inside quotes does not end a record.
        static string getRow(string csv, int n)
        {
            bool quoted = false;
            int start = 0, row = 1;
            for (int i = 0; i <= csv.Length; i++)
            {
                if (i == csv.Length || !quoted && csv[i] == '\n')
                {
                    if (row == n)
                        return csv.Substring(start, i - start).TrimEnd('\r');
                    row++;
                    start = i + 1;
                }
                else if (csv[i] == '"')
                {
                    quoted = !quoted;
                }
            }
            return "";
        }

        // Copies the file into the folder; the program's paths may hold backslashes.
        static string keep(string file, string folder)
        {
            if (!File.Exists(file))
                throw new Exception("file not found: " + file);
            Directory.CreateDirectory(folder);
            string dest = Path.Combine(folder, file.Substring(file.LastIndexOfAny(new char[] { '/', '\\' }) + 1));
            File.Copy(file, dest, true);
            return dest;
        }
    }
}
