using solreVan.Publishing.Contracts;

namespace Brarozo.Shell.Components.Publisher.Implementation
{
	internal class PublishVerifyTask : PublishSingleConnectionTaskBase<VerificationResult>
	{
		public PublishVerifyTask(IPublisher publisher, PublisherSettings settings)
			: base(publisher, settings, false)
		{
		}

		/// <summary>
		/// Only delegates to the publisher; unlike the save-as task, stored settings are not
		/// upgraded first.
		/// </summary>
		protected override VerificationResult PublishingAction(IPublisher publisher, PublisherSettings settings)
		{
			return publisher.Verify(settings);
		}
	}
}
