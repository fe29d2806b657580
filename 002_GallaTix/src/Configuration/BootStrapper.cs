/*
 * Sets up the Windsor container once. Initialize loads the GallaTix configuration section, applies
 * the log file and level, and adds the logging facility. It then registers global services, with
 * overrides from config, and resolves BootstrapperRegistrar before running every
 * IGallaTixInitialized. The static fields _initialized and _initializedBy record that setup
 * happened and who did it, and a second Initialize throws until Reset clears them and the
 * container. The cached configuration section is also read by OverrideGlobalServicesFromConfig,
 * which GlobalServicesRegistrar calls to swap default services for ones named in config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Castle.DynamicProxy;
using Castle.Facilities.Logging;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Registration.Proxy;
using Castle.MicroKernel.Releasers;
using Castle.Windsor;
using GallaTix.Common;
using GallaTix.Extensions;
using GallaTix.Extensions.Default;
using GallaTix.Extensions.Internal;
using GallaTix.Logging;
using GallaTix.UI;

namespace GallaTix.Configuration
{
    public class BootStrapper
    {
        /// <summary>
        /// A log level already set on GallaTixConfiguration wins over the config section's value.
        /// </summary>
        internal static void SetLogLevel(GallaTixConfigurationSection configSection)
        {
            if(!GallaTixConfiguration.LogLevel.HasValue)
            {
                GallaTixConfiguration.LogLevel = configSection.LogLevel;
            }
        }
        /// <summary>
        /// Guards the setup body. The flag is checked again inside the lock, so a racing second
        /// caller returns quietly instead of initializing twice.
        /// </summary>
        private static object setupLock = new Object();

        internal static bool IsInitialized
        {
            get { return _initialized; }
        }

        private static bool _initialized;

        private static InitializationTypes _initializedBy = InitializationTypes.NotSet;
        public static void Initialize(GallaTixConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            // This unlocked check throws at a caller that arrives after setup, with message text
            // that depends on _initializedBy.
            if (_initialized)
            {
                throw new SystemException(GenerateExceptionMessage());
            }


            lock (setupLock)
            {
                if (_initialized)
                    return;

                IoC.Reset();
                try
                {
                    // An empty config file path loads the default section. The section is cached
                    // here for OverrideGlobalServicesFromConfig.
                    GlobalConfigurationSection = GetConfigGallaTixConfigurationSection(configuration.ConfigFilePath);
                    SetLoggingSettings(GlobalConfigurationSection);
                    IoC.Container.Kernel.ReleasePolicy = new NoTrackingReleasePolicy();
                    AddLog4NetLoggingFacility();

                    // Only default services whose service type implements IGlobalService are
                    // registered here; the others are not registered at this step.
                    RegisterGlobalServices(configuration.DefaultServices.Where(x=>typeof(GallaTix.Configuration.IGlobalService).IsAssignableFrom(x.Service)));

                    // Resolving BootstrapperRegistrar depends on the registrations just above, and
                    // Logger.Instance switches to the container's logger only after that.
                    IoC.Container.Resolve<BootstrapperRegistrar>().Initialize(configuration);
                    Logger.Instance = IoC.Container.Resolve<IGallaTixLogger>();
                        
                    PostInitialize();
                }
                finally
                {
                    // Runs even when a step throws, so a failed setup still counts as done and the
                    // next Initialize throws until Reset is called.
                    _initialized = true;
                    _initializedBy = configuration.InitializedBy;
                }
            }
        }

        /// <summary>
        /// Runs Execute on every registered IGallaTixInitialized once setup is complete.
        /// </summary>
        private static void PostInitialize()
        {
            var result = IoC.Container.ResolveAll<IGallaTixInitialized>();
            if (result != null && result.Any())
            {
                result.ToList().ForEach(m=>m.Execute());
            }
        }

        internal static void SetLoggingSettings(GallaTixConfigurationSection configSection)
        {
            SetLogFile( configSection );
            SetLogLevel(configSection);
        }

        public static void SetLogFile(GallaTixConfigurationSection configSection)
        {
            // An explicit log file on GallaTixConfiguration wins; the section's value is used only
            // when that is null or empty.
            if (string.IsNullOrEmpty(GallaTixConfiguration.LogFile))
            {
                GallaTixConfiguration.LogFile = configSection.LogFile;
            }
        }

        internal static void AddLog4NetLoggingFacility()
        {
            IoC.Container.AddFacility<LoggingFacility>(f => f.LogUsing<GallaTixLog4NetFactory>());
        }

        internal static void RegisterGlobalServices(IEnumerable<GallaTixServiceOverride> serviceOverrides)
        {
            IoC.Container.Register(Component.For<LoggingInterceptor>().
                LifeStyle.
                HybridPerWebRequestTransient()
                );
            
            var defaultServices = new List<GallaTixServiceOverride>
                                      {
                                          new GallaTixServiceOverride(typeof (DiagnosticInterceptor), 
                                                                        typeof (DiagnosticInterceptor) , new List<Parameter>()),
                                          new GallaTixServiceOverride(typeof (DiagnosticInterceptorSelector), 
                                                                        typeof (DiagnosticInterceptorSelector) , new List<Parameter>())          
                                      };

            // The diagnostic interceptor and its selector are registered before
            // RegisterSearchIndexRegistrar, whose component refers to both.
            defaultServices.ForEach(x=>IoC.Container.Register(x.ToWindsorComponent(true)));

            RegisterSearchIndexRegistrar();

            // Config replacements are applied before registration, so the services registered
            // below are the config versions where one exists.
            OverrideGlobalServicesFromConfig(ref serviceOverrides);

            serviceOverrides.ToList().ForEach(x => IoC.Container.Register(x.ToWindsorComponent(true)));
        }

        private static void RegisterSearchIndexRegistrar()
        {
            // SearchIndexRegistrar is proxied with DiagnosticInterceptor, and
            // DiagnosticInterceptorSelector decides per method which calls it sees.
            var searchIndexRegistrar = Component.For<SearchIndexRegistrar>()
                .Interceptors<DiagnosticInterceptor>()
                .SelectInterceptorsWith((ItemRegistration<IInterceptorSelector> x) =>
                                        x.Service<DiagnosticInterceptorSelector>());

            IoC.Container.Register(searchIndexRegistrar);
        }

        internal static void OverrideGlobalServicesFromConfig(ref IEnumerable<GallaTixServiceOverride> serviceOverrides)
        {
            // For each component in config, the first override with the same service type is
            // removed and the config version is appended; a config component matching nothing is
            // ignored. Example: [A, B, C] with a config entry for B's service becomes [A, C, B'].
            foreach (ComponentConfigurationElement componentElement in GlobalConfigurationSection.Components)
            {
                var matchingOverride = serviceOverrides.FirstOrDefault(s => s.Service == componentElement.Service);
                if (matchingOverride != null)
                {
                    serviceOverrides = GlobalServicesRegistrar.ReplaceService(serviceOverrides.ToList(), componentElement, matchingOverride);
                }
            }

            serviceOverrides.Reverse();
        }

        private static string GenerateExceptionMessage()
        {
            var message = string.Empty;
            // InitializationTypes.Code and every other value share the message about calling
            // Initialize twice.
            switch (_initializedBy)
            {
                case InitializationTypes.EPiServer:
                    message = "The system was already configured by EPiServer's plugin module infrastructure. Consider setting autoConfigure flag to false (<gallatix autoConfigure=\"true\">)";

                    break;

                case InitializationTypes.Code:
                default:
                    message = "You have called BootStrapper.Initialize() twice. You can only initialize the system once";
                    break;
            }
            return message;
        }

        internal static void DisposeContainer()
        {
            IoC.Reset();
        }

        /// <summary>
        /// Clears the initialized flag, its source and the cached section, then resets the
        /// container, so Initialize can run again.
        /// </summary>
        public static void Reset()
        {
            _initialized = false;
            _initializedBy = InitializationTypes.NotSet;
            GlobalConfigurationSection = null;
            DisposeContainer();
        }

        internal static GallaTixConfigurationSection GetConfigGallaTixConfigurationSection(string path)
        {
            // A null or empty path reads the default section; any other path is passed to
            // GallaTixConfigurationSection.Get(path).
            return string.IsNullOrEmpty(path) ? GallaTixConfigurationSection.Get() : GallaTixConfigurationSection.Get(path);
        }

        private static GallaTixConfigurationSection _globalConfiguration;
        internal static GallaTixConfigurationSection GlobalConfigurationSection
        {
            get
            {
                // Loaded from the default location on first read if nothing has set it, so reading
                // before Initialize caches the default section until Initialize replaces it.
                _globalConfiguration = _globalConfiguration ?? GetConfigGallaTixConfigurationSection(null);
                return _globalConfiguration;
            }
            set
            {
                _globalConfiguration = value;
            }
        }
    }
}
