/*
 * A small window downloads one file: loading the form starts an asynchronous WebClient download of
 * url to destPath with downloadText as the title. Progress events move the bar, and the completion
 * event disposes the client, shows any error in a message box and then closes the window. There is
 * no control box, so the user cannot close it while the download runs.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;

namespace pdfMachineMerge
{
    public class Download : Form
    {
        private IContainer components = null;
        private ProgressBar progressBar1;
        private string destPath;
        private string url;
        private string downloadText;

        public Download(string url, string destPath, string downloadText)
        {
            this.url =          url;
            this.destPath =     destPath;
            this.downloadText = downloadText;
            this.InitializeComponent();
        }

        private void Download_Load(object sender, EventArgs e)
        {
            this.startDownload();
        }

        private void startDownload()
        {
            WebClient client = new WebClient();
            client.DownloadProgressChanged +=   new DownloadProgressChangedEventHandler(this.client_DownloadProgressChanged);
            client.DownloadFileCompleted +=     new AsyncCompletedEventHandler(this.client_DownloadFileCompleted);
            this.Text =                         downloadText;
            client.DownloadFileAsync( new Uri(url), destPath);
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesIn = e.BytesReceived;
            double totalBytes = e.TotalBytesToReceive;
            // WebClient reports -1 when the server sends no length, so the bar stays unchanged
            // then.
            if (totalBytes <= 0)
                return;

            // For example, 512 of 2048 bytes gives 25; Min keeps the value within the bar's 100.
            double percentage = bytesIn / totalBytes * 100;
            this.progressBar1.Value = Math.Min(100, (int)percentage);
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            if (e.Error != null)
            {
                MessageBox.Show("Error downloading: [" + url + "]. " + e.Error.ToString(), "pdfMachine merge error");
            }
            // Runs on success and failure alike, so the caller's dialog ends either way.
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                    this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Download));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // Download
            // 
            resources.ApplyResources(this, "$this");
            this.AllowDrop = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.Name = "Download";
            this.Load += new System.EventHandler(this.Download_Load);
            this.ResumeLayout(false);
        }
    }
}
