/*
 * Converts the web service's facet arrays into domain Facet objects with localized texts. The
 * public Create stores the localizer in a thread-static field that the private overloads read. It
 * then builds one facet per category group, followed by the age, language and document type
 * facets, and finally numbers all facet values with one running counter.
 */
using System.Collections.Generic;
using System.Linq;
using GallaTix.Common;
using GallaTix.Domain;
using GallaTix.Extensions;
using WebService = GallaTix.Domain.WebService;

namespace GallaTix.Factories
{
	internal class FacetFactory
	{
		[System.ThreadStatic]
		private static ILocalizable _localizable;

		/// <summary>
		/// The localizer is kept in a field of the calling thread, so calls from several threads
		/// keep their own.
		/// </summary>
		internal static List<Facet> Create(WebService.Age[] ages, WebService.Category[] categories, WebService.Lang[] languages, WebService.DocType[] docTypes, string language, ILocalizable localizable)
		{
			// Must happen before the overload calls below, because they read _localizable and not
			// a parameter.
			_localizable = localizable;
			
			var facets = new List<Facet>(Create(categories, language));
			facets.Add(Create(ages, language));
			facets.Add(Create(languages, language));
			facets.Add(Create(docTypes, language));
			
			int i = 1;
			// The counter i is not reset per facet. With two category values followed by three
			// ages, the ages are given 3, 4 and 5.
			facets.ForEach(f => f.Values.ToList().ForEach(fv => fv.Id = i++));

			return facets;
		}

		private static Facet Create(IEnumerable<WebService.Age> list, string language)
		{
			// The age, document type and language facets all use the fixed Id 2, while category
			// facets take their group id. Each age value's text key ends in the AgeGroupingTypes
			// name parsed from the option id.
			var facet = new Facet {Id = 2, Type = FacetTypes.Age, Text = _localizable.Get("/gallatix/search/age", language)};

			facet.Values = list.ToList().ConvertAll(option => new FacetValue
			                                        {
			                                            Text = _localizable.Get("/gallatix/form/ages/" + EnumHelper.Parse<AgeGroupingTypes>(option.id).ToString(),
			                                                               language),
			                                            TotalNumberOfHits = option.nrHits,
			                                            InternalID = option.id,
			                                            Facet = facet,
														
			                                        });

			return facet;
		}

		private static Facet Create(IEnumerable<WebService.DocType> list, string language)
		{
			var facet = new Facet {Id = 2, Type = FacetTypes.FileFormat, Text = _localizable.Get("/gallatix/search/doctype", language)};
			facet.Values = list.ToList()
				.ConvertAll(option => new FacetValue
				                      {
				                          Facet = facet,
				                          Text = _localizable.Get("/gallatix/overview/fileformats/" + option.key, language),
				                          TotalNumberOfHits = option.nrHits,
				                          InternalID = option.id
				                      });

			return facet;
		}

		private static Facet Create(IEnumerable<WebService.Lang> list, string language)
		{
			// Only the language facet and its values get a Key, taken from the enum name and from
			// each option's key.
			var facet = new Facet() {Id = 2, Type = FacetTypes.Language, Text = _localizable.Get("/gallatix/search/language", language), Key = FacetTypes.Language.ToString()};

			facet.Values = list.ToList().ConvertAll(option => new FacetValue
			                                                  {
			                                                      Facet = facet,
			                                                      Text = _localizable.Get("/gallatix/overview/languages/" + option.key, language),
			                                                      TotalNumberOfHits = option.nrHits,
			                                                      InternalID = option.id,
			                                                      Key = option.key
			                                                  });
			return facet;
		}

		/// <summary>
		/// Groups categories by groupId in input order. Categories of one group need not be
		/// adjacent, because each one looks up any facet already built for its group.
		/// </summary>
		private static IList<Facet> Create(IEnumerable<WebService.Category> list, string language)
		{
			var facets = new List<Facet>();
			foreach (WebService.Category category in list)
			{
			    Facet facet = facets.FirstOrDefault(f => f.Id == category.groupId);
                if (facet == null)
				{
					facet = new Facet {Text = category.groupName, Type = FacetTypes.Category, Id = category.groupId};
					facets.Add(facet);
				}
			    // Values is copied to a list, extended and assigned back, once for every category.
			    var values = facet.Values.ToList();
			    values.Add(new FacetValue
			               {
			                   Facet = facet,
			                   InternalID = category.id,
			                   TotalNumberOfHits = category.nDocs,
			                   Text = category.name
			               });
			    facet.Values = values;
				
			}

			return facets;
		}
	}
}
