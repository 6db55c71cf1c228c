/*
 * Turns tracker connection settings kept in an older data contract XML layout into
 * PublisherConnectionSetting objects and joins each with add-on settings from a separate
 * serialized dictionary. The XML is read element by element, and optional fields are filled in
 * when present. Add-on entries are attached by connection name or, failing that, by publisher
 * name. A null result tells the caller that the text is not in this layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Brarozo.Shell.Models;

using solreVan.Core.Utilities;

namespace solreVan
{
    internal static class LegacyConverter
    {
        public static List<PublisherConnectionSetting> ToPublisherConnectionSettings(string trackerAccounts, string trackerAddons)
        {
            // This is a plain case-sensitive substring test, so any text containing "Trackers" is
            // treated as the old layout. trackerAccounts must not be null, since Contains is
            // called on it.
            if (trackerAccounts.Contains("Trackers"))
            {
                var addonDictionary = new Dictionary<string, IDictionary<string, string>>();
                // Blank add-on text, or text that TryToObject cannot read, leaves every connection
                // without add-on settings. The dictionary is rebuilt because the failed call's out
                // value replaces it.
                if (string.IsNullOrWhiteSpace(trackerAddons) ||
                    !MappingUtils.TryToObject(trackerAddons, out addonDictionary))
                {
                    addonDictionary = new Dictionary<string, IDictionary<string, string>>();
                }

                var xml = XDocument.Parse(trackerAccounts, LoadOptions.PreserveWhitespace);
                var publisherConnections = new List<PublisherConnectionSetting>();
                // Each Trackers element in the data contract namespace becomes one connection.
                // TrackerName, AccountUrl, AccountUsername and AccountPassword are required: if
                // one is missing, Element returns null and reading Value throws.
                xml.Descendants(XName.Get("Trackers", "http://schemas.datacontract.org/2004/07/solreVan.Common.Settings")).Each(e =>
                {
                    var item = new PublisherConnectionSetting
                    {
                        PublisherName = e.Element(XName.Get("TrackerName", "http://schemas.datacontract.org/2004/07/solreVan.Common.Settings")).Value,
                        Url = e.Element(XName.Get("AccountUrl", "http://schemas.datacontract.org/2004/07/solreVan.Common.Settings")).Value,
                        UserName = e.Element(XName.Get("AccountUsername", "http://schemas.datacontract.org/2004/07/solreVan.Common.Settings")).Value,
                        EncryptedPassword = e.Element(XName.Get("AccountPassword", "http://schemas.datacontract.org/2004/07/solreVan.Common.Settings")).Value
                    };

                    var tmp = e.Element(XName.Get("AccountName", "http://schemas.datacontract.org/2004/07/solreVan.Common.Settings"));
                    if (tmp != null)
                    {
                        item.ConnectionName = tmp.Value;
                    }
                    else
                    {
                        // With no AccountName the name is derived, e.g. TrackerName "Tracker1"
                        // gives "Tracker1 Defaults".
                        item.ConnectionName = string.Format("{0} Defaults", item.PublisherName);
                    }

                    tmp = e.Element(XName.Get("IsDefault", "http://schemas.datacontract.org/2004/07/solreVan.Common.Settings"));
                    if (tmp != null)
                    {
                        item.IsDefault = bool.Parse(tmp.Value);
                    }

                    tmp = e.Element(XName.Get("Icon", "http://schemas.datacontract.org/2004/07/solreVan.Common.Settings"));
                    if (tmp != null)
                    {
                        item.IconUri = tmp.Value;
                    }

                    publisherConnections.Add(item);
                });

                // An entry keyed by connection name wins, and return skips the publisher-name
                // lookup. For example, connection "Tracker1 Defaults" with no entry of its own
                // takes the entry keyed "Tracker1", if there is one. Each match is copied, so
                // connections never share one dictionary.
                publisherConnections.Each(x =>
                {
                    if (!string.IsNullOrEmpty(x.ConnectionName))
                    {
                        if (addonDictionary.ContainsKey(x.ConnectionName))
                        {
                            x.AddonSettings = new Dictionary<string, string>(addonDictionary[x.ConnectionName]);
                            return;
                        }
                    }

                    if (!string.IsNullOrEmpty(x.PublisherName))
                    {
                        if (addonDictionary.ContainsKey(x.PublisherName))
                        {
                            x.AddonSettings = new Dictionary<string, string>(addonDictionary[x.PublisherName]);
                        }
                    }
                });

                return publisherConnections;
            }

            return null;
        }
    }
}
