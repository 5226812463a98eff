/*
 * Runs the built program under Mono with its own config port and home folder, sends it JSON
 * messages one line at a time over standard input, and reads its replies from standard output. It
 * then fetches files from the program's local web server and closes its window through X11,
 * expecting the process to end. The second test shows the Download dialog against a local listener
 * that answers 404 and records the title of the other form that opens. Both tests use freePort for
 * their ports and need a DISPLAY.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace pdfMachineMerge.Tests
{
    /// <summary>
    /// The window as Program.Main starts it without arguments, on the display of the test run: page
    /// messages on its standard input and output, the local web server, closing the window.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// The fixed size pads the struct past its fields, so XSendEvent reads a full event's worth
        /// of memory from it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 192)]
        struct XClientMessageEvent { public int type; public IntPtr serial; public int sendEvent; public IntPtr display; public IntPtr window; public IntPtr messageType; public int format; public IntPtr l0, l1, l2, l3, l4; }
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// Asks the window to close as a window manager's close button does (WM_DELETE_WINDOW).
        /// </summary>
        static void closeWindow(string title)
        {
            // With --sync, xdotool waits until a window whose name matches the anchored title
            // exists, so the first line it prints is that window's id.
            Process search = Process.Start(new ProcessStartInfo("xdotool", "search --sync --name \"^" + title + "$\"") { UseShellExecute = false, RedirectStandardOutput = true });
            long window = long.Parse(search.StandardOutput.ReadLine());
            IntPtr d = XOpenDisplay(null);
            // WM_PROTOCOLS goes in the message type and WM_DELETE_WINDOW in the first 32-bit data
            // item, which together ask the window to close.
            XClientMessageEvent e = new XClientMessageEvent { type = 33, window = (IntPtr)window, messageType = XInternAtom(d, "WM_PROTOCOLS", false), format = 32, l0 = XInternAtom(d, "WM_DELETE_WINDOW", false) };
            // With an empty event mask and no propagation, X delivers the event to the client that
            // created the window.
            XSendEvent(d, e.window, false, IntPtr.Zero, ref e);
            XCloseDisplay(d);
        }

        static int freePort()
        {
            // Port 0 lets the system pick an unused loopback port; the listener stops at once so
            // the caller can bind that port number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        static string call(Process p, string message)
        {
            p.StandardInput.WriteLine(message);
            // Replies are matched by order, not by msgId. The wait is capped at 60 seconds so a
            // silent process fails the test instead of hanging it.
            Task<string> reply = p.StandardOutput.ReadLineAsync();
            Assert.True(reply.Wait(60000), "no reply to " + message);
            return reply.Result;
        }

        [Fact]
        public void WindowAnswersPageMessagesServesFilesAndEndsWhenClosed()
        {
            Assert.NotNull(Environment.GetEnvironmentVariable("DISPLAY"));
            // A unique folder per run, removed in the finally block.
            string tmp = Path.Combine(Path.GetTempPath(), "pdfmm-window-" + Guid.NewGuid().ToString("N"));
            string runDir = Path.Combine(tmp, "run"), home = Path.Combine(tmp, "home");
            Directory.CreateDirectory(tmp);
            // The output folder, linked, with its own copy of the program (Mono reads the config
            // beside the linked file's target) and a config of its own on a free port.
            Process.Start("cp", "-rs \"" + TestEnv.programDir + "\" \"" + runDir + "\"").WaitForExit();
            // The linked file is removed first, because File.Copy without overwrite fails when the
            // destination exists.
            File.Delete(Path.Combine(runDir, "pdfMachineMerge.exe"));
            File.Copy(Path.Combine(TestEnv.programDir, "pdfMachineMerge.exe"), Path.Combine(runDir, "pdfMachineMerge.exe"));
            int port = freePort();
            string config = Path.Combine(runDir, "pdfMachineMerge.exe.config");
            // The captured prefix is kept through ${1} and only the digits after it change; for
            // example, value="8080" becomes value="54321" when port is 54321.
            string configText = Regex.Replace(File.ReadAllText(config), "(\"webServerPort\" value=\")\\d+", "${1}" + port);
            // Deleting first replaces the link with a real file, so writing does not go through to
            // the output folder's config.
            File.Delete(config);
            File.WriteAllText(config, configText);

            ProcessStartInfo psi = new ProcessStartInfo("mono", "pdfMachineMerge.exe") { WorkingDirectory = runDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            // With HOME moved into the temp folder and XDG_DATA_HOME removed, the data folder at
            // home/.local/share is the one the test fills.
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
            Process p = Process.Start(psi);
            try
            {
                // Each reply echoes the msgId it answers. An unknown profile comes back as a
                // payload string, while an unknown func comes back in an exception field.
                Assert.StartsWith("{\"msgId\":1,\"payload\":{\"state\":\"stateIdle\"", call(p, "{\"func\":\"getMergeStatus\",\"msgId\":1,\"parms\":{}}"));
                Assert.Equal("{\"msgId\":2,\"payload\":\"template 'nosuch' not found.\"}", call(p, "{\"func\":\"startMerge\",\"msgId\":2,\"parms\":{\"profileId\":\"nosuch\",\"n\":0}}"));
                Assert.Equal("{\"msgId\":3,\"exception\":\"unknown method: nosuch\"}", call(p, "{\"func\":\"nosuch\",\"msgId\":3,\"parms\":{}}"));

                string dataDir = Path.Combine(home, ".local", "share", "pdfMachine merge");
                Directory.CreateDirectory(Path.Combine(dataDir, "mergeFiles"));
                File.WriteAllText(Path.Combine(dataDir, "mergeFiles", "a.pdf"), "%PDF-1.4");
                using (WebClient web = new WebClient())
                {
                    string url = "http://127.0.0.1:" + port;
                    // The log file served must already hold a line containing Application_Start.
                    Assert.Contains("Application_Start", web.DownloadString(url + "/logFile"));
                    Assert.Equal("text/plain", web.ResponseHeaders["Content-Type"]);
                    Assert.Equal("%PDF-1.4", web.DownloadString(url + "/mergeFiles/a.pdf"));
                    Assert.Equal("application/pdf", web.ResponseHeaders["Content-Type"]);
                    foreach (string missing in new[] { "/mergeFiles/b.pdf", "/other" })
                    {
                        // WebClient throws on a 404, and the status is read from the response
                        // carried by the exception.
                        WebException ex = Assert.Throws<WebException>(() => web.DownloadString(url + missing));
                        Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ex.Response).StatusCode);
                    }
                }

                // The title must match exactly because the search pattern is anchored at both
                // ends.
                closeWindow("pdfMachine merge");
                Assert.True(p.WaitForExit(30000), "the process did not end when its window closed");
            }
            finally
            {
                // The process is still running here only if something above failed.
                if (!p.HasExited) p.Kill();
                p.Dispose();
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void DownloadDialogShowsItsErrorThenCloses()
        {
            Assert.NotNull(Environment.GetEnvironmentVariable("DISPLAY"));
            string url = "http://127.0.0.1:" + freePort() + "/";
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // Only one request is taken; it is answered with 404 and closed.
            server.BeginGetContext(ar => { HttpListenerContext c = server.EndGetContext(ar); c.Response.StatusCode = 404; c.Response.Close(); }, null);
            string shown = null;
            Thread ui = new Thread(() => {
                Download download = new Download(url + "file.pdf", Path.Combine(Path.GetTempPath(), "pdfmm-download-" + Guid.NewGuid().ToString("N")), "Downloading");
                // the error's message box is closed as soon as it shows
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 100 };
                // Any open form other than the dialog counts as the error box. ToList copies the
                // list so that closing a form does not change the collection while it is being
                // looped over.
                timer.Tick += (s, e) => {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != download).ToList()) { shown = box.Text; box.Close(); }
                };
                timer.Start();
                // ShowDialog runs the message loop that fires the timer and returns once the
                // dialog closes.
                download.ShowDialog();
            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            try
            {
                // Join returns false if the dialog has not closed within 30 seconds.
                Assert.True(ui.Join(30000), "the dialog stayed open");
                Assert.Equal("pdfMachine merge error", shown);
            }
            finally
            {
                server.Close();
            }
        }
    }
}
