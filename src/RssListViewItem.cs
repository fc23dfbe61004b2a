/*
 * A ListView row that carries the RssItem it was built from, so that handlers can reach its title,
 * description and enclosures.
 */
using System.Windows.Forms;
using Argotic.Syndication;

namespace FeedDownloader {
    public class RssListViewItem : ListViewItem {
        public RssListViewItem(string text, RssItem rssItem)
            : base(text) {
            this.AttachedRssItem = rssItem;
        }

        public RssItem AttachedRssItem { get; private set; }
    }
}
