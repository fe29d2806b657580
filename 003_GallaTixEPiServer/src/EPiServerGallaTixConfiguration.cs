/*
 * Builds the EPiServer flavour of the GallaTix configuration. The constructor loads the support
 * assembly matching the running EPiServer version and combines its services with the caller's
 * overrides. It stores that combination as ServiceOverrides and then computes DefaultServices. The
 * defaults are the base set plus EPiServer implementations for users, sessions, localization,
 * search, notifications and event hooking. The combined overrides are then merged over these
 * defaults by OverrideDefaultServices.
 */
using GallaTix.Configuration;
using GallaTix.Extensions;
using GallaTix.Extensions.Default;
using GallaTix.Extensions.Default.Internal;
using GallaTix.Extensions.Internal;
using GallaTix.UI;
using System.Linq;
using GallaTix.Diagnostics;
using System.Collections.Generic;

namespace GallaTix.EPiServer
{
    public class EPiServerGallaTixConfiguration : GallaTixConfiguration
    {
        public EPiServerGallaTixConfiguration(params GallaTixServiceOverride[] serviceOverrides)
        {
            ConfigureEPiServerVersionSpecificOverrides(serviceOverrides);
        }

        /// <summary>
        /// Support-assembly services go first in the list and the caller's overrides after them.
        /// </summary>
        void ConfigureEPiServerVersionSpecificOverrides(GallaTixServiceOverride[] serviceOverrides)
        {
            var initializer = InitializeEPiServerSupport.LoadAssembly();

            // ToList makes a new list, so AddRange does not change the collection returned by the
            // support initializer.
            var overrides = initializer.GetServices().ToList();
            overrides.AddRange(serviceOverrides);

            // ServiceOverrides is copied to an array here, before SetupDefaultServices adds
            // DiagnosticsPermissions or VersionInformation entries to the same list. Those
            // additions therefore reach only the merge that produces DefaultServices.
            ServiceOverrides = overrides.ToArray();
            DefaultServices = SetupDefaultServices(overrides);
        }

        private List<GallaTixServiceOverride> SetupDefaultServices(List<GallaTixServiceOverride> serviceOverrides)
        {
            // Starts from the base class defaults and appends EPiServer-specific ones; each entry
            // names a service type and the implementation registered for it.
            var defaultServiceOverrides = base.SetupDefaultServices();

            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<ILoggedInUser>().ImplementedBy<EPiServerLoggedInUser>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IUserSession>().ImplementedBy<AspNetUserSession>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<ILocalizerLoader>().ImplementedBy<WebApplicationLocalizerLoader>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<ILocalizable>().ImplementedBy<DefaultLocalizer>());

            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IGallaTixWebService>().ImplementedBy<DefaultGallaTixWebServiceClient>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IGallaTixValidator>().ImplementedBy<DefaultGallaTixValidator>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IGallaTixTranslator>().ImplementedBy<DefaultGallaTixTranslator>());

            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<INotificationProvider>().ImplementedBy<NotificationProvider>());

            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IAutoCompleteProvider>().ImplementedBy<AutoCompleteProvider>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IAuthorizeFilter>().ImplementedBy<EPiServerAuthorizationFilter>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IClickRegistrationProvider>().ImplementedBy<DefaultClickRegistrationProvider>());

            // SearchContextConfiguration is registered as its own implementation, so the concrete
            // class serves as the service type.
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<SearchContextConfiguration>().ImplementedBy<SearchContextConfiguration>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<ISearchContextProvider>().ImplementedBy<DefaultSearchContextProvider>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<ISearchResultProvider>().ImplementedBy<DefaultSearchResultProvider>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IPageCacheProvider>().ImplementedBy<PageCacheProvider>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IStatsUrlProvider>().ImplementedBy<DefaultStatsProvider>());

            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IClickRegistrator>().ImplementedBy<ClickRegistration>());
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IMetaTagHandler>().ImplementedBy<PageMetaDataHandler>());

            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IFacetConfiguration>().ImplementedBy<DefaultFacetConfiguration>());

            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<ICrawlerAuthenticator>().ImplementedBy<DefaultCrawlerAuthenticator>());

            // add handlers for meta data extraction
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IHttpHandlerCommand>().ImplementedBy<EPiServerFileMetaDataCommand>());

            // notifications
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<EPiServerNotificationSelector>().ImplementedBy<EPiServerNotificationSelector>());
            // Registers the type that the indexing job and the events manager fetch with
            // IoC.GetAll<EPiServerNotificationManager>().
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<EPiServerNotificationManager>().ImplementedBy<EPiServerNotificationManager>());

            // event hooking
            defaultServiceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<EPiServerEventsManager>().ImplementedBy<EPiServerEventsManager>());

            // Each entry is cast to the IGallaTixOverridable form; any other override type makes
            // this cast throw.
            if (serviceOverrides.ToList().Exists(x => ((GallaTixServiceOverride<IGallaTixOverridable>)x).Service == typeof(DiagnosticsPermissions)) == false)
            {
                // Example: when neither the support assembly nor the caller supplied
                // DiagnosticsPermissions, one is added with EnableForRoles set to
                // "Administrators". A supplied entry is left as it is and no default is added.
                serviceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<DiagnosticsPermissions>()
                    .ImplementedBy<DiagnosticsPermissions>()
                    .WithParameter(x => x.EnableForRoles)
                        .Value("Administrators"));
            }

            // Same pattern for VersionInformation: EPiServerVersion is used only when no entry for
            // that service is already in the list.
            if (serviceOverrides.ToList().Exists(x => ((GallaTixServiceOverride<IGallaTixOverridable>)x).Service == typeof(VersionInformation)) == false)
            {
                serviceOverrides.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<VersionInformation>().ImplementedBy<EPiServerVersion>());
            }

            // The array passed here holds the support services, the caller's overrides and any
            // entries added just above, in that order.
            return GallaTixConfiguration.OverrideDefaultServices(defaultServiceOverrides, serviceOverrides.ToArray());
        }
    }
}
