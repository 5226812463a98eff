using System;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2InitializationCompletedEventArgs : EventArgs { }
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs { public bool IsSuccess; }
    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs { public string TryGetWebMessageAsString() { return ""; } }
    public class CoreWebView2EnvironmentOptions { public CoreWebView2EnvironmentOptions(string args) { } }
    public class CoreWebView2Environment { public static Task<CoreWebView2Environment> CreateAsync(string a, string b, CoreWebView2EnvironmentOptions o) { return Task.FromResult(new CoreWebView2Environment()); } }
    public class CoreWebView2
    {
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string s) { return Task.FromResult(""); }
        public void Navigate(string url) { }
        public void PostWebMessageAsString(string s) { }
    }
}
namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;
    public class CoreWebView2CreationProperties { }
    public class WebView2 : Control, System.ComponentModel.ISupportInitialize
    {
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public System.Drawing.Color DefaultBackgroundColor { get; set; }
        public double ZoomFactor { get; set; }
        public CoreWebView2 CoreWebView2 { get; private set; }
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public Task EnsureCoreWebView2Async(CoreWebView2Environment env) { return Task.CompletedTask; }
        public Task<string> ExecuteScriptAsync(string s) { return Task.FromResult(""); }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
