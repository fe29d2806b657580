/*
 * Click registration stub that reports every click as valid and echoes the given request back in
 * the result, recording nothing.
 */
using GallaTix.Domain;
using GallaTix.Extensions;

namespace GallaTix.Stubs
{
    class TestClickRegistrationProvider : IClickRegistrationProvider, IGallaTixOverridable
    {
        #region IClickRegistrationProvider Members

        public ClickTrackingResult RegisterClick(ClickRegistrationRequest clickRegistrationRequest)
        {
            return new ClickTrackingResult { Valid = true, Request = clickRegistrationRequest };
        }

        #endregion
    }
}
