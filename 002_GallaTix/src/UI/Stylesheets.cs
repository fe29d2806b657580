namespace GallaTix.UI
{
    /// <summary>
    /// Stylesheet identifiers from 1 to 3; zero matches no member.
    /// </summary>
    public enum Stylesheets
    {
        gallatix = 1,
        autocomplete,
        showcache,
    }
}
