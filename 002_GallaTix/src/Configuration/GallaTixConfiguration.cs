/*
 * Holds the settings an application builds before start-up: a lazily created list of default
 * service mappings, static log level and log file values, the config file path, the search indices
 * registered in code and how initialization happened. OverrideDefaultServices merges caller
 * overrides into a service list in place. SearchIndexRegistrar later reads SearchIndices,
 * DefaultServices and ConfigFilePath to build one container per index. GallaTixLog4NetFactory's
 * parameterless constructor reads the static log settings, so they need to be set before that
 * factory is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Routing;
using Castle.MicroKernel.Registration;
using GallaTix.Common;
using GallaTix.Diagnostics;
using GallaTix.Domain;
using GallaTix.Extensions;
using GallaTix.Extensions.Internal;
using GallaTix.Factories;
using GallaTix.Logging;
using GallaTix.UI;

namespace GallaTix.Configuration
{
	public class GallaTixConfiguration
	{
		private string _configFilePath;
		private List<GallaTixServiceOverride> _defaultServices;
		/// <summary>
		/// Built on first read from SetupDefaultServices and then kept. Assigning null makes the
		/// next read rebuild the defaults. OverrideDefaultServices changes the list it is given in
		/// place, so passing this list to it changes these defaults directly.
		/// </summary>
		public List<GallaTixServiceOverride> DefaultServices
		{
			get
			{
				if (_defaultServices == null)
				{
					_defaultServices = SetupDefaultServices();
				}
				return _defaultServices;
			}
			set { _defaultServices = value; }
		}

		public static string LogFile { get; set; }
		public static LogLevel? LogLevel { get; set; }
		/// <summary>
		/// Maps the public LogLevel to a log4net level, which the logger factory uses as the
		/// repository threshold.
		/// </summary>
		internal static log4net.Core.Level LoggerLevel
		{
			get
			{
				// Reading this property while no level is set stores Off in the static LogLevel,
				// so later reads of LogLevel return Off rather than null.
				if (!LogLevel.HasValue)
					LogLevel = GallaTix.Logging.LogLevel.Off;
				switch (LogLevel.GetValueOrDefault())
				{
					case GallaTix.Logging.LogLevel.Off:
						return log4net.Core.Level.Off;
					case GallaTix.Logging.LogLevel.Debug:
						return log4net.Core.Level.Debug;
					case GallaTix.Logging.LogLevel.Info:
						return log4net.Core.Level.Info;
					case GallaTix.Logging.LogLevel.Warn:
						return log4net.Core.Level.Warn;
					case GallaTix.Logging.LogLevel.Error:
						return log4net.Core.Level.Error;
					case GallaTix.Logging.LogLevel.Fatal:
						return log4net.Core.Level.Fatal;
				}
				// Any enum value not matched above also falls back to Off.
				return log4net.Core.Level.Off;
			}
		}

		internal string ConfigFilePath
		{
			get
			{
				return _configFilePath;
			}
			set
			{
				_configFilePath = value;
			}
		}

		/// <summary>
		/// Filled by RegisterSearchIndex; the registrar registers these before any indices read
		/// from the config file.
		/// </summary>
		internal List<GallaTixSearchIndexConfiguration> SearchIndices = new List<GallaTixSearchIndexConfiguration>();

		private InitializationTypes _initializedBy = InitializationTypes.Code;
		public InitializationTypes InitializedBy
		{
			get
			{
				return _initializedBy;
			}
			set
			{
				_initializedBy = value;
			}
		}

		protected GallaTixServiceOverride[] ServiceOverrides { get; set; }

		public void RegisterSearchIndex(GallaTixSearchIndexConfiguration gallaTixSearchIndexConfiguration)
		{
			SearchIndices.Add(gallaTixSearchIndexConfiguration);
		}

		/// <summary>
		/// Setup all the default services.
		/// </summary>
		protected List<GallaTixServiceOverride> SetupDefaultServices()
		{
			// Every service here is mapped once except IHttpHandlerCommand, which has six
			// implementations. OverrideDefaultServices uses that duplicate count to recognise
			// services with several implementations.
			return new List<GallaTixServiceOverride>
				{
					GallaTixServiceOverride<IGallaTixOverridable>.For<GlobalServicesRegistrar>().ImplementedBy<GlobalServicesRegistrar>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<SearchContexts>().ImplementedBy<SearchContexts>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<IConfigurationDiagnostic>().ImplementedBy<ConfigurationDiagnostic>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<BootstrapperRegistrar>().ImplementedBy<BootstrapperRegistrar>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<VersionInformation>().ImplementedBy<NoPluginVersion>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<DiagnosticsPermissions>().ImplementedBy<DiagnosticsPermissions>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<IGallaTixLogger>().ImplementedBy<GallaTixLog4NetLogger>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<SearchIndexFactoryImplementation>().ImplementedBy<SearchIndexFactoryImplementation>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<IPopularQueriesProvider>().ImplementedBy<Extensions.Default.DefaultPopularQueriesProvider>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<IPopularQueriesCache>().ImplementedBy<DefaultPopularQueriesCache>(), 
					GallaTixServiceOverride<IGallaTixOverridable>.For<IExpiration>().ImplementedBy < Extensions.Default.Public.DefaultDailyBasedExpiration>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<HtmlHelperFactoryImplementation>().ImplementedBy<HtmlHelperFactoryImplementation>(), 
					GallaTixServiceOverride<IGallaTixOverridable>.For<GallaTix.UnitTests.ILoggingInformationCache>().ImplementedBy<GallaTix.UnitTests.LoggingInformationCache>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<IHttpHandlerCommand>().ImplementedBy<EmbeddedResourceCommand>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<IHttpHandlerCommand>().ImplementedBy<CachedPageCommand>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<IHttpHandlerCommand>().ImplementedBy<DiagnosticsPageCommand>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<IHttpHandlerCommand>().ImplementedBy<NonCachedJavascriptCommand>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<IHttpHandlerCommand>().ImplementedBy<ClickTrackingCommand>(),
					GallaTixServiceOverride<IGallaTixOverridable>.For<IHttpHandlerCommand>().ImplementedBy<QueryCompletionCommand>(), 
					GallaTixServiceOverride<IGallaTixOverridable>.For<HttpHandlerCommandFactory>().ImplementedBy<HttpHandlerCommandFactory>()
				};
		}

		/// <summary>
		/// Override the default services with a set of new
		/// </summary>
		/// <param name="services">Current services, commonly the DefaultServices.</param>
		/// <param name="serviceOverrides">The service overrides to use in replacing the current</param>
		public static List<GallaTixServiceOverride> OverrideDefaultServices(List<GallaTixServiceOverride> services, params GallaTixServiceOverride[] serviceOverrides)
		{
			// A replaced or new entry is appended at the end, so list order is not kept. Example:
			// overriding IGallaTixLogger finds one match, removes the log4net entry and appends
			// the new one. Overriding IHttpHandlerCommand with a new non-generic command finds six
			// entries, none of the same type, so the new command is added as a seventh.
			foreach (var newService in serviceOverrides)
			{
				// This is a generic service
				if (services.Count(x => x.Service == newService.Service) > 1)
				{
					OverrideServices(newService, services);
					continue;
				}
				// This service should replace an existing service
				OverrideService(newService, services);
			}
			return services;
		}

		private static void OverrideService(GallaTixServiceOverride newService, List<GallaTixServiceOverride> services)
		{
			var existingService = services.FirstOrDefault(f => f.Service == newService.Service);
			ReplaceService(newService, services, existingService);
		}

		private static void ReplaceService(GallaTixServiceOverride newService, List<GallaTixServiceOverride> services, GallaTixServiceOverride oldService)
		{
			// When no existing entry was found for the service, the override is simply added.
			if (oldService != null)
				services.Remove(oldService);
			services.Add(newService);
		}

		private static void OverrideServices(GallaTixServiceOverride newService, List<GallaTixServiceOverride> services)
		{
			// Among several entries for one service, only an entry whose implementation has the
			// same generic definition is replaced; a non-generic implementation must be the same
			// type. With no such entry, the new implementation is added alongside the others.
			var oldService = services.FirstOrDefault(f => f.Service == newService.Service && GenericDefinition(f.Implementation) == GenericDefinition(newService.Implementation));
			ReplaceService(newService, services, oldService);
		}

		// A non-generic implementation stands for itself, so it replaces only the same type.
		private static Type GenericDefinition(Type implementation)
		{
			return implementation.IsGenericType ? implementation.GetGenericTypeDefinition() : implementation;
		}

		public bool EnableDebugging { get; set; }
	}
}
