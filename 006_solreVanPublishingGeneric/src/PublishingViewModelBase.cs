/*
 * Base Caliburn screen for a publishing dialog. It keeps the constructor inputs behind a lock,
 * gathers attachments, reports errors and opens help. Derived classes supply
 * SubmitDefectCoroutine, which Submit runs with OnError as the error callback and which is
 * expected to set PublishingResult. With the AttachToTracker option, the Attachments getter builds
 * the output files from ExportAttachmentsFunc, which is called once and then reused, while
 * ManageAttachments edits copies in a child dialog and commits them only on confirmation. The
 * attached window refuses to close while it is disabled.
 */
using Caliburn.PresentationFramework.Screens;
using Caliburn.PresentationFramework.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using log4net;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;

using Attachment = solreVan.Publishing.Contracts.Adapter.Attachment;
using IOPath = System.IO.Path;
using Screen = Caliburn.PresentationFramework.Screens.Screen;

namespace solreVan.Publishing.Generic {
    public abstract class PublishingViewModelBase : Screen, IDisposable {
        private static readonly ILog Logger = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        /// <summary>
        /// Guards the backing fields of the public properties below; the lock covers only reading
        /// and writing the references, not the objects they point to.
        /// </summary>
        private readonly object _door = new object();
        /// <summary>
        /// Ensures ExportAttachmentsFunc is called at most once per instance once it has finished
        /// successfully.
        /// </summary>
        private bool _originalAttachmentLoaded;
        /// <summary>
        /// OriginalAttachments holds the exported files, solreVanOutputFiles the output files that
        /// are submitted, and AdditionalFiles those the user adds.
        /// </summary>
        protected ObservableCollection<Attachment> OriginalAttachments = new ObservableCollection<Attachment>();
        protected ObservableCollection<Attachment> solreVanOutputFiles = new ObservableCollection<Attachment>();
        protected ObservableCollection<Attachment> AdditionalFiles = new ObservableCollection<Attachment>();
        protected Window View;
        protected AttachmentOptionEnum AttachmentOption;

        private IPublishingContext _context;
        private PublisherSettings _publisherSettings;
        private PublishingRecord _publishingRecord;
        private AttachmentFunc _exportAttachmentsFunc;
        private PublisherInfo _publisherInfo;
        private PublishingResult _publishingResult;

        protected PublishingViewModelBase( IPublishingContext context, PublisherInfo publisherInfo, PublisherSettings settings, PublishingRecord publishingRecord, AttachmentFunc exportAttachmentsFunc ) {
            Context = context;
            PublisherInfo = publisherInfo;
            PublisherSettings = settings;
            PublishingRecord = publishingRecord;
            ExportAttachmentsFunc = exportAttachmentsFunc;
            solreVanOutputFiles = new ObservableCollection<Attachment>();
            AdditionalFiles = new ObservableCollection<Attachment>();
            // The default option makes the first read of Attachments call the export function.
            AttachmentOption = AttachmentOptionEnum.AttachToTracker;
        }

        protected override void OnViewAttached( object view, object context ) {
            base.OnViewAttached( view, context );

            // Returns early for NotFoundView, so View stays null and no Closing handler is
            // attached.
            if (view is NotFoundView) {
                return;
            }

            var window = view as Window;
            if (window != null) {
                View = window;
                // Dispose removes this handler again.
                View.Closing += OnAttachedViewClosing;
            }
        }

        private void OnAttachedViewClosing( object sender, CancelEventArgs e ) {
            // Cancels any close attempt while IsEnabled is false.
            e.Cancel = !View.IsEnabled;
        }

        /// <summary>
        /// Run by Submit through Executor; any failure goes to OnError.
        /// </summary>
        public abstract IEnumerable<Caliburn.PresentationFramework.RoutedMessaging.IResult> SubmitDefectCoroutine();

        #region Disposable
        public virtual void Dispose() {
            if (View != null) {
                View.Closing -= OnAttachedViewClosing;
                View = null;
            }
        }
        #endregion

        public IPublishingContext Context {
            get {
                lock ( _door ) {
                    return _context;
                }
            }
            private set {
                lock ( _door ) {
                    _context = value;
                }
            }
        }

        public PublisherSettings PublisherSettings {
            get {
                lock ( _door ) {
                    return _publisherSettings;
                }
            }
            private set {
                lock ( _door ) {
                    _publisherSettings = value;
                }
            }
        }

        public PublishingRecord PublishingRecord {
            get {
                lock ( _door ) {
                    return _publishingRecord;
                }
            }
            private set {
                lock ( _door ) {
                    _publishingRecord = value;
                }
            }
        }

        public AttachmentFunc ExportAttachmentsFunc {
            get {
                lock ( _door ) {
                    return _exportAttachmentsFunc;
                }
            }
            private set {
                lock ( _door ) {
                    _exportAttachmentsFunc = value;
                }
            }
        }

        public PublisherInfo PublisherInfo {
            get {
                lock ( _door ) {
                    return _publisherInfo;
                }
            }
            private set {
                lock ( _door ) {
                    _publisherInfo = value;
                }
            }
        }

        /// <summary>
        /// GenericGuiPublisher reads this after the dialog closes; only derived classes can set it.
        /// </summary>
        public PublishingResult PublishingResult {
            get {
                lock ( _door ) {
                    return _publishingResult;
                }
            }
            protected set {
                lock ( _door ) {
                    _publishingResult = value;
                }
            }
        }

