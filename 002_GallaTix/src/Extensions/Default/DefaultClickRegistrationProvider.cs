/*
 * Registers a click by validating the domain request, translating it to a web service request,
 * calling doClick and translating the reply back. The original request is passed to the reply
 * translation so the result can draw on both.
 */
using GallaTix.Domain;

namespace GallaTix.Extensions.Default
{
    public class DefaultClickRegistrationProvider : IClickRegistrationProvider, IGallaTixOverridable
    {
        private readonly IGallaTixTranslator translator;
        private readonly IGallaTixValidator validator;
        private readonly IGallaTixWebService webService;

        public DefaultClickRegistrationProvider(IGallaTixWebService webService, IGallaTixValidator validator, IGallaTixTranslator translator)
        {
            this.webService = webService;
            this.validator = validator;
            this.translator = translator;
        }
        
        public ClickTrackingResult RegisterClick(ClickRegistrationRequest clickRegistrationRequest)
        {
            // Any validation exception propagates before the web service is called.
            validator.Validate(clickRegistrationRequest);

            var request = translator.ToClickRegistrationRequest(clickRegistrationRequest);
            var response = webService.doClick(request);

            return translator.ToClickRegistrationResponse(response, clickRegistrationRequest);
        }
    }
}
