using System.ComponentModel.Composition;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Hpqc.ViewModels;

namespace solreVan.Publishing.Hpqc
{
    /// <summary>
    /// Exported through MEF as an IPublisher so the host discovers the Quality Center publisher.
    /// </summary>
    [Export(typeof(IPublisher))]
    public class HpqcPublisher : IPublisher
    {
        /// <summary>
        /// Set by the host before Verify or Publish is called.
        /// </summary>
        public IPublishingContext Context { get; set; }

        public PublisherInfo GetMetadata()
        {
            return new PublisherInfo
            {
                DisplayName = "HP Quality Center",
                SmallIconUri = "pack://application:,,,/solreVan.Publishing.Hpqc;component/Resources/hpqc.png",
                LargeIconUri = "pack://application:,,,/solreVan.Publishing.Hpqc;component/Resources/hpqc.png"
            };
        }

        public VerificationResult Verify(PublisherSettings settings)
        {
            try
            {
                // Hidden again in finally, so a refused sign-in does not leave the indicator up.
                Context.ShowProgressIndicator(Context.Owner, "Connecting to " + GetMetadata().DisplayName);
                new A.HpqcAgent(settings).Authenticate();
                return new VerificationResult();
            }
            finally
            {
                Context.HideProgressIndicator(Context.Owner);
            }
        }

        public PublishingResult Publish(PublisherSettings settings, PublishingRecord record, AttachmentFunc createAttachments)
        {
            var resultLock = new object();
            PublishingResult result = null;
            // The dialog is created and shown on the UI thread; a cancelled dialog gives null.
            Context.ExecuteOnUIThread(() =>
            {
                var viewModel = new HpqcViewModel(Context, GetMetadata(), settings, record, createAttachments);
                lock (resultLock)
                    result = Context.ShowDialog(viewModel) == true ? viewModel.PublishingResult : null;
            });
            lock (resultLock)
                return result;
        }
    }
}
