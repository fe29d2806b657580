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

        internal static Thumbnail Create(WebService.Thumbnail wsThumbnail)
        {
            return new Thumbnail(wsThumbnail);
        }
    }
}
