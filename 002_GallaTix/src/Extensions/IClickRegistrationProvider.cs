using GallaTix.Domain;

namespace GallaTix.Extensions
{
    /// <summary>
    /// Interface for a custom made class that supplies an alternative way to send 
    /// click-registrations to GallaTix Search Engine
    /// </summary>
    public interface IClickRegistrationProvider : IGallaTixOverridable
    {
        /// <summary>
        /// The alternative actual mechanism for sending the click-registration request to GallaTix Search Engine
        /// </summary>
        /// <param name="clickRegistrationRequest"></param>
        /// <returns>Result for reporting back to the user</returns>
        ClickTrackingResult RegisterClick(ClickRegistrationRequest clickRegistrationRequest);
    }
}
