/*
 * A value that can produce its encoded string form.
 */
namespace RazorEngine.Text
{
    public interface IEncodedString
    {
        string ToEncodedString();
    }
}
