/*
 * Runs a publisher's verification of the given settings and returns its VerificationResult
 * unchanged, passing false to the base constructor where the save-as task passes true.
 */
using solreVan.Publishing.Contracts;

namespace Brarozo.Shell.Components.Publisher.Implementation
{
	internal class PublishVerifyTask : A.ExecutionTask<VerificationResult>
	{
		public PublishVerifyTask(IPublisher publisher, PublisherSettings settings)
			: base(publisher, settings, false)
		{
		}

		protected override VerificationResult DoExecute(IPublisher publisher, PublisherSettings settings)
		{
			return publisher.Verify(settings);
		}
	}
}
