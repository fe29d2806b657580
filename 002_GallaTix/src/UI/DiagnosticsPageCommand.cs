/*
 * Serves the diagnostics page as text/html, rendered by the default HTML helper rather than one
 * chosen by search index.
 */
namespace GallaTix.UI
{
    using GallaTix.Factories;

    /// <summary>
    /// Handles requests for Diagnostics.
    /// </summary>
    internal class DiagnosticsPageCommand : BaseHttpHandlerCommand
    {
        public override HttpCommandResult Execute(CommandData commandData)
        {
            // Keeps the base result, after the base has recorded any index name, and fills in its
            // content type and body.
            var retVal = base.Execute(commandData);
            var xhtmlHelper = HtmlHelperFactory.Get();
            retVal.ContentType = "text/html";
            retVal.StringData = xhtmlHelper.RenderDiagnosticsPage();
            return retVal;
        }

        public override bool CanExecuteCommand(CommandTypes command)
        {
            return CommandTypes.Diagnostics == command;
        }
    }
}
