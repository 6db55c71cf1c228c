using System.Collections.Generic;

namespace solreVan.Publishing.Contracts
{
    /// <summary>
    /// One connection's settings. AdditionalSettingsValues holds each publisher's own stored
    /// values (XML strings), keyed as the publisher chooses.
    /// </summary>
    public class PublisherSettings
    {
        public string ConnectionName { get; set; }
        public string Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int TimeoutInMillis { get; set; }
        public int PageSize { get; set; }
        public Dictionary<string, string> CustomSettingsFieldsValues { get; set; }
        public Dictionary<string, string> AdditionalSettingsValues { get; set; }
    }
}
