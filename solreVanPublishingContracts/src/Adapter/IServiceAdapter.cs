using System.Collections.Generic;

namespace solreVan.Publishing.Contracts.Adapter
{
    /// <summary>
    /// A tracker served through the generic publishing dialog: the shell wraps every exported
    /// adapter in a GenericGuiPublisher.
    /// </summary>
    public interface IServiceAdapter
    {
        PublisherInfo GetMetadata();

        List<Field> GetIndependentFields(PublisherSettings settings);

        List<Field> GetDependentFields(PublisherSettings settings, string parentFieldName, string parentFieldValue);

        VerificationResult Verify(PublisherSettings settings);

        PublishingResult Publish(PublisherSettings settings, PublishingRecord record, IDictionary<string, string[]> fieldsValues, List<Attachment> attachments);
    }
}
