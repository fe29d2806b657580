/*
 * Supplies user-specified language files as a string-to-string dictionary.
 */
using System.Collections.Generic;

namespace GallaTix.Extensions
{
    public interface ILocalizerLoader : IGallaTixOverridable
    {
        IDictionary<string, string> GetUserSpecifiedLanguageFiles();
    }
}
