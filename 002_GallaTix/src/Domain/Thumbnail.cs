namespace GallaTix.Domain
{
    public class Thumbnail
    {
        WebService.Thumbnail wsThumbnail;

        /// <summary>
        /// Reads through to the service object, so it reflects later changes to it; a null wrapped
        /// object throws here.
        /// </summary>
        public byte[] Data { get { return wsThumbnail.image; } }

        public string MimeType { get { return wsThumbnail.mimeType; } }

        private Thumbnail(WebService.Thumbnail t)
        {
            wsThumbnail = t;
        }

        /// <summary>
        /// No thumbnail from the service gives no wrapper, so callers can test for null.
        /// </summary>
        internal static Thumbnail Create(WebService.Thumbnail wsThumbnail)
        {
            return wsThumbnail == null ? null : new Thumbnail(wsThumbnail);
        }
    }
}
