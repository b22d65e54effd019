// NetSparkleUpdater stand-in: a small local replacement for the update-download library the client names
// (not obtainable here), written from the client's calls only. This file: reading an appcast and filtering
// its items by channel.
//
// Appcast format (both ends of it live in this repository: this reader and the stand-in's feed folder):
//   <rss><channel>
//     <item>
//       <version>2.1.0</version> <channel>update</channel>  (channel optional)
//       <enclosure url="relative-or-absolute" length="bytes" signature="Base64 Ed25519 signature of the file" />
//     </item> ...
//   </channel></rss>
using System.Xml.Linq;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.AppCastHandlers
{
    /// <summary>Keeps the items whose channel is one of <see cref="ChannelSearchNames"/>.</summary>
    public sealed class ChannelAppCastFilter : IAppCastFilter
    {
        private readonly ILogger? logger;

        public ChannelAppCastFilter(ILogger? logger)
        {
            this.logger = logger;
        }

        /// <summary>Channel names kept (case-insensitive).</summary>
        public List<string> ChannelSearchNames { get; set; } = [];

        /// <summary>Whether an item with no channel is kept.</summary>
        public bool KeepItemsWithNoChannelInfo { get; set; } = true;

        public IEnumerable<AppCastItem> GetFilteredAppCastItems(IEnumerable<AppCastItem> items)
        {
            foreach (AppCastItem item in items)
            {
                bool keep = string.IsNullOrWhiteSpace(item.Channel)
                    ? KeepItemsWithNoChannelInfo
                    : ChannelSearchNames.Any(name => string.Equals(name, item.Channel.Trim(), StringComparison.OrdinalIgnoreCase));

                if (keep)
                    yield return item;
                else
                    logger?.PrintMessage("Item {0} dropped: channel {1} not searched", item.Version ?? "?", item.Channel ?? "");
            }
        }
    }

    /// <summary>Reads appcasts and holds the filter applied to their items.</summary>
    public sealed class AppCastHelper
    {
        public IAppCastFilter? AppCastFilter { get; set; }

        /// <summary>Parses an appcast; enclosure links are resolved against <paramref name="appcastUri"/>.</summary>
        public List<AppCastItem> Parse(string xml, Uri appcastUri)
        {
            XElement root = XElement.Parse(xml);
            List<AppCastItem> items = [];

            foreach (XElement item in root.Descendants("item"))
            {
                XElement? enclosure = item.Element("enclosure");
                string? url = enclosure?.Attribute("url")?.Value;

                items.Add(new AppCastItem
                {
                    Version = item.Element("version")?.Value?.Trim(),
                    Channel = item.Element("channel")?.Value,
                    DownloadLink = string.IsNullOrWhiteSpace(url) ? null : new Uri(appcastUri, url).ToString(),
                    DownloadSignature = enclosure?.Attribute("signature")?.Value,
                    UpdateSize = long.TryParse(enclosure?.Attribute("length")?.Value, out long length) ? length : 0,
                });
            }

            return AppCastFilter is null ? items : AppCastFilter.GetFilteredAppCastItems(items).ToList();
        }
    }
}
