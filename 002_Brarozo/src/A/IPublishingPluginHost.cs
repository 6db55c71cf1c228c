using System.Collections.Generic;
using solreVan.Publishing.Contracts;

namespace A
{
    /// <summary>
    /// The publisher plug-in host (MEFLoader): loads the plug-ins and hands out the publishers,
    /// sorted by name.
    /// </summary>
    internal interface IPublishingPluginHost
    {
        void Initialize();

        IList<IPublisher> Publishers { get; }

        /// <summary>
        /// The publisher of that name; the first one for an empty name.
        /// </summary>
        IPublisher this[string publisherName] { get; }
    }
}
