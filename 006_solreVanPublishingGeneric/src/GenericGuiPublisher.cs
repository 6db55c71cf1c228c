/*
 * Implements IPublisher by passing metadata and verification to an IServiceAdapter and running
 * publishing through a modal dialog. Context must be assigned before Verify or Publish is called.
 * Verify shows a progress indicator around the adapter call and hides it even when the call
 * throws. Publish builds a BasicPublishingViewModel on the UI thread, shows it, and hands back
 * whatever PublishingResult the view model holds once ShowDialog returns.
 */
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;

namespace solreVan.Publishing.Generic {
    public sealed class GenericGuiPublisher : IPublisher {
        private readonly IServiceAdapter _serviceAdapter;

        public GenericGuiPublisher( IServiceAdapter serviceAdapter ) {
            _serviceAdapter = serviceAdapter;
        }

        public IPublishingContext Context { get; set; }

        public PublisherInfo GetMetadata() {
            return _serviceAdapter.GetMetadata();
        }

        public VerificationResult Verify( PublisherSettings settings ) {
            Context.ShowProgressIndicator( Context.Owner, "Connecting to " + GetMetadata().DisplayName );
            try {
                return _serviceAdapter.Verify( settings );
            } finally {
                Context.HideProgressIndicator( Context.Owner );
            }
        }

        public PublishingResult Publish( PublisherSettings settings, PublishingRecord record, AttachmentFunc createAttachments ) {
            var resultLock = new object();
            PublishingResult result = null;

            // The delegate writes result and the caller reads it afterwards; the shared lock keeps
            // that write and read ordered, and result stays null if the delegate never assigns it.
            Context.ExecuteOnUIThread(() => {
                var vm = new BasicPublishingViewModel( Context, GetMetadata(), settings, record, createAttachments, _serviceAdapter );
                Context.ShowDialog( vm );

                // Collect a result
                lock ( resultLock ) {
                    result = vm.PublishingResult;
                }
            } );

            lock ( resultLock ) {
                return result;
            }
        }
    }
}
