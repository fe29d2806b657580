/*
 * A plain data holder for one click to register: mode, hit position, session, URL and whether the
 * click was non-interactive.
 */
namespace GallaTix.Domain
{
    public class ClickRegistrationRequest
    {
        public ClickRegistrationTypes Mode { get; set; }
        public int Position { get; set; }
        public string Session { get; set; }
        public string Url { get; set; }
        public bool NoneInteractive { get; set; }

        public int ResponseId { get; internal set; }
    }
}
