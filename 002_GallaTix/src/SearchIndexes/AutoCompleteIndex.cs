/*
 * Forwards each autocomplete query and language to the provider given at construction; the
 * constructor is internal, so only this assembly creates instances.
 */
using GallaTix.Extensions.Internal;

namespace GallaTix.SearchIndexes
{
    public class AutoCompleteIndex
    {
        private readonly IAutoCompleteProvider _autoCompleteProvider;

        internal AutoCompleteIndex(IAutoCompleteProvider autoCompleteProvider)
        {
            _autoCompleteProvider = autoCompleteProvider;
        }

        public string AutoComplete(string query, string language)
        {
            return _autoCompleteProvider.AutoComplete(query, language);
        }

    }
}
