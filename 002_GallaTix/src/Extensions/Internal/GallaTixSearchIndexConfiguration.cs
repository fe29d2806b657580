/*
 * Holds the settings of one search index: connection URL and credentials, display and search page
 * names, facet handling, sort orders, WCF timeouts and service overrides. The public constructor
 * takes its defaults from a freshly created SearchIndexConfigurationElement. The internal
 * parameterless constructor sets only the counting algorithm and the facet separator.
 * ToWindsorComponent registers the type as a Windsor singleton and passes this instance's current
 * values as named dependencies, so the container builds its own instance instead of reusing this
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.MicroKernel.Registration;
using GallaTix.Configuration;
using GallaTix.Domain;

namespace GallaTix.Extensions.Internal
{
	public class GallaTixSearchIndexConfiguration
	{
		internal GallaTixSearchIndexConfiguration()
		{
			CountingAlgorithm = CountingAlgorithmTypes.Default;
			FacetSeparator = '|';
		}

		public GallaTixSearchIndexConfiguration(string name, string displayName, string url, string userName, string password, string searchPageName)
		{
			var cfg = new SearchIndexConfigurationElement();

			SearchPageName = searchPageName;
			Url = url;
			UserName = userName;
			Password = password;
			// Starts as an empty array rather than null, so callers can enumerate it without a
			// check.
			ServiceOverrides = new GallaTixServiceOverride[0];
			Name = name;
			DisplayName = displayName;

			CountingAlgorithm = cfg.CountingAlgorithm;
			FacetSeparator = '|';
			TabFacets = false;

			// These values from the configuration element replace the defaults assigned just
			// above.
			FacetSeparator = cfg.FacetSeparator;
			TabFacets = cfg.TabFacets;
			
			// The configured sort orders are materialized into a List, so SortOrders can be
			// changed after construction.
			SortOrders = SortOrder.Create(cfg.SortOrders).ToList();
			EnableNotifications = true;

			WcfCloseTimeout = cfg.WcfCloseTimeout;
			WcfOpenTimeout = cfg.WcfOpenTimeout;
			WcfReceiveTimeout = cfg.WcfReceiveTimeout;
			WcfSendTimeout = cfg.WcfSendTimeout;

		}

		public GallaTixServiceOverride[] ServiceOverrides { get; set; }

		public string Name { get; set; }
		
		public string Url { get; set; }
		
		public string UserName { get; set; }
		
		public string Password { get; set; }

		/// <summary>
		/// Neither constructor assigns this, so it stays null until it is set from outside.
		/// </summary>
		internal SearchContextConfiguration SearchContextConfiguration { get; set; }

		public string StaticQuery { get; set; }
		
		/// <summary>
		/// The nullable settings below are not set by either constructor and stay null until
		/// assigned.
		/// </summary>
		public int? NumberOfHitsPerPage { get; set; }
		
		public int? NumberOfAttachmentsPerPage { get; set; }
		
		public bool? EnableStemming { get; set; }
		
		public bool? RetrieveStructuredData { get; set; }
		
		public int? NumberOfQueryRefinements { get; set; }
		
		public bool? RetrieveTeaserImageForHit { get; set; }

		public string DisplayName { get; set; }

		public char FacetSeparator { get; set; }

		public CountingAlgorithmTypes CountingAlgorithm { get; set; }

		public bool TabFacets { get; set; }

		public string IntersectionFacets { get; set; }

		public string MultipleChoiceFacets { get; set; }

		public TimeSpan WcfSendTimeout { get; set; }

		public TimeSpan WcfReceiveTimeout { get; set; }

		public TimeSpan WcfOpenTimeout { get; set; }

		public TimeSpan WcfCloseTimeout { get; set; }

		public List<SortOrder> SortOrders { get; set; }

		public bool EnableNotifications { get; set; }

		public string SearchPageName { get; set; }

		/// <summary>
		/// Passes all seventeen values under fixed names. Values that are still null, such as
		/// IntersectionFacets when never set, are passed as null.
		/// </summary>
		internal IRegistration ToWindsorComponent()
		{
			return Component.For<GallaTixSearchIndexConfiguration>().LifeStyle.Singleton.DependsOn(
				Dependency.OnValue("name", Name),
				Dependency.OnValue("displayName", DisplayName),
				Dependency.OnValue("userName", UserName),
				Dependency.OnValue("url", Url),
				Dependency.OnValue("password", Password),
				Dependency.OnValue("searchPageName", SearchPageName),
				Dependency.OnValue("facetSeparator", FacetSeparator),
				Dependency.OnValue("countingAlgorithm", CountingAlgorithm),
				Dependency.OnValue("tabFacets", TabFacets),
				Dependency.OnValue("intersectionFacets", IntersectionFacets),
				Dependency.OnValue("multipleChoiceFacets", MultipleChoiceFacets),
				Dependency.OnValue("sortOrders", SortOrders),
				Dependency.OnValue("enableNotifications", EnableNotifications),
				Dependency.OnValue("WcfCloseTimeout", WcfCloseTimeout),
				Dependency.OnValue("WcfOpenTimeout", WcfOpenTimeout),
				Dependency.OnValue("WcfSendTimeout", WcfSendTimeout),
				Dependency.OnValue("WcfReceiveTimeout", WcfReceiveTimeout));
		}
	}
}
