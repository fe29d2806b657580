/*
 * Returns the cached-page HTML from the XHtmlHelpers for the command's search index, after the
 * base call records that index name in LoggingInformation.
 */
namespace GallaTix.UI
{
    using GallaTix.Factories;

    class CachedPageCommand : BaseHttpHandlerCommand
    {
        public override HttpCommandResult Execute(CommandData commandData)
        {
            base.Execute(commandData);
            var html = HtmlHelperFactory.Get<XHtmlHelpers>(commandData.SearchIndexName).CachedPage();
            return new HttpCommandResult { StringData = html };
        }

        public override bool CanExecuteCommand(CommandTypes command)
        {
            return CommandTypes.CachedPage == command;
        }
    }
}
