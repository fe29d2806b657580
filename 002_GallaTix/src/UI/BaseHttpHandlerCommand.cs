namespace GallaTix.UI
{
    using GallaTix.Extensions;

    using UnitTests;

    /// <summary>
    /// Base class for all <see cref="IHttpHandlerCommand"/> implementations.
    /// </summary>
    public abstract class BaseHttpHandlerCommand : IHttpHandlerCommand, IGallaTixOverridable
    {
        /// <summary>
        /// Gets/sets the <see cref="ILoggingInformationCache"/>. This is just a helper object to
        /// gather probably interesting logging objects. How they're used and if they're used at
        /// all is implementation specific.
        /// </summary>
        public ILoggingInformationCache LoggingInformation { get; set; }
        
        /// <summary>
        /// If one of the classes that implements the <see cref="BaseHttpHandlerCommand"/> should
        /// execute the command <paramref name="command"/>.
        /// </summary>
        /// <param name="command">The requested command.</param>
        /// <returns>True if one of the commands can execute it, false otherwise.</returns>
        public abstract bool CanExecuteCommand(CommandTypes command);

        /// <summary>
        /// Performs the command.
        /// </summary>
        /// <param name="commandData">
        /// The command and all it's parameters.
        /// </param>
        /// <returns>A <see cref="HttpCommandResult"/>.</returns>
        public virtual HttpCommandResult Execute(CommandData commandData)
        {
            // Logs the index name when one is given. LoggingInformation must be set before Execute
            // runs, or this throws.
            if (!string.IsNullOrEmpty(commandData.SearchIndexName))
            {
                this.LoggingInformation.Add(commandData.SearchIndexName);
            }

            return new HttpCommandResult();
        }
    }
}
