namespace GallaTix.Extensions
{
    /// <summary>
    /// Inherited by IHtmlHelpers, so implementations must provide these members too.
    /// </summary>
    public interface SitecoreHtmlHelpers
    {
        /// <summary>
        /// Generates the same html as Gallatix stats links but for Sitecore instead of GallaTix
        /// </summary>
        /// <returns></returns>
        string Sitecore_GallaTixStatsLinks();
    }
}
