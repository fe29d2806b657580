/*
 * Adds one "GallaTix" entry under the global menu path "/global/gallatix", linking to
 * GallaTixPage.aspx below the assembly resource provider's absolute UI URL.
 */
using System.Collections.Generic;
using EPiServer.Shell.Navigation;
using System.Web;

namespace GallaTix.EPiServer.Shell
{
    [MenuProvider]
    public class GallaTixShell : IMenuProvider
    {
        public IEnumerable<MenuItem> GetMenuItems()
        {
            string url = string.Format("{0}/GallaTix_Resource/GallaTixPage.aspx", VirtualPathUtility.ToAbsolute(SingleAssemblyInitPlugin.AssemblyResourceProvider.UiUrl));

            yield return new UrlMenuItem("GallaTix", "/global/gallatix", url);
        }
    }
}
