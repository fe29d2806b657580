using GallaTix.Domain;
using GallaTix.Extensions;

namespace GallaTix.UI
{
    /// <summary>
    /// A dispatcher can call CanExecuteCommand on each command and call Execute only on the one
    /// that matches.
    /// </summary>
    public interface IHttpHandlerCommand : IGallaTixOverridable
    {
        /// <summary>
        /// Executes the request
        /// </summary>
        /// <param name="commandData"></param>
        /// <returns>Whether the command was successfully executed</returns>
        HttpCommandResult Execute(CommandData commandData);
        
        /// <summary>
        /// Returns whether the command to be invoked in a request is the same as the one supplied in the parameter
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        bool CanExecuteCommand(CommandTypes command);
    }
}
