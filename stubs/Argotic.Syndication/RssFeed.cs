// Stand-in for the Argotic.Syndication library, which no package registry serves: only the members
// that MainForm calls. It fetches the feed through WebRequest (so the proxy setting applies) and
// reads RSS 2.0 with System.Xml.Linq.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Argotic.Syndication {
    public class RssFeed {
        public RssChannel Channel { get; private set; }

        public static RssFeed Create(Uri source) {
            using (var response = WebRequest.Create(source).GetResponse())
            using (var stream = response.GetResponseStream()) {
                var channel = XDocument.Load(stream).Root.Element("channel");
                return new RssFeed { Channel = new RssChannel { Items = channel.Elements("item").Select(RssItem.Parse).ToList() } };
            }
        }
    }

    public class RssChannel {
        public IEnumerable<RssItem> Items { get; internal set; }
    }

    public class RssItem {
        public string Title { get; private set; }
        public string Description { get; private set; }
        public IList<RssEnclosure> Enclosures { get; private set; }

        internal static RssItem Parse(XElement item) {
            return new RssItem {
                Title = (string)item.Element("title") ?? string.Empty,
                Description = (string)item.Element("description"),
                Enclosures = item.Elements("enclosure").Select(e => new RssEnclosure { Url = new Uri((string)e.Attribute("url")), Length = (long?)e.Attribute("length") ?? 0 }).ToList()
            };
        }
    }

    public class RssEnclosure {
        public Uri Url { get; internal set; }
        public long Length { get; internal set; }
    }
}
