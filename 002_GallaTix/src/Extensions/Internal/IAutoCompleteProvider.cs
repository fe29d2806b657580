namespace GallaTix.Extensions.Internal
{
    public interface IAutoCompleteProvider : IGallaTixOverridable
    {
        /// <summary>
        /// Returns a string, which is what IGallaTixTranslator.ToAutoCompleteResponse produces.
        /// </summary>
        string AutoComplete(string query, string language);
    }
}
