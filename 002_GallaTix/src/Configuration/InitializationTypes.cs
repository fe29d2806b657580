namespace GallaTix.Configuration
{
    public enum InitializationTypes
    {
        /// <summary>
        /// NotSet is the zero value, so an unassigned field reads as NotSet.
        /// </summary>
        NotSet,
        EPiServer,
        Code,
        Sitecore,
        // The name the CMS integration's start-up module uses for itself.
        Core = EPiServer
    }
}
