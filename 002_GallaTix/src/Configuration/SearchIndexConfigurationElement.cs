/*
 * Describes one search index as read from configuration: the service address and credentials,
 * facet and sort settings, notifications and WCF timeouts. Each property reads its stored value
 * from the element's property bag. When the attribute is absent, the DefaultValue in its
 * ConfigurationProperty attribute is used instead.
 */
using System;
using System.Configuration;
using GallaTix.Domain;

namespace GallaTix.Configuration
{
    /// <summary>
    /// One search index of the configuration's &lt;searchIndices&gt;. Its default values are also the
    /// defaults of an index set up in code.
    /// </summary>
    public class SearchIndexConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name { get { return (string)base["name"]; } }

        [ConfigurationProperty("displayName")]
        public string DisplayName { get { return (string)base["displayName"]; } }

        /// <summary>
        /// Required attributes have no default, so a missing name or url fails when the section is
        /// loaded.
        /// </summary>
        [ConfigurationProperty("url", IsRequired = true)]
        public string Url { get { return (string)base["url"]; } }

        /// <summary>
        /// An omitted user name or password reads as an empty string, not null.
        /// </summary>
        [ConfigurationProperty("userName", DefaultValue = "")]
        public string UserName { get { return (string)base["userName"]; } }

        [ConfigurationProperty("password", DefaultValue = "")]
        public string Password { get { return (string)base["password"]; } }

        [ConfigurationProperty("searchPageName", DefaultValue = "search")]
        public string SearchPageName { get { return (string)base["searchPageName"]; } }

        [ConfigurationProperty("components")]
        public ComponentsConfigurationCollection Components { get { return (ComponentsConfigurationCollection)base["components"]; } }

        [ConfigurationProperty("facetSeparator", DefaultValue = '|')]
        public char FacetSeparator { get { return (char)base["facetSeparator"]; } }

        /// <summary>
        /// The attribute text is converted by name to CountingAlgorithmTypes, and an unrecognised
        /// name fails when the configuration is read.
        /// </summary>
        [ConfigurationProperty("countingAlgorithm", DefaultValue = CountingAlgorithmTypes.Default)]
        public CountingAlgorithmTypes CountingAlgorithm { get { return (CountingAlgorithmTypes)base["countingAlgorithm"]; } }

        [ConfigurationProperty("tabFacets", DefaultValue = false)]
        public bool TabFacets { get { return (bool)base["tabFacets"]; } }

        /// <summary>
        /// Kept here as raw text with an empty default; this class does not split or check it.
        /// </summary>
        [ConfigurationProperty("intersectionFacets", DefaultValue = "")]
        public string IntersectionFacets { get { return (string)base["intersectionFacets"]; } }

        [ConfigurationProperty("multipleChoiceFacets", DefaultValue = "")]
        public string MultipleChoiceFacets { get { return (string)base["multipleChoiceFacets"]; } }

        /// <summary>
        /// "field;Direction|…", where a "meta:" prefix marks a field that is not built in.
        /// </summary>
        [ConfigurationProperty("sortOrders", DefaultValue = "relevance;Descending|date;Descending")]
        public string SortOrders { get { return (string)base["sortOrders"]; } }

        [ConfigurationProperty("enableNotifications", DefaultValue = true)]
        public bool EnableNotifications { get { return (bool)base["enableNotifications"]; } }

        /// <summary>
        /// The timeout defaults are written as hh:mm:ss text and converted to TimeSpan when read:
        /// one minute for open, close and send, and ten minutes for receive.
        /// </summary>
        [ConfigurationProperty("wcfOpenTimeout", DefaultValue = "00:01:00")]
        public TimeSpan WcfOpenTimeout { get { return (TimeSpan)base["wcfOpenTimeout"]; } }

        [ConfigurationProperty("wcfReceiveTimeout", DefaultValue = "00:10:00")]
        public TimeSpan WcfReceiveTimeout { get { return (TimeSpan)base["wcfReceiveTimeout"]; } }

        [ConfigurationProperty("wcfCloseTimeout", DefaultValue = "00:01:00")]
        public TimeSpan WcfCloseTimeout { get { return (TimeSpan)base["wcfCloseTimeout"]; } }

        [ConfigurationProperty("wcfSendTimeout", DefaultValue = "00:01:00")]
        public TimeSpan WcfSendTimeout { get { return (TimeSpan)base["wcfSendTimeout"]; } }
    }
}
