/*
 * Builds a fixed SearchContext for tests on each Fetch and ignores the UI language. The context
 * has two sort orders, fixed dates, an unexpired state and three facets: language, category and
 * file format. Their values carry synthetic hit counts. Every call creates new objects, so a
 * caller may change the returned context without affecting later calls.
 */
using System;
using System.Collections.Generic;
using GallaTix.Domain;
using GallaTix.Extensions;

namespace GallaTix.Stubs
{
    public class TestSearchContextProvider : ISearchContextProvider, IGallaTixOverridable
    {
        public SearchContext Fetch(string uiLanguage)
        {
            var searchContext = new SearchContext
                                    {
                                        SortOrders = GenerateAvailableSortingTypes(),
                                        DateOfOldestIndexedItem = GenerateEarliestIndexedDocument(),
                                        Expired = false,
                                        Facets = GenerateFacets(),
                                        LastUpdated = GenerateLastUpdated(),
                                    };

            return searchContext;
        }

        /// <summary>
        /// Fixed date, so tests can compare LastUpdated against a known value.
        /// </summary>
        private DateTime GenerateLastUpdated()
        {
            return new DateTime(2011, 3, 16);
        }

        private DateTime GenerateLastIndexDocument()
        {
            return new DateTime(2011, 3, 15);
        }

        /// <summary>
        /// Facet Ids come from facetId++, giving language 1, category 2 and doctype 3. Each value's
        /// NumberOfHits is its position within its facet, starting at 0, so the first value of
        /// every facet reports 0 hits.
        /// </summary>
        private List<Facet> GenerateFacets()
        {
            var result = new List<Facet>();

            int facetId = 1;
            int facetValueId = 1;

            var languageFacet = new Facet();
            languageFacet.Id = facetId++;
            languageFacet.Key = "language";
            languageFacet.Text = "Language";
            languageFacet.Type = FacetTypes.Language;
            int i = 0;
            var languageFacetValues = new List<FacetValue>();
            var languageIDs = new List<FacetValue>();
            // These template values supply the InternalIDs 1 to 4 that the loop copies into fresh
            // values linked to the language facet.
            languageIDs.Add(new FacetValue { Key = "se", InternalID = 1});
            languageIDs.Add(new FacetValue { Key = "dk", InternalID = 2});
            languageIDs.Add(new FacetValue { Key = "no", InternalID = 3});
            languageIDs.Add(new FacetValue { Key = "de", InternalID = 4});
            foreach (var languageId in languageIDs)
            {
                var languageFacetValue = new FacetValue();
                languageFacetValue.Facet = languageFacet;
                languageFacetValue.InternalID = languageId.InternalID;
                // Key and Text come from the template value's ToString(), not from its Key
                // property.
                languageFacetValue.Key = languageId.ToString();
                // Hit counts follow list order: se 0, dk 1, no 2, de 3.
                languageFacetValue.NumberOfHits = i;
                languageFacetValue.Selected = false;
                languageFacetValue.Text = languageId.ToString();

                languageFacetValues.Add(languageFacetValue);
                facetValueId++;
                i++;
            }
            languageFacet.Values = languageFacetValues;

            var categoryFacet = new Facet();
            categoryFacet.Id = facetId++;
            categoryFacet.Key = "category";
            categoryFacet.Text = "Category";
            categoryFacet.Type = FacetTypes.Category;
            i = 0;
            // Ten category values with InternalID 0 to 9, keys "category0" to "category9", text
            // "Category 0" to "Category 9", and hits equal to the index.
            int noOfCategoryValues = 10;
            var categoryFacetValues = new List<FacetValue>();
            while (i < noOfCategoryValues)
            {
                var categoryFacetValue = new FacetValue();
                categoryFacetValue.Facet = categoryFacet;
                categoryFacetValue.InternalID = i;
                categoryFacetValue.Key = "category" + i;
                categoryFacetValue.NumberOfHits = i;
                categoryFacetValue.Selected = false;
                categoryFacetValue.Text = "Category " + i;

                categoryFacetValues.Add(categoryFacetValue);
                facetValueId++;
                i++;
            }
            categoryFacet.Values = categoryFacetValues;

            var docTypeFacet = new Facet();
            docTypeFacet.Id = facetId++;
            docTypeFacet.Key = "doc";
            docTypeFacet.Text = "Doctype";
            docTypeFacet.Type = FacetTypes.FileFormat;
            i = 0;
            var docTypeFacetValues = new List<FacetValue>();
            // One value per FileFormatTypes member in the order Enum.GetValues returns them, which
            // is by underlying value. InternalID is that integer, and Key and Text are the member
            // name.
            foreach (var docType in Enum.GetValues(typeof(FileFormatTypes)))
            {
                var docTypeFacetValue = new FacetValue();
                docTypeFacetValue.Facet = docTypeFacet;
                docTypeFacetValue.InternalID = (int)docType;
                docTypeFacetValue.Key = docType.ToString();
                docTypeFacetValue.NumberOfHits = i;
                docTypeFacetValue.Selected = false;
                docTypeFacetValue.Text = docType.ToString();

                docTypeFacetValues.Add(docTypeFacetValue);
                facetValueId++;
                i++;
            }
            docTypeFacet.Values = docTypeFacetValues;

            // Facets are returned in the order language, category, doctype, matching their Ids.
            result.Add(languageFacet);
            result.Add(categoryFacet);
            result.Add(docTypeFacet);

            return result;
        }

        private DateTime GenerateEarliestIndexedDocument()
        {
            return new DateTime(1974, 1, 7);
        }

        /// <summary>
        /// Static, so tests can get the sort orders without an instance; "relevance" comes first,
        /// then "date".
        /// </summary>
        public static IEnumerable<SortOrder> GenerateAvailableSortingTypes()
        {
            var result = new List<SortOrder>();

            var relevance = new SortOrder("relevance");
            var dato = new SortOrder("date");

            result.Add(relevance);
            result.Add(dato);

            return result;
        }
    }
}
