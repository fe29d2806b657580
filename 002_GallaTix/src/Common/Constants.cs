/*
 * Holds a version number and the list of language codes accepted for the UI.
 */
using System.Collections.Generic;

namespace GallaTix.Common
{
    internal static class Constants
    {
        internal const int VERSION = 8;

        internal static List<string> AvailableUIlanguages = new List<string> 
            { "se", "sv", "en", "da", "no" };
    }
}
