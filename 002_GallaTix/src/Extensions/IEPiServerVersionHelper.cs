/*
 * Overridable helper that builds a CSS link string for a web forms Page.
 */
namespace GallaTix.Extensions
{
    public interface IEPiServerVersionHelper : IGallaTixOverridable
    {
        string CreateEPiServerCssLinks(System.Web.UI.Page page);
    }
}
