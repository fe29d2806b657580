using GallaTix.Configuration;

namespace GallaTix.Extensions
{
    /// <summary>
    /// Also an IGlobalService, like the logger, user session and logged-in user.
    /// </summary>
    public interface IGallaTixInitialized : IGallaTixOverridable, IGlobalService
    {
        /// <summary>
        /// A method that takes no paramaters and is expected to 
        /// contain all required code for proper initialization of 
        /// the web service.
        /// </summary>
        void Execute();
    }
}
