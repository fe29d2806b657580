/*
 * Builds encoded strings from either a string or an object.
 */
namespace RazorEngine.Text
{
    public interface IEncodedStringFactory
    {
        IEncodedString CreateEncodedString(string value);
        IEncodedString CreateEncodedString(object value);
    }
}
