/*
 * Marks a type as carrying a logger that any caller can read or replace.
 */
namespace GallaTix.Common
{
    public interface ILoggable
    {
        IGallaTixLogger Logger { get; set; }
    }
}
