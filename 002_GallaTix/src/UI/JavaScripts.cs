/*
 * Script identifiers: jquery is 1, showcache 5; zero matches no member.
 */
namespace GallaTix.UI
{
    public enum JavaScripts
    {
        jquery = 1,
        autocomplete,
        clickregistration,
        gallatix,
        showcache
    }
}
