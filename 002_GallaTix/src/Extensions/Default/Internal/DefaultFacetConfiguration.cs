using System;
using System.Collections.Generic;
using System.Linq;
using GallaTix.Common;
using System.Configuration;
using GallaTix.Configuration;
using GallaTix.Domain;
using GallaTix.Domain.WebService;
using GallaTix.Extensions.Internal;
using GallaTix.Factories;

namespace GallaTix.Extensions.Default.Internal
{
    /// <summary>
    /// Offers default behavior of fetching the SearchContext and describing the SS SearchParameters 
    /// used in searching Facets. Can be extended to involve more advanced logic of limiting to specific 
    /// single choice facets based on the query, and configuring SearchParameters on multiple requests.
    /// </summary>
    public class DefaultFacetConfiguration : IFacetConfiguration, IGallaTixOverridable
    {       
        private readonly GallaTixSearchIndexConfiguration _config;
        private bool _hasInitialized;
        private List<SearchParameter> searchParameters = new List<SearchParameter>();

        //We store the fetched search contexts so we dont need to re-fetch them. 
        internal static Dictionary<string, SearchContext> InitializedHistory
        {
            get { return _initializedHistory; }
            set { _initializedHistory = value; }
        }

        private static Dictionary<string, SearchContext> _initializedHistory = new Dictionary<string, SearchContext>();

        /// <summary>
        /// Configuration class to describe aspects of GallaTix, provided by the default implementation 
        /// GallaTixSearchIndexConfiguration.
        /// </summary>
        public GallaTixSearchIndexConfiguration Config { get; set; }

        /// <summary>
        /// Getter of the Facets / SearchContext from GallaTix based on the configured name.
        /// </summary>
        public ISearchContextProvider SearchContextProvider { get; set; }

        /// <summary>
        /// Constructor for the DefaultFacetConfiguration. Sets the configuration and the search context provider.
        /// </summary>
        /// <param name="config">The GallaTix Search Index to configure (e.g. Global SS)</param>
        /// <param name="searchContextProvider"></param>
        public DefaultFacetConfiguration(GallaTixSearchIndexConfiguration config, ISearchContextProvider searchContextProvider)
        {
            Config = config;
            SearchContextProvider = searchContextProvider;
            
        }

        /// <summary>
        /// Initialize the default settings of counting algorithm, tab, intersection, multiple choice facets, per GallaTix Search Index (several search indices are supported).
        /// </summary>
        /// <param name="searchContexts"></param>
        public void Initialize(params SearchContext[] searchContexts)
        {
            // Runs once per instance; later calls, including those passing a different search
            // context, keep the first result.
            if (_hasInitialized)
            {
                return;
            }
            var searchContext = GetSearchContext(searchContexts);
            

            CountingAlgorithm = Config.CountingAlgorithm;
            TabFacet = GetTabFacets(Config.TabFacets, searchContext);                        

            IntersectionFacets = GetFacets(Config.IntersectionFacets, Config.FacetSeparator,searchContext);
            MultipleChoiceFacets = GetFacets(Config.MultipleChoiceFacets, Config.FacetSeparator, searchContext);            
            var tabs = new List<Facet>();
            if (TabFacet != null)
            {
                tabs.Add(TabFacet);                
            }
            // Gives each facet exactly one role: tab first, then intersection, then multiple
            // choice.
            MultipleChoiceFacets = MultipleChoiceFacets.Except(IntersectionFacets).Except(tabs).ToList();
            IntersectionFacets = IntersectionFacets.Except(tabs).ToList();            
            
            // Validation runs after the overlap is removed, so a facet that became a tab is not
            // rejected for being a non-category.
            CheckConfiguration();

            // The enum's numeric value is sent, e.g. a member with value 2 becomes "2".
            searchParameters.Add(new SearchParameter { key = "countingAlgorithm", value = ((int)CountingAlgorithm).ToString() });
            AddSearchParameters("tabFacets", tabs);
            AddSearchParameters("intersectionFacets", IntersectionFacets);
            AddSearchParameters("multipleChoiceFacets", MultipleChoiceFacets);

            _hasInitialized = true;            
        }

        /// <summary>
        /// Get a search context either from the input parameter SearchContext, from memory,
        /// or fetch it by requesting a english SC.
        /// </summary>
        /// <param name="searchContexts">
        /// It can occur from a call to facets.GetMore GetAll, GetMoreIntersect or GetAllIntersect that
        /// SC is provided as parameter.
        /// 
        /// </param>
        /// <returns></returns>
        private SearchContext GetSearchContext(SearchContext[] searchContexts)
        {
            SearchContext searchContext;
            // A context passed by the caller takes priority over the cached one and replaces it in
            // the shared history.
            if (searchContexts.Any())
            {
                //use  from argument                
                searchContext = searchContexts.First();
            }
            else
            {
                SearchContext initialized;
                lock (InitializedHistory)
                    InitializedHistory.TryGetValue(Config.Name, out initialized);
                if (initialized != null)
                {
                    searchContext = initialized;
                }
                else
                {
                    // A fresh fetch always uses English; only facet ids and keys are needed here,
                    // not labels.
                    var language = "en";
                    searchContext = SearchContextProvider.Fetch(language);
                    SearchContextFactory.Set(Config.Name, language, searchContext);
                }


            }

            lock (InitializedHistory)
            if (!InitializedHistory.ContainsKey(Config.Name))
            {                

                InitializedHistory.Add(Config.Name, searchContext);
                
            }
            else
            {
                InitializedHistory[Config.Name] = searchContext;                
            }
            return searchContext;
        }

