/*
 * Sets up the web variant of the library by building its default service list. It starts from the
 * base configuration's defaults, appends web-specific pairs of service type and implementation,
 * then passes that list with the caller's overrides to OverrideDefaultServices. The constructor
 * stores both the overrides and the resulting list, so they are ready as soon as the object
 * exists. The nested handler gives string data an empty set of meta tags.
 */
using System.Collections.Generic;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Extensions;
using GallaTix.Extensions.Default;
using GallaTix.Extensions.Default.Internal;
using GallaTix.Extensions.Internal;

public class WebGallaTixConfiguration : GallaTixConfiguration
{
    public WebGallaTixConfiguration(params GallaTixServiceOverride[] serviceOverrides)
    {
        ServiceOverrides = serviceOverrides;
        // Uses the same overrides stored just above, so ServiceOverrides and DefaultServices come
        // from one input.
        DefaultServices = SetupDefaultServices(serviceOverrides);
    }

    /// <summary>
    /// Shares the base method's name but takes overrides. The base.SetupDefaultServices call below
    /// reaches the parameterless base version, not this method.
    /// </summary>
    private List<GallaTixServiceOverride> SetupDefaultServices(
        params GallaTixServiceOverride[] serviceOverrides)
    {
        var defaultServices = base.SetupDefaultServices();

        // Each entry reads For<service type>().ImplementedBy<implementation type>(), pairing the
        // type that is asked for with the class that supplies it. All of these are appended after
        // the base defaults.
        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<ILoggedInUser>().ImplementedBy<DefaultGallaTixLoggedInUser>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IUserSession>().ImplementedBy<NoServerStateUserSession>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<ILocalizerLoader>().ImplementedBy<WebApplicationLocalizerLoader>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<ILocalizable>().ImplementedBy<DefaultLocalizer>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IGallaTixWebService>().ImplementedBy<DefaultGallaTixWebServiceClient>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IGallaTixValidator>().ImplementedBy<DefaultGallaTixValidator>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IGallaTixTranslator>().ImplementedBy<DefaultGallaTixTranslator>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<INotificationProvider>().ImplementedBy<NotificationProvider>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IAutoCompleteProvider>().ImplementedBy<AutoCompleteProvider>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IAuthorizeFilter>().ImplementedBy<DefaultGallaTixAuthorizationFilter>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IClickRegistrationProvider>().ImplementedBy<DefaultClickRegistrationProvider>());

        // Concrete types such as SearchContextConfiguration and HtmlHelperDebugInterceptor are
        // registered as their own implementation.
        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<SearchContextConfiguration>().ImplementedBy<SearchContextConfiguration>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<ISearchContextProvider>().ImplementedBy<DefaultSearchContextProvider>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<ISearchResultProvider>().ImplementedBy<DefaultSearchResultProvider>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IPageCacheProvider>().ImplementedBy<PageCacheProvider>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IStatsUrlProvider>().ImplementedBy<DefaultStatsProvider>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IClickRegistrator>().ImplementedBy<ClickRegistration>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<HtmlHelperDebugInterceptor>().ImplementedBy<HtmlHelperDebugInterceptor>());

        // The default meta-tag handler is the nested WebSiteDefaultMetaTagHandler below.
        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IMetaTagHandler>().ImplementedBy<WebSiteDefaultMetaTagHandler>());

        defaultServices.Add(
            GallaTixServiceOverride<IGallaTixOverridable>.For<IFacetConfiguration>().ImplementedBy<DefaultFacetConfiguration>());

        // The list returned here, not defaultServices itself, becomes DefaultServices.
        return OverrideDefaultServices(defaultServices, serviceOverrides);
    }

    /// <summary>
    /// Configure adds nothing, so unless Add is called on the instance, GenerateMetaTags returns an
    /// empty string. Passing data that is not a string, null included, throws ArgumentException.
    /// </summary>
    public class WebSiteDefaultMetaTagHandler : DefaultMetaTagHandler<string>
    {
        public override void Configure(string data)
        {
        } 
    }
}
