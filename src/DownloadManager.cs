/*
 * Downloads the enclosures of queued list rows one at a time. StartDownloadItem picks the first
 * DownloadViewItem whose status column still reads NotStarted and starts an asynchronous WebClient
 * download into DownloadPath. The completion handler writes Done or Failed, clears the current
 * item and raises DownloadingFinished so the caller can start the next one. The status column
 * (SubItems[1]) serves both as the queue marker and as the progress display, and currentItem is
 * the single slot that keeps a second download from starting.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using FeedDownloader.Resources;

namespace FeedDownloader {
    public class DownloadManager {
        private ListView.ListViewItemCollection items;
        private DownloadViewItem currentItem;

        public DownloadManager(string path, ListView.ListViewItemCollection items) {
            this.DownloadPath = path;
            this.items = items;
        }

        public event EventHandler DownloadingFinished;

        public string DownloadPath { get; set; }

        public CookieContainer Cookies { get; set; }

        public void StartDownloadItem() {
            // A call made while a download is running does nothing.
            if (this.currentItem != null) {
                return;
            }

            foreach (ListViewItem item in this.items) {
                if (item is DownloadViewItem && item.SubItems[1].Text == AppStrings.NotStarted) {
                    this.currentItem = (DownloadViewItem)item;
                    break;
                }
            }

            if (this.currentItem != null) {
                Uri url = this.currentItem.AttachedRssItem.Enclosures[0].Url;
                // The invalid characters split the title, and the pieces are rejoined with
                // underscores before the URL's extension is added. For example, title "A/B" with
                // path "/x/ep.mp3" gives "A_B.mp3".
                string fileName = string.Join("_", this.currentItem.AttachedRssItem.Title.Split(Path.GetInvalidFileNameChars())) + Path.GetExtension(url.AbsolutePath);
                var client = new WebClient();
                if (this.Cookies != null) {
                    // Only the cookies that the container holds for this URL are sent.
                    client.Headers[HttpRequestHeader.Cookie] = this.Cookies.GetCookieHeader(url);
                }

                client.DownloadProgressChanged += this.DownloadProgressChanged;
                client.DownloadFileCompleted += this.DownloadFileCompleted;
                this.currentItem.SubItems[1].Text = string.Format(AppStrings.DownloadProgress, 0);
                client.DownloadFileAsync(url, Path.Combine(this.DownloadPath, fileName));
            }
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            this.currentItem.SubItems[1].Text = string.Format(AppStrings.DownloadProgress, e.ProgressPercentage);
        }

        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            ((WebClient)sender).Dispose();
            // A null Error means the file finished; cancellation or any failure marks the row
            // Failed.
            this.currentItem.SubItems[1].Text = e.Error == null ? AppStrings.DownloadDone : AppStrings.DownloadFailed;
            this.currentItem = null;
            if (this.DownloadingFinished != null) {
                this.DownloadingFinished(this, EventArgs.Empty);
            }
        }
    }
}