        /// <summary>
        /// Check that only categories are configured as intersect or multiple choice
        /// </summary>
        private void CheckConfiguration()
        {
            // Throws, stopping initialization, so a misconfigured index fails on first use instead
            // of sending invalid parameters.
            var multipleChoiceOrIntersect = IntersectionFacets.Concat(MultipleChoiceFacets);
            var nonCategoryFacets = multipleChoiceOrIntersect.Where(f => f.Type != FacetTypes.Category);

            if (nonCategoryFacets.Count() > 0)
            {
                var keys = nonCategoryFacets.Select(key => key.Key);
                throw new Exception(string.Format("Only facets of type 'Category' can be intersection or multiple choice factes. \nThe following facets must be single choice: {0}", string.Join(",", keys.ToArray())));
            }            
        }

        /// <summary>
        /// Set the UI type for each facet in the current response; tabs, intersect, multi select or single select.
        /// </summary>
        /// <param name="searchContext"></param>
        /// <returns></returns>
        public void SetFacetUiTypes(SearchContext searchContext)
        {
            // Passes the response's context, so on a fresh instance the roles are built from the
            // facets that will be labelled.
            Initialize(searchContext);
            foreach (var facet in searchContext.Facets)
            {
                if (TabFacet !=null && TabFacet.Id == facet.Id)
                {
                    facet.UiType = FacetUIType.Tabs;
                    continue;
                }
                if (IntersectionFacets.Any(f => f.Id == facet.Id))
                {
                    facet.UiType = FacetUIType.Intersect;
                    continue;
                }
                if (MultipleChoiceFacets.Any(f => f.Id == facet.Id))
                {
                    facet.UiType = FacetUIType.MultiSelect;
                    continue;
                }
                
                facet.UiType = FacetUIType.SingleSelect;
                
            }
        }


        private void AddSearchParameters(string paramkey, IEnumerable<Facet> facets)
        {
            // An empty group adds no parameter, so the service never receives an empty id list.
            if (facets.Count() > 0)
            {
            // Ids are comma-joined, e.g. facets 3 and 7 give "3,7".
            var facetIds = string.Join(",", facets.Select(t => t.Id.ToString()).ToArray());
            searchParameters.Add(new SearchParameter { key = paramkey, value = facetIds });                
            }
            
        }

        private List<Facet> GetFacets(string facetKeysString, char separator, SearchContext searchContext)
        {
            // Null becomes "", which splits into a single empty key; that matches no facet, so the
            // result is an empty list.
            if (string.IsNullOrEmpty(facetKeysString))
            {
                facetKeysString = "";
            }
            var keysArray = facetKeysString.Split(separator);

            IEnumerable<string> facetkeys = keysArray.Select(k => k.Trim());

            // Only the first unknown key is logged; any others are ignored silently.
            var nonexistingKey = facetkeys.FirstOrDefault(x => !searchContext.Facets.Select(y => y.Key).Contains(x));
            if (!string.IsNullOrEmpty(nonexistingKey))
            {
                Logger.Instance.Warn(string.Format("The following facet does not exist: {0}", nonexistingKey));
            }
            // Results follow search context order, not configured order, and unknown keys are
            // dropped.
            return searchContext.Facets.FindAll(x => facetkeys.Contains(x.Key));
        }

        private Facet GetTabFacets(bool usetabs, SearchContext searchContext)
        {
            // Only the first facet with a value whose InternalID is 126 becomes the tab facet.
            if (!usetabs) { return null; }           
            return            
                searchContext.Facets.FirstOrDefault(
                    f =>
                    f.Values.Count() > 0 &&
                    f.Values.ToList().Exists(fv => fv.InternalID == (int)UI.HtmlHelper.LegacyFacetValueIds.EntireWebSite));
        }

        public CountingAlgorithmTypes CountingAlgorithm { get; private set; }
        public Facet TabFacet { get; private set; }
        public List<Facet> IntersectionFacets { get; private set; }
        public List<Facet> MultipleChoiceFacets { get; private set; }
        public List<SearchParameter> SearchParameters
        {
            get
            {
                // Builds the parameters on first read using the cached or fetched context.
                Initialize();
                return searchParameters;
            }
        }
    }
}
