using System.CodeDom.Compiler;
using System.ServiceModel;
using GallaTix.Configuration;
using GallaTix.Domain.WebService;
using GallaTix.Extensions.Internal;

namespace GallaTix.Extensions
{
    [GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [ServiceContract(Namespace = "urn:gallatix", ConfigurationName = "IGallaTixWebService")]
    public interface IGallaTixWebService : IGallaTixOverridable
    {
        GallaTixSearchIndexConfiguration GallaTixSearchIndexConfiguration { get; set; }

        [XmlSerializerFormat]
        [OperationContract(Action = "", ReplyAction = "*")]
        [return: MessageParameter(Name = "response")]
        doNotifyResponse doNotify(doNotifyRequest request);

        [XmlSerializerFormat]
        [OperationContract(Action = "", ReplyAction = "*", Name = "getParam")]
        [return: MessageParameter(Name = "ParamResponse")]
        ParamResponse GetSearchContext(getParamRequest request);

        [XmlSerializerFormat]
        [OperationContract(Action = "", ReplyAction = "*")]
        [return: MessageParameter(Name = "r")]
        PingResponse Ping(PingRequest request);

        [XmlSerializerFormat]
        [OperationContract(Action = "", ReplyAction = "*")]
        [return: MessageParameter(Name = "SearchResponse")]
        doSearchResponse Search(doSearchRequest1 request);

        doSearchResponse Search(doSearchRequest request);

        [XmlSerializerFormat]
        [OperationContract(Action = "", ReplyAction = "*")]
        [return: MessageParameter(Name = "ClickResponse")]
        doClickResponse doClick(doClickRequest1 request);

        [XmlSerializerFormat]
        [OperationContract(Action = "", ReplyAction = "*")]
        [return: MessageParameter(Name = "response")]
        doQueryCompletionResponse doQueryCompletion(doQueryCompletionRequest request);

        [XmlSerializerFormat]
        [OperationContract(Action = "", ReplyAction = "*")]
        [return: MessageParameter(Name = "response")]
        doStatisticsResponse doStatistics(doStatisticsRequest request);

        [XmlSerializerFormat]
        [OperationContract(Action = "", ReplyAction = "*")]
        [return: MessageParameter(Name = "CachedPageResponse")]
        getCachedPageResponse getCachedPage(getCachedPageRequest1 request);

        [XmlSerializerFormat]
        [OperationContract(Action = "", ReplyAction = "*")]
        [return: MessageParameter(Name = "StatsAccessResponse")]
        getStatsAccessResponse getStatsAccess(getStatsAccessRequest1 request);
    }
}