        /// <summary>
        /// Each read under AttachToTracker replaces solreVanOutputFiles with a fresh copy of
        /// OriginalAttachments; other options keep the current output files. The result is a new
        /// list with output files first, so 2 exported and 1 added file give 3 items.
        /// </summary>
        protected List<Attachment> Attachments {
            get {
                if (AttachmentOption == AttachmentOptionEnum.AttachToTracker) {
                    LoadOriginalAttachments();
                    solreVanOutputFiles = new ObservableCollection<Attachment>( OriginalAttachments.ToList() );
                }
                return solreVanOutputFiles.Concat( AdditionalFiles ).ToList();
            }
        }

        public virtual void Submit() {
            Executor.Execute( SubmitDefectCoroutine(), OnError, null, null );
        }

        public virtual void Cancel() {
            TryClose( false );
        }

        public virtual void OnError( Exception exception ) {
            // The indicator is hidden first, so the dialog is released whichever branch follows.
            Context.HideProgressIndicator( View );
            // Out-of-memory failures get a fixed message and are not logged.
            if (exception is OutOfMemoryException) {
                Context.Error( "There is not enough memory to process. This is probably because the submission data is too big." );
            } else {
                // Check if the exception is Webexception and WebResponse contains status HttpStatusCode.ProxyAuthenticationRequired
                if (exception.InnerException is WebException) {
                    // Only the inner exception is checked; a 407 proxy response opens the proxy
                    // login screen and returns without logging or an error message.
                    var response = (exception.InnerException as WebException).Response;
                    if (response is HttpWebResponse) {
                        var httpResponse = response as HttpWebResponse;
                        if (httpResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) {
                            Context.ShowProxyAuthenticationScreen();
                            return;
                        }
                    }
                }
                Logger.Error( exception );
                Context.Error( exception.Message );
            }
        }

        public virtual void ManageAttachments() {
            // The child dialog works on copies; output files are copied only for the two
            // embed-link options, because under AttachToTracker they are rebuilt from the export
            // anyway.
            var vm = new ManageAttachmentsViewModel( Context, PublishingRecord.Title, PublisherInfo.LargeIconUri, AttachmentOption, ExportAttachmentsFunc );
            if (AttachmentOption == AttachmentOptionEnum.EmbedLinkOnly || AttachmentOption == AttachmentOptionEnum.EmbedDropboxLinkOnly) {
                solreVanOutputFiles.Each( attachment => vm.solreVanOutputFiles.Add( new Attachment( attachment ) ) );
            }
            AdditionalFiles.Each( attachment => vm.AdditionalFiles.Add( new Attachment( attachment ) ) );

            // A null or false result counts as cancelled and leaves every list and the option
            // unchanged.
            bool? result = Context.ShowDialog( vm );
            if (result.HasValue && result.Value) {
                AttachmentOption = vm.AttachmentOption;
                // Output files are replaced only for the embed-link options, while additional
                // files are always replaced by the dialog's copies.
                if (vm.AttachmentOption == AttachmentOptionEnum.EmbedLinkOnly || vm.AttachmentOption == AttachmentOptionEnum.EmbedDropboxLinkOnly) {
                    solreVanOutputFiles.Clear();
                    vm.solreVanOutputFiles.Each( attachment => solreVanOutputFiles.Add( new Attachment( attachment ) ) );
                }
                AdditionalFiles.Clear();
                vm.AdditionalFiles.Each( attachment => AdditionalFiles.Add( new Attachment( attachment ) ) );
            }
        }

        private void LoadOriginalAttachments() {
            if (!_originalAttachmentLoaded) {
                // The export function is called with three nulls, and each returned path becomes a
                // non-link attachment whose Location is that path.
                foreach (string file in ExportAttachmentsFunc( null, null, null )) {
                    OriginalAttachments.Add( new Attachment( file ) { AttachAsLink = false, Location = file } );
                }
                // Set after the loop, so if the export throws, the next read of Attachments calls
                // it again.
                _originalAttachmentLoaded = true;
            }
        }

        public bool CanShowHelp {
            // Mirrors the guard at the start of ShowHelp.
            get { return PublisherInfo != null && !String.IsNullOrEmpty( PublisherInfo.HelpUrl ); }
        }

        public virtual void ShowHelp() {
            if (PublisherInfo != null && !String.IsNullOrEmpty( PublisherInfo.HelpUrl )) {
                // HelpUrl counts as a web address if it matches either pattern: one that starts
                // with http, https or ftp followed by "://", or one that starts directly with a
                // host ending in a two- or three-letter suffix. A value with neither, such as
                // "topics/publishing", is treated as a help topic.
                bool isStringHelpUrlNotAUrl = !Regex.IsMatch( PublisherInfo.HelpUrl, "^(http|https|ftp)\\://[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*[^\\.\\,\\)\\(\\s]$" )
                                              && !Regex.IsMatch( PublisherInfo.HelpUrl, "^[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*[^\\.\\,\\)\\(\\s]$" );

                //A help URL that is not a web address names a topic in the help file next to the binaries
                if (isStringHelpUrlNotAUrl) {
                    //Open the help file.
                    var helpFilePath = IOPath.Combine( AppDomain.CurrentDomain.BaseDirectory, "Help.chm" );
                    // A missing help file is reported through Context instead of throwing.
                    if (!File.Exists( helpFilePath )) {
                        Context.Error( "Help file not found. Please reinstall solreVan." );
                    } else {
                        Help.ShowHelp( null, helpFilePath, HelpNavigator.Topic, PublisherInfo.HelpUrl );
                    }
                }
                else {
                    try {
                        // Hands the address to the shell's default handler; any failure is caught
                        // and shown as an error.
                        Process.Start( new ProcessStartInfo( PublisherInfo.HelpUrl ) );
                    } catch {
                        Context.Error( "Cannot open " + PublisherInfo.HelpUrl + ". This is probably because your machine does not have a default web browser." );
                    }
                }
            }
        }
    }
}
