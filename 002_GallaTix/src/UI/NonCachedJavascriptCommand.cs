/*
 * Builds a script from the XHTML helper of the requested index and language, and returns it as
 * text/javascript. The method name picks the script. "gallatix" gives the search script,
 * optionally bound to given search box and button selectors, and "sessionid" gives a session id
 * update script.
 */
using GallaTix.Factories;
using System.Globalization;


namespace GallaTix.UI
{
    public class NonCachedJavascriptCommand : BaseHttpHandlerCommand
    {
        public override HttpCommandResult Execute(CommandData commandData)
        {
            var result = base.Execute(commandData);

            var renderedJs = string.Empty;
            // SearchLanguage names the culture; a null value makes the CultureInfo constructor
            // throw.
            var htmlHelper = HtmlHelperFactory.Get<XHtmlHelpers>(commandData.SearchIndexName, new CultureInfo(commandData.SearchLanguage)) as XHtmlHelpers;
            switch (commandData.NonCachedJsMethodName)
            {
                case ("gallatix"):
                    // Selectors are used only when both are present; with either one missing, the
                    // script is rendered from the index name alone.
                    if (string.IsNullOrEmpty(commandData.SearchBoxSelector) || string.IsNullOrEmpty(commandData.SearchButtonSelector))
                    {
                        renderedJs = htmlHelper.RenderJS(commandData.SearchIndexName);
                    }
                    else
                    {
                        renderedJs = htmlHelper.RenderJS(commandData.SearchIndexName, commandData.SearchBoxSelector, commandData.SearchButtonSelector);
                    }
                    break;
                case ("sessionid"):
                    renderedJs = htmlHelper.RenderUpdateSessionIdJS();
                    break;
            }

            // Any other method name still returns a text/javascript result, with an empty body.
            result.ContentType = "text/javascript";
            result.StringData = renderedJs;
            return result;
        }

        public override bool CanExecuteCommand(CommandTypes command)
        {
            return command == CommandTypes.NonCachedJavascript;
        }
    }
}
