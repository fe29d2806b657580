/*
 * Page with no members of its own; all its behavior is inherited from Page.
 */
using System.Web.UI;

namespace GallaTix.EPiServer.Shell
{
    public class GallaTixStatsLoader : Page
    {
    }
}
