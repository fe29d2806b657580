using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

// The proxy types of the search service that the repo classes beside this file refer to: the
// data types (XmlSerializer, namespace urn:gallatix) and the message-contract wrappers of
// IGallaTixWebService. One type per message.
namespace GallaTix.Domain.WebService
{
    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class Age { public int id; public int nrHits; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class Category { public int groupId; public string groupName; public int id; public string name; public int nDocs; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class DocType { public int id; public string key; public int nrHits; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class Lang { public int id; public string key; public int nrHits; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class DateInfo { public DateTime s; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class Bet { public int betNr; public string title; public string description; public bool isExternal; public int langId; public string url; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class HitPartition { public int id; public int nHits; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class HitCategory { public int id; public int groupId; public string groupName; public int nHits; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class Time { public DateTime t; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class MetaAttr { public string name; public string value; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class Attachments { public Hit[] attachments; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class Hit
    {
        public Attachments attachments;
        public int[] categoryIds;
        public string contextLink;
        public string dcIdentifier;
        public string description;
        public int doctypeId;
        public int hitNr;
        public bool inFrame;
        public int langId;
        public bool matchesQuery;
        [XmlIgnore] public bool matchesQuerySpecified;
        public MetaAttr[] metaAttributes;
        public string metaDescription;
        [XmlElement(IsNullable = true)] public DateTime? modDate;
        public int pageId;
        public int rank;
        public int size;
        public string sourceLink;
        public string sourceLinkHighlighted;
        public string specialText;
        public string teaserImageUrl;
        public string title;
    }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class Thumbnail { [XmlElement(DataType = "base64Binary")] public byte[] image; public string mimeType; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class FilterBool { public bool v; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class FilterNum { public int v; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class DateRange { public DateTime s; public DateTime e; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class getParamRequest
    {
        public bool getAges;
        public bool getBestBets;
        public bool getCategories;
        public bool getDates;
        public bool getDoctypes;
        public bool getLanguages;
        public string ilang;
        public int version;
    }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class doSearchRequest
    {
        public string query;
        public int nHits;
        public int batchNumber;
        public string ilang;
        public bool spellSuggestion;
        public FilterBool stemming;
        public int version;
        public string userTokens;
        public string userIdentifier;
        [XmlElement("parameters")] public SearchParameter[] parameters;
        public FilterNum age;
        public DateRange date;
        public int[] category;
        public FilterNum format;
        public FilterNum language;
    }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class getCachedPageRequest
    {
        [XmlElement("parameters")] public SearchParameter[] parameters;
        public string query;
        public int version;
        public string ilang;
        public string url;
        public string userTokens;
        public string userIdentifier;
        public int responseId;
        public int hitNr;
    }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class doClickRequest { public int hitNr; public string url; public int mode; public string userIdentifier; public int version; public int responseId; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class getStatsAccessRequest { public int version; public string ilang; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class NotifyRequest { public string[] urls; public int version; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class ClickResponse { public bool ok; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class CachedPageResponse { public string dcIdentifier; public int nmarks; public bool ok; public string page; public Thumbnail thumbnail; public string type; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class StatsAccessResponse { public string url; }

    [GeneratedCode("ignore", "9.0"), Serializable, EditorBrowsable(EditorBrowsableState.Never), XmlType(Namespace = "urn:gallatix")]
    public class NotifyResponse { public bool ok; }

    [MessageContract(WrapperName = "doSearch", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class doSearchRequest1
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public doSearchRequest request;
        public doSearchRequest1() { }
        public doSearchRequest1(doSearchRequest request) { this.request = request; }
    }

    [MessageContract(WrapperName = "doSearchResponse", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class doSearchResponse
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public SearchResponse SearchResponse;
    }

    [MessageContract(WrapperName = "doClick", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class doClickRequest1
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public doClickRequest request;
        public doClickRequest1() { }
        public doClickRequest1(doClickRequest request) { this.request = request; }
    }

    [MessageContract(WrapperName = "doClickResponse", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class doClickResponse
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public ClickResponse ClickResponse;
    }

    [MessageContract(WrapperName = "doQueryCompletion", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class doQueryCompletionRequest
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public QueryCompletionRequest request;
        public doQueryCompletionRequest() { }
        public doQueryCompletionRequest(QueryCompletionRequest request) { this.request = request; }
    }

    [MessageContract(WrapperName = "doQueryCompletionResponse", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class doQueryCompletionResponse
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public QueryCompletionResponse response;
    }

    [MessageContract(WrapperName = "doStatistics", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class doStatisticsRequest
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public StatisticsRequest request;
        public doStatisticsRequest() { }
        public doStatisticsRequest(StatisticsRequest request) { this.request = request; }
    }

    [MessageContract(WrapperName = "doStatisticsResponse", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class doStatisticsResponse
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public StatisticsResponse response;
    }

    [MessageContract(WrapperName = "getCachedPage", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class getCachedPageRequest1
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public getCachedPageRequest request;
        public getCachedPageRequest1() { }
        public getCachedPageRequest1(getCachedPageRequest request) { this.request = request; }
    }

    [MessageContract(WrapperName = "getCachedPageResponse", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class getCachedPageResponse
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public CachedPageResponse CachedPageResponse;
    }

    [MessageContract(WrapperName = "getStatsAccess", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class getStatsAccessRequest1
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public getStatsAccessRequest request;
        public getStatsAccessRequest1() { }
        public getStatsAccessRequest1(getStatsAccessRequest request) { this.request = request; }
    }

    [MessageContract(WrapperName = "getStatsAccessResponse", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class getStatsAccessResponse
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public StatsAccessResponse StatsAccessResponse;
    }

    [MessageContract(WrapperName = "doNotify", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class doNotifyRequest
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public NotifyRequest request;
        public doNotifyRequest() { }
        public doNotifyRequest(NotifyRequest request) { this.request = request; }
    }

    [MessageContract(WrapperName = "doNotifyResponse", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class doNotifyResponse
    {
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)] public NotifyResponse response;
    }
}
