/*
 * Answers query completion requests with the JSON text that the completion provider returns for
 * the query and search language.
 */
using GallaTix.Extensions.Internal;

namespace GallaTix.UI
{
    public class QueryCompletionCommand : BaseHttpHandlerCommand
    {
        private readonly IAutoCompleteProvider _autoCompleteProvider;

        public QueryCompletionCommand(IAutoCompleteProvider autoCompleteProvider)
        {
            _autoCompleteProvider = autoCompleteProvider;
        }

        public override HttpCommandResult Execute(CommandData commandData)
        {
            // The base result is not used; a new result is returned with only a content type and a
            // body.
            base.Execute(commandData);
            string response = _autoCompleteProvider.AutoComplete(commandData.Query, commandData.SearchLanguage);

            return new HttpCommandResult
            {
                ContentType = "application/json",
                StringData = response
            };
        }

        public override bool CanExecuteCommand(CommandTypes command)
        {
            return command == CommandTypes.QueryCompletion;
        }
    }
}
