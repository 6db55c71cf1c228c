/*
 * Lists three attachment handling choices; values count up from zero.
 */
namespace solreVan.Publishing.Generic
{
    public enum AttachmentOptionEnum
    {
        AttachToTracker,
        EmbedLinkOnly,
        EmbedDropboxLinkOnly
    }
}
