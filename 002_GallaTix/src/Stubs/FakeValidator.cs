/*
 * Validator stub: search request validation accepts everything by doing nothing, while click
 * registration validation throws NotImplementedException.
 */
using System;
using GallaTix.Domain;
using GallaTix.Extensions;
using GallaTix.Extensions.Default;

namespace GallaTix.Stubs
{
    class FakeValidator : DefaultGallaTixValidator
    {
        public override void Validate(SearchRequest searchRequest, SearchContext searchContext)
        {
        }

        public override void Validate(ClickRegistrationRequest clickRegistrationRequest)
        {
            throw new NotImplementedException();
        }
    }
}
