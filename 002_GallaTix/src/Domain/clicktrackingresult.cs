/*
 * Pairs a click registration request with a flag telling whether it was valid.
 */
namespace GallaTix.Domain
{
    public class ClickTrackingResult
    {
        public ClickRegistrationRequest Request { get; set; }
        public bool Valid { get; set; }
    }
}
