/*
 * Gathers configuration facts for diagnostics: per-index data built from index configurations, one
 * line of text naming the default services, and version information taken from the IoC container.
 * AddSearchIndex must run for an index before GetSearchIndex can find it by name.
 */
using System.Collections.Generic;
using System.Linq;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Extensions.Internal;

namespace GallaTix.Diagnostics
{
    public class ConfigurationDiagnostic : IConfigurationDiagnostic
    {
        /// <summary>
        /// GetSearchIndices returns this list itself, so callers share it and can change it.
        /// </summary>
        private List<SearchIndexDiagnosticData> _searchIndices;
        private string _defaultServices;

        public ConfigurationDiagnostic()
        {
            _searchIndices = new List<SearchIndexDiagnosticData>();
        }

        public List<SearchIndexDiagnosticData> GetSearchIndices()
        {
            return _searchIndices;
        }

        public SearchIndexDiagnosticData GetSearchIndex(string searchIndexName)
        {
            // The name match is ordinal and case-sensitive, and First throws
            // InvalidOperationException when no index was added under that name.
            return _searchIndices.First(x => x.SearchIndexName.Equals(searchIndexName));
        }

        public void AddSearchIndex(GallaTixSearchIndexConfiguration config)
        {
            _searchIndices.Add(new SearchIndexDiagnosticData(config));
        }

        public string GetDefaultServices()
        {
            return _defaultServices;
        }

        public void SetDefaultServices(List<GallaTixServiceOverride> defaultServices)
        {
            // Joins each service's ToString with ", ". The list [A, B] becomes "A, B, ", then the
            // last separator is cut to give "A, B". An empty list gives an empty string.
            var services = string.Empty;
            defaultServices.ForEach(x => services += string.Format("{0}, ", x.ToString()));
            if(services.Length > 0)
                services = services.Remove(services.LastIndexOf(", "));
            _defaultServices = services;
        }

        public VersionInformation GetVersionInformation()
        {
            return IoC.Container.Resolve<VersionInformation>();
        }
    }
}
