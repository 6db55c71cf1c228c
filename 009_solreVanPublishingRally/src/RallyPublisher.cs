/*
 * Exposes a Rally publisher to a MEF host through its IPublisher export. The host must assign
 * Context before calling Verify or Publish, since both use it for progress display, UI-thread
 * dispatch and dialogs. Verify checks the settings by creating a RallyServiceAdapter and logging
 * in. Publish shows a RallyViewModel dialog built from the same metadata, settings and record, and
 * passes back its result.
 */
using System.ComponentModel.Composition;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Rally.ViewModels;

namespace solreVan.Publishing.Rally
{
    [Export(typeof(IPublisher))]
    public class RallyPublisher:IPublisher
    {
        public IPublishingContext Context { get; set; }

        public PublisherInfo GetMetadata()
        {
            return new PublisherInfo
                       {
                           DisplayName = "Rally",
                           SmallIconUri = "/solreVan.Publishing.Rally;component/Views/icon.jpeg",
                           LargeIconUri = "/solreVan.Publishing.Rally;component/Views/logo.png",
                           HelpUrl = "42a_SubmitDefecttoRally.htm"
                       };
        }

        public VerificationResult Verify(PublisherSettings settings)
        {
            // The finally hides the progress indicator even when Login throws; the exception still
            // reaches the caller, and a successful login returns a default VerificationResult.
            try
            {
                Context.ShowProgressIndicator(Context.Owner, "Connecting to "+GetMetadata().DisplayName);

                var adapter = new RallyServiceAdapter(settings);
                adapter.Login();

                return new VerificationResult();
            }
            finally
            {
                Context.HideProgressIndicator(Context.Owner);
            }
        }

        public PublishingResult Publish(PublisherSettings settings, PublishingRecord record,AttachmentFunc createAttachments)
        {
            var resultLock = new object();
            PublishingResult result = null;

            Context.ExecuteOnUIThread(() =>
                                          {
                                              var viewmodel = new RallyViewModel(
                                                  Context, GetMetadata(), settings, record, createAttachments);

                                              // The lock guards result, which is written in this
                                              // delegate and read by the caller below, possibly on
                                              // different threads.
                                              lock (resultLock)
                                              {
                                                  // ShowDialog returns a nullable bool, so both false
                                                  // and null give a null result.
                                                  if (Context.ShowDialog(viewmodel) == true)
                                                      result = viewmodel.PublishingResult;
                                                  else
                                                      result = null;
                                              }
                                          });

            lock (resultLock)
            {
                return result;
            }
        }
    }
}
