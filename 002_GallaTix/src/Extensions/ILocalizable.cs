/*
 * Overridable localizer with a settable culture; Get looks up a key, optionally for a given
 * language.
 */
using System.Globalization;

namespace GallaTix.Extensions
{
    public interface ILocalizable : IGallaTixOverridable
    {
        CultureInfo CultureInfo { get; set; }
        string Get(string key, string language);
        string Get(string key);
    }
}
