namespace solreVan.Publishing.Contracts
{
    /// <summary>
    /// A publisher plug-in. The shell sets Context before it calls Verify or Publish.
    /// </summary>
    public interface IPublisher
    {
        IPublishingContext Context { get; set; }

        PublisherInfo GetMetadata();

        VerificationResult Verify(PublisherSettings settings);

        PublishingResult Publish(PublisherSettings settings, PublishingRecord record, AttachmentFunc createAttachments);
    }
}
