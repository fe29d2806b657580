/*
 * Builds a search context for a language from two parallel web service calls, one for that
 * language and one for English. The facet keys of the English context are then copied onto the
 * requested one. The two responses and any worker exception live in instance fields that the
 * thread pool callbacks write and Fetch reads after both events are signalled. Calls on one
 * instance therefore share those fields.
 */
using System.Collections.Generic;
using GallaTix.Domain;
using GallaTix.Domain.WebService;
using GallaTix.Extensions.Internal;
using GallaTix.Factories;
using System.Threading;
using System.Linq;
using GallaTix.Common;
using System;
using System.ServiceModel.Security;
using System.Security;

namespace GallaTix.Extensions.Default
{
    /// <summary>
    /// Provides a searchcontext through a webservice call
    /// </summary>
    public class DefaultSearchContextProvider : ISearchContextProvider, IGallaTixOverridable
    {
        /// <summary>
        /// English is the key language: its facets supply the keys for the requested language.
        /// </summary>
        private const string ENGLISH = "en";
        private readonly SearchContextConfiguration _searchContextConfiguration;
        private readonly IGallaTixTranslator _translator;
        private readonly IGallaTixWebService _webService;
        private readonly IGallaTixWebService _keyWebService;
        private ParamResponse _response;
        private ParamResponse _keyResponse;

        public DefaultSearchContextProvider(IGallaTixTranslator translator, IGallaTixWebService webService, IGallaTixWebService keyWebService,
                                            SearchContextConfiguration searchContextConfiguration)
        {
            _translator = translator;
            _webService = webService;
            _keyWebService = keyWebService;
            _searchContextConfiguration = searchContextConfiguration;
        }

        /// <summary>
        /// Counts refetches across the recursive Fetch calls. It is reset to 0 only on the path
        /// that returns a context, so an exception leaves it at its current value.
        /// </summary>
        int fetchCounter;
        /// <summary>
        /// Fetches the context in the requested language and an English key context in parallel,
        /// then copies facet keys from the English one. If their LastUpdated differ, it refetches,
        /// at most twice in one fetch, and returns the refetched context.
        /// </summary>
        public SearchContext Fetch(string language)
        {
            FetchContextsWithThreading(language);

            var searchContext = _translator.ToSearchContextResponse(_response, language);
            var keySearchContext = _translator.ToSearchContextResponse(_keyResponse, ENGLISH);

            // Trace: the counter is 0 and the dates differ, so it becomes 1 and Fetch runs again.
            // A second mismatch makes it 2 and fetches again. On the third pass 2 < 2 fails, so
            // the mismatched contexts are used as they are.
            if (searchContext.LastUpdated != keySearchContext.LastUpdated && fetchCounter < 2)
            {
                fetchCounter++;
                return this.Fetch(language);
            }
            fetchCounter = 0;
            // Runs only after the final fetch, so the keys come from the same pair of responses
            // that produced the returned context.
            Domain.Facet.SetFacetKeys(searchContext.Facets, keySearchContext.Facets);
            return searchContext;
        }

        private void FetchContextsWithThreading(string language)
        {
            var searchContextRequest = _translator.ToSearchContextRequest(_searchContextConfiguration, language);
            var searchContextRequestKey = _translator.ToSearchContextRequest(_searchContextConfiguration, ENGLISH);

            // Cleared before each run so an exception from an earlier fetch does not fail this
            // one.
            _exception = null;
            QueueThreads(searchContextRequestKey, searchContextRequest);

            // A WCF message security failure becomes a SecurityException about index credentials.
            // Any other worker exception is wrapped in a plain Exception. In both cases the
            // original is the inner exception.
            if (_exception is MessageSecurityException)
                throw new SecurityException("the search index does not have a valid user name and password associated to it. Please update your GallaTix index configuration.", _exception);
            if (_exception != null)
                throw new Exception("Exception occurred in background worker that gets the SearchContext.", _exception);
        }

        private void QueueThreads(getParamRequest searchContextRequestKey, getParamRequest searchContextRequest)
        {
            List<ManualResetEvent> resetEvents = new List<ManualResetEvent>();

            var fetchDone = new ManualResetEvent(false);
            resetEvents.Add(fetchDone);

            var keyFetchDone = new ManualResetEvent(false);
            resetEvents.Add(keyFetchDone);

            // Each work item signals its event after its fetch method returns. Those methods catch
            // every exception, so the events are set even when a call throws.
            ThreadPool.QueueUserWorkItem(
                args =>
                    {
                        FetchKeyResponse(args);
                        keyFetchDone.Set();
                    },
                searchContextRequestKey);


            ThreadPool.QueueUserWorkItem(
                args =>
                    {
                        FetchResponse(args);
                        fetchDone.Set();
                    },
                searchContextRequest);

            // Blocks the calling thread until both fetches have finished, then disposes the
            // events, which are not used again.
            resetEvents.ToList().ForEach(x => x.WaitOne());
            resetEvents.ForEach(x => x.Dispose());
        }

        private bool _keyFetchCompleted = false;
        private void FetchKeyResponse(object arg)
        {
            try
            {
                try
                {
                    _keyResponse = _keyWebService.GetSearchContext(arg as getParamRequest);
                }
                catch (Exception e)
                {
                    _exception = e;
                }
            }
            finally
            {
                _keyFetchCompleted = true;
            }
        }

        private bool _fetchCompleted = false;
        private Exception _exception;
        private void FetchResponse(object arg)
        {
            try
            {
                try
                {
                    _response = _webService.GetSearchContext(arg as getParamRequest);
                }
                catch (Exception e)
                {
                    _exception = e;
                }
            }
            finally
            {
                _fetchCompleted = true;
            }
        }
    }
}
