/*
 * Marks an RssListViewItem as a download row, which DownloadManager finds by type.
 */
using Argotic.Syndication;

namespace FeedDownloader {
    public class DownloadViewItem : RssListViewItem {
        public DownloadViewItem(string text, RssItem rssItem)
            : base(text, rssItem) {
        }
    }
}
