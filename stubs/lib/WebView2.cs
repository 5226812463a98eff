// Stand-in for the WebView2 browser engine (Microsoft.Web.WebView2.WinForms/.Core), which runs
// only on Windows. It renders nothing but the page's address. It carries the page's messages over
// the process's standard streams: each line on standard input is a message from the page, raised
// as WebMessageReceived on the UI thread; PostWebMessageAsString writes each message to standard
// output, one a line. No script runs.
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// EnsureCoreWebView2Async and OnHandleCreated both post initialize to the UI thread, whichever
    /// of the two comes second. A second call returns at once. initialize makes the CoreWebView2,
    /// starts the thread that reads standard input, raises CoreWebView2InitializationCompleted and
    /// only then completes the task. After that, Navigate shows the address and posts
    /// NavigationCompleted.
    /// </summary>
    public class CoreWebView2InitializationCompletedEventArgs : EventArgs { }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; internal set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        string message;

        internal CoreWebView2WebMessageReceivedEventArgs(string message)
        {
            this.message = message;
        }

        public string TryGetWebMessageAsString()
        {
            return message;
        }
    }

    public class CoreWebView2EnvironmentOptions
    {
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null) { }
    }

    public class CoreWebView2Environment
    {
        /// <summary>
        /// Ignores the folders and options and returns a new environment, unlike WebView2, where
        /// they choose the runtime and the user data folder.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2
    {
        static object outLock = new object();
        WinForms.WebView2 control;
        int scriptCount;

        internal CoreWebView2(WinForms.WebView2 control)
        {
            this.control = control;
        }

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            return Task.FromResult((++scriptCount).ToString());
        }

        /// <summary>
        /// Shows the address and raises NavigationCompleted on the UI thread, a success when the
        /// page is there.
        /// </summary>
        public void Navigate(string uri)
        {
            control.showAddress(uri);
            bool exists = File.Exists(uri.StartsWith("file:") ? new Uri(uri).LocalPath : uri);
            control.BeginInvoke((Action)(() => control.raiseNavigationCompleted(exists)));
        }

        public void PostWebMessageAsString(string webMessageAsString)
        {
            lock (outLock)
            {
                Console.Out.WriteLine(webMessageAsString);
                Console.Out.Flush();
            }
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;

    public class CoreWebView2CreationProperties { }

    public class WebView2 : Control, System.ComponentModel.ISupportInitialize
    {
        TaskCompletionSource<bool> initTask;
        string address = "";

        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get { return BackColor; } set { BackColor = value; } }
        public double ZoomFactor { get; set; }
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;

        /// <summary>
        /// Completes on the UI thread once the control has its window, after
        /// CoreWebView2InitializationCompleted; from then on standard input is read for messages.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            if (initTask == null)
            {
                initTask = new TaskCompletionSource<bool>();
                if (IsHandleCreated) BeginInvoke((Action)initialize);
            }
            return initTask.Task;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (initTask != null && CoreWebView2 == null) BeginInvoke((Action)initialize);
        }

        void initialize()
        {
            if (CoreWebView2 != null) return;
            CoreWebView2 = new CoreWebView2(this);
            new Thread(readMessages) { IsBackground = true, Name = "webview2 messages" }.Start();
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs());
            initTask.SetResult(true);
        }

        void readMessages()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string message = line;
                try
                {
                    BeginInvoke((Action)(() => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(message))));
                }
                catch (Exception)
                {
                    return; // the window is gone
                }
            }
        }

        internal void showAddress(string uri)
        {
            address = uri;
            Invalidate();
        }

        internal void raiseNavigationCompleted(bool isSuccess)
        {
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs { IsSuccess = isSuccess });
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Brush brush = new SolidBrush(ForeColor))
            {
                e.Graphics.DrawString(address, Font, brush, 8, 8);
            }
        }

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            // Yields the text "null" without running the script, unlike WebView2, which runs it in
            // the page and yields its result as JSON.
            return Task.FromResult("null");
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
