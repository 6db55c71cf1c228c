/*
 * Exported through MEF as an IPublisher, this class supplies display metadata, checks settings by
 * logging in through JiraAgent while a progress indicator is shown, and publishes by opening a
 * JiraViewModel dialog on the UI thread. Context must be set before Verify or Publish is called,
 * since both use it.
 */
using System.ComponentModel.Composition;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Jira.ViewModels;

namespace solreVan.Publishing.Jira
{
    [Export(typeof(IPublisher))]
    public class JiraPublisher:IPublisher
    {

        public JiraPublisher()
        {
        }

        private IPublishingContext _context;
        public IPublishingContext Context
        {
            get { return this._context; }
            set { this._context = value; }
        }

        public PublisherInfo GetMetadata()
        {
            return new PublisherInfo
            {
                DisplayName = LocalizedRes.PublisherDisplayName,
                SmallIconUri = "pack://application:,,,/solreVan.Publishing.Jira;component/Resources/uploadJirasmall.png",
                LargeIconUri = "pack://application:,,,/solreVan.Publishing.Jira;component/Resources/uploadJirasmall.png",
                HelpUrl = "http://help.example/publishing/video/jira"
            };
        }

        public VerificationResult Verify(PublisherSettings settings)
        {
            try
            {
                // If Login throws, the finally block still hides the indicator and the exception
                // reaches the caller.
                Context.ShowProgressIndicator(Context.Owner, LocalizedRes.CheckingConnectionProgress + this.GetMetadata().DisplayName);
                new JiraAgent(settings).Login();
                // An empty VerificationResult is returned only when Login completes without
                // throwing.
                return new VerificationResult();
            }
            finally
            {
                Context.HideProgressIndicator(Context.Owner);
            }
        }

        public PublishingResult Publish(PublisherSettings settings, PublishingRecord record, AttachmentFunc createAttachments)
        {
            object lockKey = new object();
            PublishingResult result = null;
            // Result stays null unless ShowDialog returns true; the lock on a local object guards
            // both the write inside the UI callback and the final read.
            Context.ExecuteOnUIThread(() =>
                {
                    var vm = new JiraViewModel(Context, this.GetMetadata(), settings, record, createAttachments);
                    lock(lockKey)
                    result = Context.ShowDialog(vm)==true?vm.PublishingResult:null;
                });
            lock (lockKey)
                return result;
        }

    }
}
