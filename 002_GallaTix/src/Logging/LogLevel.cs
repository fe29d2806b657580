/*
 * Log levels ascending from Off (0) to Fatal (5).
 */
namespace GallaTix.Logging
{
    public enum LogLevel
    {
        Off,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
    }
}
