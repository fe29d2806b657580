/*
 * Empty subclass of SystemPageBase with no members of its own.
 */
using EPiServer.UI;

namespace GallaTix.EPiServer.Shell
{
    public class GallaTixPageBase : SystemPageBase
    {
    }
}
