using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Web;
using GallaTix.Domain.WebService;
using GallaTix.Extensions.Internal;
using GallaTix.Common;
using GallaTix.UI;

namespace GallaTix.Extensions.Default.Internal
{
    /// <summary>
    /// The concrete implementation which consumes the SOAP service.
    /// </summary>
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DefaultGallaTixWebServiceClient : GallaTixClientBase, IGallaTixWebService, IGallaTixOverridable, ILoggable
    {
        /// <summary>
        /// Gets or sets Logger.
        /// </summary>
        public IGallaTixLogger Logger { get; set; }

        /// <summary>
        /// This setting is used only if the client has been using a https connection.
        /// If IgnoreCertificateErrors is true, all certificates (valid or not valid) are accepted.
        /// If IgnoreCertificateErrors is false, only valid certificates are accepted.
        /// Valid is determined by the Microsoft Chain Building Engine used by the .NET framework
        /// </summary>
        public bool IgnoreCertificateErrors
        {
            get { return _ignoreCertificateErrors; }
            set { _ignoreCertificateErrors = value; }
        }

        private bool _ignoreCertificateErrors = false;

        private readonly Stopwatch _stopwatch = new Stopwatch();

        private IGallaTixWebService _channel;

        /// <summary>
        /// The client's channel, or the one SetupContext made in place of a closed or faulted one,
        /// which cannot be opened again.
        /// </summary>
        private new IGallaTixWebService Channel
        {
            get { return _channel ?? base.Channel; }
        }
        
        /// <summary>
        /// Constructor for the DefaultGallaTixWebServiceClient class
        /// </summary>
        /// <param name="config">Configuration for the current client</param>
        public DefaultGallaTixWebServiceClient(GallaTixSearchIndexConfiguration config)
            : base(config)
        {
        }

        /// <summary>
        /// Notify the search index that an item has been updated
        /// </summary>
        /// <param name="request">The doNotifyRequest</param>
        /// <returns>Notification response</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        doNotifyResponse IGallaTixWebService.doNotify(doNotifyRequest request)
        {
            SetupContext();
            StartStopwatch();
            doNotifyResponse response = null;
            try
            {
                response = Channel.doNotify(request);
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
            StopStopwatch("Notify");
            return response;
        }

        /// <summary>
        /// Queries the web service for getting information about the search context configuration
        /// </summary>
        /// <param name="request">The getParamRequest</param>
        /// <returns>Parameter response</returns>
        ParamResponse IGallaTixWebService.GetSearchContext(getParamRequest request)
        {
            try
            {
                SetupContext();
                ParamResponse response = Channel.GetSearchContext(request);
                response.ages = response.ages ?? new Age[] { };
                response.docs = response.docs ?? new DocType[] { };
                response.langs = response.langs ?? new Lang[] { };
                response.cats = response.cats ?? new Category[] { };
                return response;
            }
            catch (EndpointNotFoundException e)
            {
                throw new ApplicationException(string.Format("The GallaTix Webservice uri '{0}' you specified is not valid.", this.Endpoint.Address), e);
            }            
        }

        /// <summary>
        /// Retrieve status information about the search service
        /// </summary>
        /// <param name="request">The PingRequest</param>
        /// <returns>Ping response</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        PingResponse IGallaTixWebService.Ping(PingRequest request)
        {
            SetupContext();
            StartStopwatch();
            PingResponse response = Channel.Ping(request);
            StopStopwatch("Ping");
            return response;
        }

        /// <summary>
        /// Query the web service for information about Hits, Languages, Facets, Best Bets and Spell Suggestions
        /// </summary>
        /// <param name="request">The SearchRequest</param>
        /// <returns>Search response</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        doSearchResponse IGallaTixWebService.Search(doSearchRequest1 request)
        {
            SetupContext();
            StartStopwatch();
            doSearchResponse response = Channel.Search(request);
            StopStopwatch("Search");
            return response;
        }

        private void StopStopwatch(string displayName)
        {
            if (_stopwatch.IsRunning)
            {
                _stopwatch.Stop();
            }

            var prettyType = "ms";
            double elapsed = _stopwatch.ElapsedMilliseconds;
            if (elapsed > 60000)
            {
                prettyType = "m";
                elapsed = _stopwatch.Elapsed.TotalMinutes;

            } else if (elapsed > 1000)
            {
                prettyType = "s";
                elapsed = _stopwatch.Elapsed.TotalSeconds;
            }

            Logger.Debug(string.Format("{0}: Roundtrip = {1} {2}", displayName, elapsed, prettyType));            
        }

        private void StartStopwatch()
        {
            if (_stopwatch.IsRunning)
            {
                _stopwatch.Stop();
            }
            _stopwatch.Reset();
            _stopwatch.Start();
        }

        /// <summary>
        /// Query the web service for information about Hits, Languages, Facets, Best Bets and Spell Suggestions
        /// </summary>
        /// <param name="request">The SearchRequest</param>
        /// <returns>Search response</returns>
        doSearchResponse IGallaTixWebService.Search(doSearchRequest request)
        {
            var requestWrapper = new doSearchRequest1
                                     {
                                         request = request
                                     };
            var result = ((IGallaTixWebService)this).Search(requestWrapper);
            return result;
        }

        /// <summary>
        /// Register a datapoint for a click originating from one of the search results
        /// </summary>
        /// <param name="request">The ClickRegistrationRequest</param>
        /// <returns>Click tracking response</returns>
        doClickResponse IGallaTixWebService.doClick(doClickRequest1 request)
        {
            SetupContext();
            StartStopwatch();
            doClickResponse response = Channel.doClick(request);
            StopStopwatch("ClickTracking");
            return response;
        }

        /// <summary>
        /// Query the web service for auto completions
        /// </summary>
        /// <param name="request">The AutoCompleteRequest</param>
        /// <returns>Auto complete response</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        doQueryCompletionResponse IGallaTixWebService.doQueryCompletion(doQueryCompletionRequest request)
        {
            SetupContext();
            StartStopwatch();
            doQueryCompletionResponse response = Channel.doQueryCompletion(request);
            response.response.jsonResponse = HttpUtility.HtmlDecode(response.response.jsonResponse);
            StopStopwatch("QueryCompletion");
            return response;
        }

        /// <summary>
        /// Query the web service for getting CachedPageResponse instance
        /// </summary>
        /// <param name="request">CachedPageRequest</param>
        /// <returns>CachedPageResponse instance</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        getCachedPageResponse IGallaTixWebService.getCachedPage(getCachedPageRequest1 request)
        {
            SetupContext();
            StartStopwatch();
            getCachedPageResponse response = Channel.getCachedPage(request);
            StopStopwatch("GetCachedPage");
            return response;
        }

        /// <summary>
        /// Query the web service for getting StatsAccess information about the popular queries.
        /// </summary>
        /// <param name="request">getStatsAccessRequest</param>
        /// <returns>StatsAccessResponse instance</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        getStatsAccessResponse IGallaTixWebService.getStatsAccess(getStatsAccessRequest1 request)
        {
            // setup the context
            SetupContext();
            StartStopwatch();
            getStatsAccessResponse response = Channel.getStatsAccess(request);
            StopStopwatch("StatsAccess");
            return response;
        }

        /// <summary>
        /// Register a datapoint for a click originating from one of the search results
        /// </summary>
        /// <param name="request">The ClickRegistrationRequest</param>
        /// <returns>Click tracking response</returns>
        public ClickResponse doClick(doClickRequest request)
        {
            var requestWrapper = new doClickRequest1
                                     {
                                         request = request
                                     };
            var result = ((IGallaTixWebService)this).doClick(requestWrapper);
            return result.ClickResponse;
        }

        /// <summary>
        /// Query the web service for auto completions
        /// </summary>
        /// <param name="request">The AutoCompleteRequest</param>
        /// <returns>Auto complete response</returns>
        public QueryCompletionResponse doQueryCompletion(QueryCompletionRequest request)
        {
            var requestWrapper = new doQueryCompletionRequest
                                     {
                                         request = request
                                     };
            var result = ((IGallaTixWebService)this).doQueryCompletion(requestWrapper);
            return result.response;
        }

        /// <summary>
        /// Query the web service for getting CachedPageResponse instance
        /// </summary>
        /// <param name="request">CachedPageRequest</param>
        /// <returns>CachedPageResponse instance</returns>
        public CachedPageResponse getCachedPage(getCachedPageRequest request)
        {
            var requestWrapper = new getCachedPageRequest1
                                     {
                                         request = request
                                     };
            var result = ((IGallaTixWebService)this).getCachedPage(requestWrapper);
            return result.CachedPageResponse;
        }

        /// <summary>
        /// Query the web service for getting StatsAccess information about the popular queries.
        /// </summary>
        /// <param name="request">getStatsAccessRequest</param>
        /// <returns>StatsAccessResponse instance</returns>
        public StatsAccessResponse getStatsAccess(getStatsAccessRequest request)
        {
            // setup the context
            SetupContext();

            var requestWrapper = new getStatsAccessRequest1
                                     {
                                         request = request
                                     };
            var result = ((IGallaTixWebService)this).getStatsAccess(requestWrapper);
            return result.StatsAccessResponse;
        }

        private void SetupContext()
        {
            RemoteCertificateValidationCallback remoteCertificateValidationCallback = null;
            OperationContext.Current = OperationContext.Current ?? new OperationContext(InnerChannel);
            using (new OperationContextScope(OperationContext.Current))
            {
                var channel = (IClientChannel)Channel;
                if (channel.State == CommunicationState.Closed || channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    _channel = ChannelFactory.CreateChannel();
                    channel = (IClientChannel)_channel;
                    channel.Open(new TimeSpan(0, 0, 10));
                    Logger.Warn(string.Format("the connection was unexpectedly closed. Tcp connection has been reopened.Connection state: {0}", channel.State));
                }

                // ensure we have a callback
                if (remoteCertificateValidationCallback == null)
                {
                    // accept all certificates of this client's endpoint if user wants exceptions to be ignored
                    remoteCertificateValidationCallback = delegate(object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                    {
                        if (sslPolicyErrors == SslPolicyErrors.None)
                        {
                            return true;
                        }
                        return IgnoreCertificateErrors && IsEndpointRequest(s);
                    };
                }

                // register the remote certificate validation callback and ignore certificate errors of this endpoint - if choosen
                ServicePointManager.ServerCertificateValidationCallback = remoteCertificateValidationCallback;
            }
        }

        private bool IsEndpointRequest(object sender)
        {
            var request = sender as HttpWebRequest;
            if (request == null || request.Address == null)
            {
                return false;
            }
            return Uri.Compare(request.Address, Endpoint.Address.Uri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Retrieves information about registered queries within the requested time span.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public doStatisticsResponse doStatistics(doStatisticsRequest request)
        {
           SetupContext();

           // Start the stopwatch
           StartStopwatch();

           // Querying WebService
           var response = Channel.doStatistics(request);

           // Stop the stopwatch
           StopStopwatch("Statistics");

            return response;
        }
    }
}
