/*
 * Prepares the default service list and registers HTML helpers into per-search-index containers.
 * Register first makes sure the HtmlHelperDebugInterceptor override is present. It then swaps in
 * component overrides named in the global configuration section through
 * BootStrapper.OverrideGlobalServicesFromConfig, which calls back into ReplaceService. The result
 * is written back to configuration.DefaultServices, and nothing is registered with the container
 * at that step.
 */
using System.Collections.Generic;
using System.Linq;
using Castle.DynamicProxy;
using Castle.Facilities.Logging;
using Castle.Services.Logging.Log4netIntegration;
using GallaTix.Common;
using GallaTix.Extensions;
using GallaTix.Extensions.Default;
using GallaTix.Extensions.Internal;
using GallaTix.UI;

namespace GallaTix.Configuration
{
    internal class GlobalServicesRegistrar : IGlobalService, IGallaTixOverridable
    {
        private void RegisterDefaultImplementations(GallaTixConfiguration config)
        {
            config.DefaultServices = config.DefaultServices ?? new List<GallaTixServiceOverride>();
            // Adds the debug interceptor only when no entry already uses it as its service, so a
            // caller-supplied override is kept and no duplicate appears.
            if (!config.DefaultServices.Exists(x => x.Service == typeof(HtmlHelperDebugInterceptor)))
            {
                config.DefaultServices.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<HtmlHelperDebugInterceptor>().ImplementedBy<HtmlHelperDebugInterceptor>());
            }

            var defaultServices = config.DefaultServices.AsEnumerable();
            // Passed by ref because the override step may replace the sequence with a new list.
            BootStrapper.OverrideGlobalServicesFromConfig(ref defaultServices);

            config.DefaultServices = defaultServices.ToList();
        }

        internal static List<GallaTixServiceOverride> ReplaceService(List<GallaTixServiceOverride> defaultServices, ComponentConfigurationElement componentConfigurationElement, GallaTixServiceOverride replacedService)
        {
            // Mutates and returns the list passed in. The config element's override goes to the
            // end, not into the removed entry's place.
            defaultServices.Remove(replacedService);
            defaultServices.Add(componentConfigurationElement.ToGallaTixOverride());
            return defaultServices;
        }

        private void RegisterLogging(GallaTixConfiguration configuration)
        {
        }

        private static void AddLog4NetLoggingFacility(string configFile)
        {
            if (string.IsNullOrEmpty(configFile))
            {
                // A null or empty path falls back to this default file name.
                configFile = "gallatix-log4net.config";
            }

            IoC.Container.AddFacility<LoggingFacility>(f =>
                                                           {
                                                               f.LogUsing<Log4netFactory>();
                                                               f.WithConfig(configFile);
                                                           });
        }

        internal static void RegisterHtmlHelper<THtmlHelper>(string searchIndexName) where THtmlHelper : HtmlHelper
        {
            var container = IoC.SearchIndexContainer(searchIndexName);

            // Each helper is registered in its search index's own container under its type name
            // and gets the index name as its SearchIndexName dependency. It is intercepted only on
            // the methods that HtmlHelperDebugInterceptorSelector accepts.
            container.Register(Castle.MicroKernel.Registration.Component.For<HtmlHelper>()
                                   .ImplementedBy<THtmlHelper>()
                                   .LifeStyle.HybridPerWebRequestTransient()
                                   .Named(typeof (THtmlHelper).Name)
                                   .DependsOn(
                                       Castle.MicroKernel.Registration.Dependency.OnValue("SearchIndexName",
                                           searchIndexName))
                                   .Interceptors(typeof (HtmlHelperDebugInterceptor))
                                   .SelectInterceptorsWith(new HtmlHelperDebugInterceptorSelector())
                );
        }

        internal void Register(GallaTixConfiguration configuration)
        {
            RegisterDefaultImplementations(configuration);
            RegisterLogging(configuration);
        }
    }
}
