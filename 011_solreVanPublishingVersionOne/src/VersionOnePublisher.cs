/*
 * Plugs VersionOne into the host publishing framework through a MEF export of IPublisher. The host
 * assigns Context, then calls Verify to test settings and Publish to run the VersionOne view model
 * as a dialog. Both rely on Context being set, since it is used without a null check. Verify
 * builds a fresh VersionOneConnector on every call. Publish hands back the view model's result
 * only when the dialog closes with true.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Generic;
using solreVan.Publishing.VersionOne.Models;
using solreVan.Publishing.VersionOne.ViewModels;
using solreVan.Publishing.VersionOne.Views;

#endregion

namespace solreVan.Publishing.VersionOne
{
    [Export(typeof(IPublisher))]
    internal class VersionOnePublisher : IPublisher
    {
        #region Member Variables

        IPublishingContext context;

        #endregion

        #region Constructors

        public VersionOnePublisher()
        {
        }

        #endregion

        #region IPublisher Members

        public IPublishingContext Context
        {
            get { return context; }
            set { context = value; }
        }

        public PublisherInfo GetMetadata()
        {
            // Display name, icon and help locations shown by the host; the icons are pack URIs
            // into this assembly's Resources folder.
            return new PublisherInfo
                       {
                           DisplayName = "VersionOne",
                           SmallIconUri = "pack://application:,,,/solreVan.Publishing.VersionOne;component/Resources/16x16-Favicon.png",
                           LargeIconUri = "pack://application:,,,/solreVan.Publishing.VersionOne;component/Resources/48X48-Favicon.png",
                           HelpUrl = "http://business.versionone.net/electronic-version-one-quality-assurance-software-development-bug-tracking/solrevan"
                       };
        }

        public VerificationResult Verify(PublisherSettings settings)
        {
            try
            {
                // The indicator is hidden in finally, so it goes away whether verification
                // succeeds or throws; exceptions from the connector still reach the caller.
                Context.ShowProgressIndicator(Context.Owner, "Connecting to " + GetMetadata().DisplayName);
                VersionOneConnector connector = new VersionOneConnector(settings);
                connector.Verify();
                // An empty result signals success; failures are reported only by exception.
                return new VerificationResult();
            }
            finally
            {
                Context.HideProgressIndicator(Context.Owner);
            }
        }

        public PublishingResult Publish(
            PublisherSettings settings,
            PublishingRecord record,
            AttachmentFunc createAttachments)
        {
            // We want to execute our VMs on the UI thread, hence the lock
            object spinLock = new object();
            PublishingResult result = null;
            // The view model is created inside the delegate, so it is constructed on the UI thread
            // together with its dialog.
            Context.ExecuteOnUIThread(delegate
                                          {
                                              VersionOneViewModel vm =
                                                  new VersionOneViewModel(
                                                      Context,
                                                      GetMetadata(),
                                                      settings,
                                                      record,
                                                      createAttachments);

                                              // Lock the spinner so the outer thread can safely check the result
                                              lock (spinLock)
                                              {
                                                  // Any dialog result other than true, including null,
                                                  // leaves result null.
                                                  result = Context.ShowDialog(vm) == true ? vm.PublishingResult : null;
                                              }
                                          });

            // Take the lock before reading the result set on the UI thread
            bool lockTaken = false;
            try
            {
                // Takes the same lock the delegate holds while assigning result, so the read
                // cannot interleave with that assignment. lockTaken makes Exit run only if Enter
                // actually acquired the lock.
                Monitor.Enter(spinLock, ref lockTaken);
                return result;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(spinLock);
            }
        }

        #endregion
    }
}
