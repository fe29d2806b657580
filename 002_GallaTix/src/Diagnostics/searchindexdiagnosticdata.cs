/*
 * Describes one search index for diagnostics. The constructor uses reflection to read every public
 * instance property of the index configuration into a name-to-text map. GetLiveDiagnostics then
 * runs a live "version" search against the index and writes the response's LastUpdated into that
 * same map. It returns a copy of the map together with the first result's message, so each live
 * call adds to the state kept since construction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Domain;
using GallaTix.Domain.WebService;
using GallaTix.Extensions.Internal;
using GallaTix.Factories;
using SearchResponse = GallaTix.Domain.SearchResponse;

namespace GallaTix.Diagnostics
{
    public class SearchIndexDiagnosticData
    {
        private const string LastUpdatedKey = "LastUpdated";
        
        private GallaTixSearchIndexConfiguration _configuration;
        private Dictionary<string, string> _properties = new Dictionary<string, string>();
        private SearchResponse _searchResponse;

        public string SearchIndexName
        {
            get { return _configuration.Name; }
        }


        public SearchIndexDiagnosticData(GallaTixSearchIndexConfiguration searchIndexConfiguration)
        {
            _configuration = searchIndexConfiguration;
            _properties = new Dictionary<string, string>();
            foreach (var p in searchIndexConfiguration.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var val = p.GetValue(searchIndexConfiguration, null);
                // Null values are stored as "[NULL]". Keys are the property names, so the "Name"
                // entry later selects which index to query.
                _properties.Add(p.Name, val == null ? "[NULL]" : ValueToDiagnosticString(val));
            }
        }

        public LiveSearchIndexDiagnostics GetLiveDiagnostics()
        {
            UpdateRealTimeProperties();
            // Each snapshot gets its own copy of the properties.
            return new LiveSearchIndexDiagnostics(new Dictionary<string, string>(_properties), _searchResponse.Results.First().Message);
        }

        private void UpdateRealTimeProperties()
        {
            _searchResponse = GetSearchResponse();

            AddProperty(LastUpdatedKey, _searchResponse.SearchContext.LastUpdated);
        }

        private void AddProperty(string propertyName, object value)
        {
            if (_properties.ContainsKey(propertyName))
            {
                // Overwrites an existing key, so repeated live calls update LastUpdated instead of
                // failing on a duplicate key.
                _properties[propertyName] = value.ToString();
            }
            else
            {
                _properties.Add(propertyName, value.ToString());
            }
        }

        private SearchResponse GetSearchResponse()
        {
            // Finds the index by the Name text captured from the configuration at construction.
            var searchIndex = SearchIndexFactory.GetSearchIndex(_properties["Name"]);
            var searchRequest = new SearchRequest();
            return searchIndex.Search("version", "gallatix:version", searchRequest);
        }

        private string ValueToDiagnosticString(object value)
        {
            // The non-generic ICollection covers arrays and List<T>, whose items are joined with
            // ", ": [a, b] gives "a, b" and an empty collection gives an empty string. Strings are
            // not ICollection, so they fall through to ToString.
            if (value is ICollection)
            {
                var sb = new StringBuilder();
                var enumerator = (value as ICollection).GetEnumerator();
                while (enumerator.MoveNext())
                {
                    sb.Append(enumerator.Current.ToString());
                    sb.Append(", ");
                }
                if (sb.Length > 0) sb.Remove(sb.Length - 2, 2);
                return sb.ToString();
            }
            return value.ToString();
        }
    }
}
