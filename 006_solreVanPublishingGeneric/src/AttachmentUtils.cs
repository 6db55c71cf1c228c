/*
 * Builds a block of text that lists the attachments marked to be attached as links, so they can be
 * embedded in a submission's text. Only items with AttachAsLink set count, and with none the
 * result is an empty string. Each link is either a new line holding the raw location or, when
 * htmlEncode is set, a URL-encoded HTML anchor to a file URI that shows just the file name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using IOPath = System.IO.Path;

namespace solreVan.Publishing.Generic {
    public static class AttachmentUtils {
        public static string ToEmbeddedLinks( this List<Attachment> attachments, bool htmlEncode = false ) {
            var linkAttachments = attachments.Where( x => x.AttachAsLink ).ToList();
            if (linkAttachments.Count > 0) {
                var sb = new StringBuilder();
                // The format arguments are out of order on purpose: {1}{2}{0} writes two new-line
                // markers before the heading marker.
                sb.AppendFormat( "{1}{2}{0} Embedded links:", Markers.Heading1, Markers.NewLine, Markers.NewLine );
                foreach (var attachment in linkAttachments) {
                    var link = htmlEncode
                                   ? HttpUtility.UrlEncode( "&nbsp;<a href=\"file:///" + attachment.Location + "\">" + IOPath.GetFileName( attachment.Location ) + "</a>" )
                                   : Markers.NewLine + Markers.Heading2 + attachment.Location;
                    sb.Append( link );
                }
                return sb.ToString();
            }
            return string.Empty;
        }
    }
}
