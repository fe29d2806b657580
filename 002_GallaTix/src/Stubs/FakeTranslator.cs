/*
 * Test double for the translator. It builds the default translator from a test session, a
 * localizer reading files through TestLoader, an empty index configuration and NoPluginVersion. It
 * then replaces the search and search-context conversions with ones that return new empty objects
 * and ignore their arguments. The nested FakeWebService answers ping, search, click, completion,
 * cached page and stats access calls with new empty responses. Its Name, its configuration, and
 * its notify, search-context and statistics calls throw NotImplementedException.
 */
using System;
using System.Web;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Domain;
using GallaTix.Extensions;
using GallaTix.Extensions.Default;
using GallaTix.Extensions.Default.Internal;
using GallaTix.Extensions.Internal;


namespace GallaTix.Stubs
{
    class FakeTranslator : DefaultGallaTixTranslator
    {
        /// <summary>
        /// The localizer is backed by TestLoader, so language files are looked up in the
        /// gallatix\localization folder that TestLoader resolves; the configuration is a new
        /// default instance.
        /// </summary>
        public FakeTranslator() :
            base(new TestUserSession(new DefaultGallaTixLoggedInUser()), new DefaultLocalizer(new TestLoader()), new GallaTix.Extensions.Internal.GallaTixSearchIndexConfiguration(), new NoPluginVersion())
        {
        }

        /// <summary>
        /// Any click registration path through this translator throws, so tests using it must not
        /// register clicks.
        /// </summary>
        public override Domain.WebService.doClickRequest1 ToClickRegistrationRequest(ClickRegistrationRequest clickRegistrationRequest)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns an empty request whatever configuration and language are given.
        /// </summary>
        public override Domain.WebService.getParamRequest ToSearchContextRequest(SearchContextConfiguration searchContextConfiguration, string language)
        {
            return new Domain.WebService.getParamRequest();
        }

        /// <summary>
        /// The web service response and language are ignored; callers always get a new empty
        /// SearchContext.
        /// </summary>
        public override SearchContext ToSearchContextResponse(Domain.WebService.ParamResponse webServiceResponse, string language)
        {
            return new SearchContext();
        }

        /// <summary>
        /// None of the arguments reach the returned request, so tests cannot check query mapping
        /// through this translator.
        /// </summary>
        public override Domain.WebService.doSearchRequest ToSearchRequest(string userQuery, SearchRequest searchRequest, SearchContext searchContext,
                                                                  System.Globalization.CultureInfo cultureInfo, IFacetConfiguration facetConfiguration)
        {
            return new Domain.WebService.doSearchRequest();
        }

        /// <summary>
        /// Reading or setting Name or GallaTixSearchIndexConfiguration throws, so code that touches
        /// either on the service fails when given this fake.
        /// </summary>
        public class FakeWebService : IGallaTixWebService, IGallaTixOverridable
        {
            public string Name
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public GallaTix.Extensions.Internal.GallaTixSearchIndexConfiguration GallaTixSearchIndexConfiguration
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public Domain.WebService.doNotifyResponse doNotify(Domain.WebService.doNotifyRequest request)
            {
                throw new NotImplementedException();
            }

            public Domain.WebService.ParamResponse GetSearchContext(Domain.WebService.getParamRequest request)
            {
                throw new NotImplementedException();
            }

            #region IGallaTixWebService Members

            public Domain.WebService.PingResponse Ping(Domain.WebService.PingRequest request)
            {
                return new Domain.WebService.PingResponse();
            }

            /// <summary>
            /// Both Search overloads return a new empty response, whichever request type is passed.
            /// </summary>
            public Domain.WebService.doSearchResponse Search(Domain.WebService.doSearchRequest1 request)
            {
                return new Domain.WebService.doSearchResponse();
            }

            public Domain.WebService.doSearchResponse Search(Domain.WebService.doSearchRequest request)
            {
                return new Domain.WebService.doSearchResponse();
            }

            public Domain.WebService.doClickResponse doClick(Domain.WebService.doClickRequest1 request)
            {
                return new Domain.WebService.doClickResponse();
            }

            public Domain.WebService.doQueryCompletionResponse doQueryCompletion(Domain.WebService.doQueryCompletionRequest request)
            {
                return new Domain.WebService.doQueryCompletionResponse();
            }

            public Domain.WebService.getCachedPageResponse getCachedPage(Domain.WebService.getCachedPageRequest1 request)
            {
                return new Domain.WebService.getCachedPageResponse();
            }

            public Domain.WebService.getStatsAccessResponse getStatsAccess(Domain.WebService.getStatsAccessRequest1 request)
            {
                return new Domain.WebService.getStatsAccessResponse();
            }

            /// <summary>
            /// Unlike the other interface members in this region, statistics calls throw.
            /// </summary>
            public Domain.WebService.doStatisticsResponse doStatistics(Domain.WebService.doStatisticsRequest request)
            {
                throw new NotImplementedException();
            }

            #endregion
        }
    }
}
