/*
 * Builds the facet lists a search request sends and a search response shows, all taken from the
 * facets of a search context, which act as the master copy. GetFacetsForSearchResponse first
 * clears Selected and NumberOfHits on the context values. It then clones matching context values
 * into new facets for category groups and the language, file format and age partitions, and fills
 * in hit counts and selection. SetSearchRequestFacetValues goes the other way, turning chosen
 * value Ids into request filters, and each value keeps a link back to its owning facet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WsHitCategory = GallaTix.Domain.WebService.HitCategory;
using WsHitPartition = GallaTix.Domain.WebService.HitPartition;

namespace GallaTix.Domain
{
    /// <summary>
    /// A Facet.
    /// </summary>
    public class Facet
    {
        /// <summary>
        /// Creates an empty facet.
        /// </summary>
        public Facet() : this(new List<FacetValue>()) { }
        
        /// <summary>
        /// Creates a facet with the given values.
        /// </summary>
        /// <param name="facetValues">The facet values.</param>
        public Facet(IEnumerable<FacetValue> facetValues)
        {
            // Each value's Facet is pointed at this instance; values are shared objects, so a
            // value passed to two facets ends up pointing at the one built last. A null sequence
            // is kept as null.
            Values = facetValues;
            if (Values != null && Values.Count() > 0)
                Values.ToList().ForEach((fv) => { fv.Facet = this; });
        }
        
        /// <summary>
        /// Gets the value of the Facet.
        /// </summary>
        public string Value
        {
            // Combines the numeric value of Type with Id, so a Type whose underlying value is 2
            // and an Id of 7 give "2-7"; SetFacetKeys matches facets across lists by this string.
            get { return string.Format("{0}-{1}", (int)Type, Id); }
        }

        /// <summary>
        /// Gets the value of this Facet.
        /// Usually you would use this when refining a search against a certain Facet.
        /// </summary>
        /// <value>The value of this Facet.</value>
        public IEnumerable<FacetValue> Values { get; set; }

        /// <summary>
        /// Gets the text of this Facet.
        /// </summary>
        /// <value>The text of the Facet.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets the type of this Facet.
        /// </summary>
        internal FacetTypes Type { get; set; }
        
        /// <summary>
        /// Gets the identifying Key of this Facet.
        /// </summary>
        public string Key { get; set; }
        
        /// <summary>
        /// Gets the identifying Id of this Facet.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets a value indicating the UI type of the facet.
        /// </summary>
        public FacetUIType UiType { get; internal set; }

        /// <summary>
        /// Groups every context value whose InternalID is listed under a clone of its owning facet,
        /// one clone per Type and Id pair, in order of first appearance. For ids 5 and 9 whose
        /// values both belong to the facet with Id 3, the result is one facet holding both values.
        /// A null array gives an empty result.
        /// </summary>
        static internal IEnumerable<Facet> ConvertCategoryIdsToFacets(int[] categoryIds, List<Facet> searchContextFacets)
        {
            categoryIds = categoryIds ?? new int[0];
            var searchContextFacetValues = GetAllFacetValues(searchContextFacets);
            var currentFacetValues = searchContextFacetValues.Where(fv => categoryIds.Contains(fv.InternalID));
            var result = new List<Facet>();
            foreach(var facetValue in currentFacetValues)
            {
                var categoryFacetWhereFacetValueResides = result.FirstOrDefault(f => f.Type == facetValue.Facet.Type && f.Id == facetValue.Facet.Id);
                if (categoryFacetWhereFacetValueResides == null)
                {
                    // AddFacetValue re-points the context value's Facet to this clone; later
                    // values of the same facet still match it because the clone keeps the same
                    // Type and Id.
                    var clonedFacet = CloneFacet(facetValue.Facet);
                    result.Add(clonedFacet);
                    clonedFacet.AddFacetValue(facetValue);
                    continue;
                }
                
                categoryFacetWhereFacetValueResides.AddFacetValue(facetValue);
            }

            return result;
        }

        /// <summary>
        /// A value whose InternalID is already present is skipped; the list is rebuilt and
        /// reassigned because Values is only an IEnumerable.
        /// </summary>
        private void AddFacetValue(FacetValue facetValue)
        {
            var thisValues = Values.ToList();
            if (thisValues.Exists(fv => fv.InternalID == facetValue.InternalID))
                return;
            facetValue.Facet = this;
            thisValues.Add(facetValue);
            Values = thisValues;
        }
        
        /// <summary>
        /// Copies the descriptive fields but starts with an empty value list, so the clone holds
        /// only the values added to it later.
        /// </summary>
        private static Facet CloneFacet(Facet f)
        {
            return new Facet
            {
                Id = f.Id,
                Key = f.Key,
                Text = f.Text,
                Type = f.Type,
                Values = new List<FacetValue>(),
                UiType = f.UiType
            };
        }
        
        /// <summary>
        /// Every Language facet is scanned and the last one wins; within each, First throws
        /// InvalidOperationException when no value has that InternalID. A null facet list, no
        /// Language facet or an empty key all yield "any".
        /// </summary>
        internal static string GetLanguageKeyFromId(int id, IEnumerable<Facet> facets)
        {
            facets = facets ?? new List<Facet>();
            var result = string.Empty;
            foreach (var facet in facets.Where(f=> f.Type == FacetTypes.Language))
            {
                result = facet.Values.First(l => l.InternalID.Equals(id)).Key;
            }

            return string.IsNullOrEmpty(result) ? "any" : result;
        }

        /// <summary>
        /// Adds the context facets and values that are absent from the response, so zero-hit
        /// entries appear too. A facet matching by Id and Type gets its missing values (compared by
        /// Id) appended and re-sorted into context order. An unmatched context facet is added as
        /// the context object itself, still holding the 0 hits and cleared selection left by Reset.
        /// </summary>
        private static void MergeWithSearchContextFacets(IEnumerable<Facet> searchContextFacets, List<Facet> result)
        {
            foreach(var searchContextFacet in searchContextFacets)
            {
                var resultFacet = result.FirstOrDefault(f => f.Id == searchContextFacet.Id && f.Type == searchContextFacet.Type);

                if (resultFacet != null)
                {
                    var mergedFacetValueList = resultFacet.Values.ToList();
                    mergedFacetValueList.AddRange(MergeFacetValues(mergedFacetValueList, searchContextFacet));
                    SortFacetValuesByAppearanceInSeachContext(mergedFacetValueList, searchContextFacet.Values.ToList());
                    resultFacet.Values = mergedFacetValueList;
                }
                else
                {
                    result.Add(searchContextFacet);
                }
            }

            SortFacetsByAppearanceInSeachContext(result, searchContextFacets.ToList());
        }

        /// <summary>
        /// Context Ids [4, 1, 7] map to positions 0, 1, 2, so [7, 4] sorts to [4, 7]; every value
        /// sorted must have its Id in the context list, or the lookup throws KeyNotFoundException.
        /// </summary>
        private static void SortFacetValuesByAppearanceInSeachContext(List<FacetValue> toBeSorted, List<FacetValue> searchContextFacetValues)
        {
            var sortOrderByIdx = new Dictionary<int, int>();
            for (var i = 0; i < searchContextFacetValues.Count; i++) sortOrderByIdx[searchContextFacetValues[i].Id] = i;
            toBeSorted.Sort((l,r) => sortOrderByIdx[l.Id]-sortOrderByIdx[r.Id]);
        }

        private static void SortFacetsByAppearanceInSeachContext(List<Facet> toBeSorted, List<Facet> searchContextFacets)
        {
            var sortOrderByIdx = new Dictionary<int, int>();
            for (var i = 0; i < searchContextFacets.Count; i++) sortOrderByIdx[searchContextFacets[i].Id] = i;
            toBeSorted.Sort((l, r) => sortOrderByIdx[l.Id] - sortOrderByIdx[r.Id]);
        }

        private static IEnumerable<FacetValue> MergeFacetValues(List<FacetValue> facetValues, Facet searchContextFacet)
        {
            return searchContextFacet.Values.Where(fv => !facetValues.Exists(fvv => fvv.Id == fv.Id));
        }

        internal static IEnumerable<FacetValue> GetAllFacetValues(IEnumerable<Facet> facets)
        {
            // A null list gives an empty result; the values returned are the same objects the
            // facets hold.
            facets = facets ?? new List<Facet>();
            var allValues = new List<FacetValue>();
            foreach (Facet f in facets)
            {
                allValues.AddRange(f.Values);
            }

            return allValues.ToList();
        }

        /// <summary>
        /// Pairs each context facet with the facet of equal Value ("Type-Id") and takes that
        /// facet's Text as its Key; First throws when no such facet exists. Each non-language value
        /// takes the Text of the value with the same InternalID, or null when none matches, while
        /// language values keep the Key that GetLanguageKeyFromId reads.
        /// </summary>
        internal static void SetFacetKeys(List<Facet> searchContextFacets, List<Facet> contextKeyFacets)
        {
            foreach (var facet in searchContextFacets)
            {
                var contextKeyFacet = contextKeyFacets.First(f => f.Value == facet.Value);
                facet.Key = contextKeyFacet.Text;
                foreach (var value in facet.Values.Where(f => f.Facet.Type != FacetTypes.Language))
                {
                    var tempValue = contextKeyFacet.Values.FirstOrDefault(fv => fv.InternalID == value.InternalID) ?? new FacetValue();
                    value.Key = tempValue.Text;
                }
            }
        }

        /// <summary>
        /// Turns chosen public Ids into InternalID filters: every chosen Category value goes into
        /// the array, while age, format and language each take the first chosen value in context
        /// order, else 0, 0 and -2. For Ids {12, 30}, where 12 is a category value with InternalID
        /// 501 and 30 a language value with InternalID 3, the request gets category [501], language
        /// 3, age 0 and format 0.
        /// </summary>
        internal static void SetSearchRequestFacetValues(IEnumerable<int> facetValues, WebService.doSearchRequest searchRequest, IEnumerable<Facet> searchContextFacets)
        {
            var searchContextFacetValues = new List<FacetValue>();
            searchContextFacets.ToList().ForEach(f => searchContextFacetValues.AddRange(f.Values));
            var currentSearchContextFacetValues = searchContextFacetValues.Where(fv => facetValues.Contains(fv.Id));
            var age = searchContextFacetValues.FirstOrDefault(fv => facetValues.Contains(fv.Id) && fv.Facet.Type == FacetTypes.Age);
            searchRequest.age = (age == null) ? new WebService.FilterNum { v = 0 } : new WebService.FilterNum { v = age.InternalID };
            searchRequest.category = currentSearchContextFacetValues.Where(fv => fv.Facet.Type == FacetTypes.Category).ToList().ConvertAll(x => x.InternalID).ToArray();
            var filetype = currentSearchContextFacetValues.FirstOrDefault(fv => fv.Facet.Type == FacetTypes.FileFormat);
            searchRequest.format = (filetype == null) ? new WebService.FilterNum { v = 0 } : new WebService.FilterNum { v = filetype.InternalID };
            var lang = currentSearchContextFacetValues.FirstOrDefault(fv => fv.Facet.Type == FacetTypes.Language);
            searchRequest.language = (lang == null) ? new WebService.FilterNum { v = -2 } : new WebService.FilterNum { v = lang.InternalID };
        }

        internal static IEnumerable<Facet> GetFacetsForSearchResponse(IEnumerable<WsHitCategory> categories, IEnumerable<WsHitPartition> languages, IEnumerable<WsHitPartition> docTypes, IEnumerable<WsHitPartition> ages, IEnumerable<Facet> searchContextFacets, IEnumerable<FacetValue> selectedFacets, bool retrieveFacetsWithZeroHits)
        {
            // Reset has to come first: clones copy Selected and NumberOfHits from the context
            // values, Selected is overwritten only when a selection is passed, and the zero-hit
            // merge adds context objects directly.
            Reset(searchContextFacets);
            var result = new List<Facet>();
            SetCategoryFacets(searchContextFacets, selectedFacets, result, categories);
            SetFacet(FacetTypes.Language, searchContextFacets, languages, selectedFacets, result);
            SetFacet(FacetTypes.FileFormat, searchContextFacets, docTypes, selectedFacets, result);
            SetFacet(FacetTypes.Age, searchContextFacets, ages, selectedFacets, result);
            if (retrieveFacetsWithZeroHits) MergeWithSearchContextFacets(searchContextFacets, result);
            return result.OrderBy(f => f.Type);
        }

        /// <summary>
        /// Builds one facet per hit-category groupId from the context Category facet whose Id
        /// equals that groupId, and First throws if there is none. Hits with no matching context
        /// value are skipped, so a group can yield an empty facet. Its Text comes from the first
        /// hit's groupName.
        /// </summary>
        internal static void SetCategoryFacets(IEnumerable<Facet> searchContextFacets, IEnumerable<FacetValue> selectedFacets, List<Facet> result, IEnumerable<WsHitCategory> categories)
        {
            foreach (var hitCategory in categories.GroupBy(c => c.groupId))
            {
                var overallFacet = searchContextFacets.First(f => f.Id == hitCategory.Key && f.Type == FacetTypes.Category);

                var newFacetValues = new List<FacetValue>();
                var hCategories = hitCategory.ToList();
                foreach (var category in hCategories)
                {
                    FacetValue fv;
                    if ((fv = overallFacet.Values.FirstOrDefault(f => f.InternalID == category.id)) != null)
                    {
                        var clonedValue = CloneFacetValue(fv);
                        if (selectedFacets != null && selectedFacets.Count() > 0)
                        {
                            // Contains uses FacetValue.Equals, which compares Id, so a clone or
                            // context instance with the same Id counts as selected.
                            clonedValue.Selected = selectedFacets.Contains(fv);
                        }
                        clonedValue.NumberOfHits = category.nHits;
                        newFacetValues.Add(clonedValue);
                    }
                }
                result.Add(new Facet(newFacetValues) { Id = overallFacet.Id, Key = overallFacet.Key, Text = hitCategory.First().groupName, Type = overallFacet.Type, UiType = overallFacet.UiType});
            }
        }

        /// <summary>
        /// Copies every field except Facet, which the new Facet constructor sets; Id is kept, so a
        /// clone equals its context value.
        /// </summary>
        private static FacetValue CloneFacetValue(FacetValue fv)
        {
            return new FacetValue
                       {
                           Id = fv.Id,
                           InternalID = fv.InternalID,
                           Key = fv.Key,
                           NumberOfHits = fv.NumberOfHits,
                           Selected = fv.Selected,
                           Text = fv.Text,
                           TotalNumberOfHits = fv.TotalNumberOfHits
                       };
        }

        private static void Reset(IEnumerable<Facet> searchContextFacets)
        {
            // ToList copies only the sequences; the FacetValue objects are the shared context
            // instances and change in place.
            searchContextFacets.ToList().ForEach(f => f.Values.ToList().ForEach(fv =>
                {
                    fv.Selected = false;
                    fv.NumberOfHits =0;
                }));
        }

        /// <summary>
        /// Nothing is added when no context facet has this type, when items is null or when items
        /// is empty. Each item must match a context value by InternalID, or First throws
        /// InvalidOperationException.
        /// </summary>
        private static void SetFacet(FacetTypes type, IEnumerable<Facet> searchContextFacets, IEnumerable<WsHitPartition> items, IEnumerable<FacetValue> selectedFacets, List<Facet> result)
        {
            var facet = searchContextFacets.FirstOrDefault(f => f.Type == type);
            if (facet == null || items == null) return;
            var values = new List<FacetValue>();
            foreach(var item in items)
            {
                var contextValue = facet.Values.First(fv => fv.InternalID == item.id);
                var clonedValue = CloneFacetValue(contextValue);
                clonedValue.NumberOfHits = item.nHits;
                if (selectedFacets != null && selectedFacets.Count() > 0)
                {
                    clonedValue.Selected = selectedFacets.Contains(contextValue);
                }

                values.Add(clonedValue);
            }

            if(items.Count()>0)
                result.Add(new Facet(values) { Id = facet.Id, Key = facet.Key, Text = facet.Text, Type = facet.Type, UiType = facet.UiType});
        }
    }
}
