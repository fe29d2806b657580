namespace GallaTix.Extensions
{
    public interface IEPiServerHtmlHelpers
    {
        /// <summary>
        /// Generates the same html as Gallatix stats links but for EPiServer instead of GallaTix
        /// </summary>
        /// <returns></returns>
        string EpiServer_GallaTixStatsLinks();

        /// <summary>
        /// Generates the same html as Gallatix stats links but for EPiServer instead of GallaTix
        /// </summary>
        /// <param name="uiUrl"></param>
        /// <returns></returns>
        string EpiServer_GallaTixStatsLinks(string uiUrl);

        /// <summary>
        /// Paired with an overload that takes an explicit uiUrl.
        /// </summary>
        string EpiServer_GallaTixDashboardLinks();

        string EpiServer_GallaTixDashboardLinks(string uiUrl);

        /// <summary>
        /// Takes the Web Forms page, which ties this helper to System.Web.
        /// </summary>
        string EpiServer_CmsStyleSheetLinks(System.Web.UI.Page page);
    }
}
