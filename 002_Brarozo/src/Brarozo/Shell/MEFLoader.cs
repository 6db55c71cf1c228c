using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using A;
using Brarozo.Shell.Models;
using log4net;
using solreVan.Core;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Generic;
using AppContext = solreVan.Core.AppContext;

namespace Brarozo.Shell
{
    /// <summary>
    ///     Class containing the Managed Extensibility Framework. Loads the
    ///     publisher plugin libraries.
    /// </summary>
    internal class MEFLoader : IPublishingPluginHost
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructor and Initialization

        /// <summary>
        /// Set only after a full load. A missing folder or a duplicate-name error leaves it false,
        /// so Initialize runs again on the next call.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        ///     Class that holds the supported Publishers.
        /// </summary>
        protected IList<IPublisher> _managedPublishers;

        private readonly object _publishersLock = new object();

        public MEFLoader()
        {
        }

        /// <summary>
        ///     Instantiate a catalog providing the given Publishers directory and a FilterDirectoryCatalog.
        /// </summary>
        public void Initialize()
        {
            if (_isLoaded) return;

            _log.Info("Initializing MEF for Publisher Plugins under ......");

            // With no folder there are no publishers: readers get an empty list (the indexer null),
            // and a later Initialize tries the folder again.
            if (!Directory.Exists(AppContext.PublisherPluginsFolder))
            {
                _log.Debug("Folder " + AppContext.PublisherPluginsFolder + " isn't existed.");
                Publishers = new List<IPublisher>();
                return;
            }

            var container = new CompositionContainer(new PublisherFilterDirectoryCatalog(AppContext.PublisherPluginsFolder));

            var exports = new PublisherCompositionExports();
            container.ComposeParts(exports);

            // Sorting by DisplayName makes index 0 the alphabetically first publisher. OrderBy is
            // stable, so ties keep composition order and First() below picks the earliest composed
            // one.
            var orderedPublishers = exports.ComposedPublishers
                .OrderBy(richPublisher => richPublisher.GetMetadata().DisplayName).ToList();

            // Publishers is set, and waiting readers are released, before the duplicate check. For
            // example, plugins named A, B, B give Publishers [A, B] and then 3 > 2 throws, with
            // _isLoaded still false.
            Publishers = new List<IPublisher>(orderedPublishers
                .GroupBy(publisher => publisher.GetMetadata().DisplayName)
                .Select(duplicatedRichPublishers => duplicatedRichPublishers.First()));

            if (orderedPublishers.Count > Publishers.Count)
            {
                throw new PublisherInitializationException("An unexpected publisher instance with duplicated name was detected.");
            }
            _isLoaded = true;
        }

        /// <summary>
        ///     Stores publishers that are exported in the plugins.
        /// </summary>
        private class PublisherCompositionExports
        {
            #region MEF Import Methods

            [ImportMany(typeof (IPublisher))]
            private List<IPublisher> Publishers { get; set; }

            [ImportMany(typeof (IServiceAdapter))]
            private List<IServiceAdapter> Adapters { get; set; }

            #endregion

            #region GetObjects imports

            public IEnumerable<IPublisher> ComposedPublishers
            {
                get
                {
                    // Adapters are wrapped and appended after the direct publishers, and their
                    // display names count toward the duplicate check.
                    var publishersFromComposedParts = new List<IPublisher>(Publishers ?? new List<IPublisher>());
                    if (Adapters != null)
                    {
                        Adapters.ForEach(m => { publishersFromComposedParts.Add(new GenericGuiPublisher(m)); });
                    }
                    return publishersFromComposedParts;
                }
            }

            #endregion
        }

        #endregion

        #region Indexer

        /// <summary>
        ///     Gets a publisher with a specific name.
        /// </summary>
        /// <param name="publisherName">The name of the publisher.</param>
        /// <returns>
        ///     The publisher with the given name, or the first loaded publisher if name is null or empty.
        ///     Returns null if no matching publisher was loaded.
        /// </returns>
        [IndexerName("PublisherNameSetter")]
        public IPublisher this[string publisherName]
        {
            get
            {
                var publishers = Publishers;

                // An empty name returns the first publisher. Only with no publishers loaded does
                // it fall through, and SingleOrDefault then returns null. A named lookup throws if
                // two publishers share that DisplayName.
                if (string.IsNullOrEmpty(publisherName))
                {
                    //No publisher name was given. Return first plugged publishers instance if available.
                    if (publishers.Count > 0)
                    {
                        return publishers[0];
                    }
                }

                //Try finding the matching publisher
                return publishers.SingleOrDefault(publisher => publisher.GetMetadata().DisplayName == publisherName);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Class that holds the supported Publishers.
        /// </summary>
        public IList<IPublisher> Publishers
        {
            get
            {
                // Blocks until the setter publishes a list. The while loop re-checks after each
                // wake-up, so this never returns null.
                lock (_publishersLock)
                {
                    while (_managedPublishers == null) Monitor.Wait(_publishersLock);

                    return _managedPublishers;
                }
            }
            private set
            {
                lock (_publishersLock)
                {
                    _managedPublishers = value;
                    // Wakes every reader waiting in the getter, not just one.
                    Monitor.PulseAll(_publishersLock);
                }
            }
        }

        #endregion

        #region Nested type: FilterDirectoryCatalog

        /// <summary>
        ///     Catalog to filter out only valid publisher assemblies in the plugins folder.
        ///     This class is initialized with the passed folder and filter all assemblies that have IPublisher importations. Only valid publishers
        ///     will be plugged.
        /// </summary>
        private class PublisherFilterDirectoryCatalog : ComposablePartCatalog
        {
            #region Fields

            /// <summary>
            ///     Creates a catalog containing catalogs that filter out non-publisher assemblies inside the given folder .
            /// </summary>
            private readonly AggregateCatalog _pluginsCatalog;

            #endregion

            #region Constructor and Initialization

            /// <summary>
            ///     Constructor.
            /// </summary>
            /// <param name="pluginsFolder">The folder where publishers are stored.</param>
            public PublisherFilterDirectoryCatalog(string pluginsFolder)
            {
                _pluginsCatalog = new AggregateCatalog();
                // Scans all subfolders recursively, so every .dll under the plugins folder is
                // tried.
                var dllsToBeChecked = Directory.EnumerateFiles(pluginsFolder, "*.dll", SearchOption.AllDirectories);
                foreach (var fileName in dllsToBeChecked)
                {
                    try
                    { 
                        // An assembly that fails to load or to enumerate its parts is logged and
                        // skipped, so one bad file does not stop the scan. Assemblies with no
                        // composable parts are not added.
                        var tempCatalog = new AssemblyCatalog(fileName);
                        if (tempCatalog.Parts.ToList().Count > 0)
                            _pluginsCatalog.Catalogs.Add(tempCatalog);
                    }
                    catch  (Exception ex)
                    {
                        _log.Debug("Skip assembly "+ fileName + " because of " + ex.Message);
                    }
                }
            }

            public override IQueryable<ComposablePartDefinition> Parts
            {
                get { return _pluginsCatalog.Parts; }
            }

            #endregion
        }

        #endregion
    }
}
