namespace GallaTix.Extensions
{
    public interface IStatsUrlProvider : IGallaTixOverridable
    {
        /// <summary>
        /// Parameterless, unlike IGallaTixTranslator.ToStatsRequest, which takes a language.
        /// </summary>
        string FetchUrl();
    }
}
