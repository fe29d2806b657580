namespace GallaTix.UI
{
    public enum CommandTypes
    {
        EmbeddedResource = 1,
        CachedPage = 3,
        ClickRegistration = 4,
        QueryCompletion = 6,
        FileMetaData = 7,
        // The name the CMS integration uses for the file meta data command.
        GetFileMetaInformation = FileMetaData,
        Diagnostics = 8,
        NonCachedJavascript = 9,
        Dashboard = 10,
        /// <summary>
        /// NotSet follows Dashboard, so its value is 11; values 2 and 5 are unnamed.
        /// </summary>
        NotSet
    }
}
