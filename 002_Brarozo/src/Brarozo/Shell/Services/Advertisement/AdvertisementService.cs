/*
 * Picks a random advertisement from a list read from an XML resource embedded in the running
 * assembly. GetAd fills the shared static list on its first call and returns a random entry from
 * then on. Each Ad takes its image and link from the attributes of an Ad element directly under
 * the document root.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Brarozo.Shell.Services.Advertisement
{
    internal class Ad
    {
        public string Image { get; set; }

        public string Link { get; set; }
    }

    internal class AdvertisementService : IAdvertisementService
    {
        static readonly Random random = new Random();

        public Ad GetAd()
        {
            if (ads == null)
                ads = GetAllAdvertisements();

            // random.Next(Count) gives an index from 0 to Count-1, so with 3 ads it is 0, 1 or 2;
            // an empty list gives Next(0) = 0, and the indexer then throws.
            return ads[random.Next(ads.Count)];
        }

        /// <summary>
        /// This list is shared by every instance and stays null until the first GetAd call loads
        /// it.
        /// </summary>
        static IList<Ad> ads;

        private static List<Ad> GetAllAdvertisements()
        {
            const string AD_RESOURCE_NAME = "Brarozo.Shell.Resources.Ads.xml";

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(AD_RESOURCE_NAME))
            {
                using (var reader = new StreamReader(stream))
                {
                    XDocument doc = XDocument.Load(reader);

                    // Only direct children named Ad are read; an Ad element without an Image or
                    // Link attribute makes Attribute return null, and reading .Value then throws.
                    return doc.Root.Elements(XName.Get("Ad"))
                    .Select(e => new Ad { Image = e.Attribute(XName.Get("Image")).Value, Link = e.Attribute(XName.Get("Link")).Value })
                    .ToList();
                }
            }
        }
    }
}
