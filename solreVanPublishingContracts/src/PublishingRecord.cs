/*
 * Plain data passed between the shell and publishers: the record text handed to Publish, the
 * identifier and link Publish returns, and the message Verify returns.
 */
namespace solreVan.Publishing.Contracts
{
    /// <summary>
    /// The document being published, as text that may hold Markers.
    /// </summary>
    public class PublishingRecord
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string TraceSteps { get; set; }
        public string EnvironmentInformation { get; set; }
        public string Summary { get; set; }
    }

    public class PublishingResult
    {
        public string RecordId { get; set; }
        public string RecordUrl { get; set; }
    }

    public class VerificationResult
    {
        public string Message { get; set; }
    }
}
