using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace pdfMachineMerge
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Holds web messages that start with "&lt;"; they are stored here instead of being
        /// executed.
        /// </summary>
        public List<string> incommingMessages = new List<string>();

        public Form1(string url, string dataDir)
        {
            // This environment variable must be set before WebView2 starts, because CreateAsync
            // below is given a null user data folder.
            Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", dataDir);
            InitializeComponent();
            this.Resize += Form_Resize;
            webView21.NavigationCompleted += Form_NavigationCompleted;
            webView21.WebMessageReceived += OnMessage;
            webView21.CoreWebView2InitializationCompleted += InitializationCompleted;
            // This runs asynchronously: the constructor returns at the first await inside, and
            // navigation happens only once the browser is ready.
            initWebView(url);
        }

        private async void InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // LANG.lang is inserted into a single-quoted JavaScript string, and the script runs in
            // every document loaded from then on.
            var script = "window.lang='" + LANG.lang + "';";
            await webView21.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
        }

        private async void initWebView(string url)
        {
            var opts = new CoreWebView2EnvironmentOptions();
            var env = await CoreWebView2Environment.CreateAsync(null, null, opts);
            await webView21.EnsureCoreWebView2Async(env);
            webView21.CoreWebView2.Navigate(url);
        }

        private void Form_Resize(object sender, EventArgs e)
        {
            // Keeps the browser filling the client area, minus its offset from the top-left
            // corner.
            webView21.Size = this.ClientSize - new System.Drawing.Size(webView21.Location);
        }

        private void Form_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // Hides the page's scrollbars after each successful navigation.
                webView21.ExecuteScriptAsync("document.querySelector('body').style.overflow='hidden'");
            }
        }

        void OnMessage(object sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            var msg = args.TryGetWebMessageAsString();
            // Messages starting with "<" are queued without a reply; all other messages go to
            // jsonMarshler and its result is posted back.
            if (msg.StartsWith("<"))
            {
                // one way to this is for javascript to get this via: window.chrome.webview.getHost().incommingMessages
                incommingMessages.Add(msg);
                return;
            }

            var ret = Program.jsonMarshler.exec(msg);
            webView21.CoreWebView2.PostWebMessageAsString(ret);
        }

        public void sendMsg(string msg)
        {
            // Works only after CoreWebView2 is initialised, since that property is null until
            // then.
            webView21.CoreWebView2.PostWebMessageAsString(msg);
        }

        private void formClosing(object sender, FormClosingEventArgs e)
        {
        }
    }
}
