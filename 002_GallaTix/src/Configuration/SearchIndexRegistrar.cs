/*
 * Turns each search index configuration into its own IoC sub-container, named after the index.
 * Register handles indices added in code first, then those from the config file section, and
 * throws if no sub-container exists afterwards. Each index container gets the configuration
 * itself, a SearchIndex component and the merged per-index services. In that merge the index's
 * overrides win over the defaults, except that HTTP handler commands are kept, and global services
 * are left out.
 */
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using Castle.DynamicProxy;
using Castle.Facilities.Logging;
using Castle.MicroKernel.Registration;
using GallaTix.Extensions.Internal;
using GallaTix.Domain;
using GallaTix.SearchIndexes;
using GallaTix.UI;

namespace GallaTix.Configuration
{
	internal class SearchIndexRegistrar
	{
		internal virtual void RegisterSearchIndex(GallaTixSearchIndexConfiguration configuration, IEnumerable<GallaTixServiceOverride> defaultServices)
		{
			Common.IoC.AddSearchIndexSubContainer(configuration.Name);
			var subContainer = Common.IoC.SearchIndexContainer(configuration.Name);
			subContainer.Register(configuration.ToWindsorComponent());

			subContainer.Register(Component.For<SearchIndex>().LifeStyle.HybridPerWebRequestTransient());

			var mergedServices = MergeNonGlobalServices(defaultServices ,configuration.ServiceOverrides.ToList());

			// Interceptor services keep the default component name; every other service is named
			// after its implementation's short type name.
			mergedServices.ForEach(s =>
				subContainer.Register(typeof(IInterceptor).IsAssignableFrom(s.Service) ? s.ToWindsorComponent() : s.ToWindsorComponent().Named(s.Implementation.Name)));

		}

		[GallaTixExcludeFromDiagnostic]
		internal virtual List<GallaTixServiceOverride> MergeNonGlobalServices(IEnumerable<GallaTixServiceOverride> defaultServices, List<GallaTixServiceOverride> overrides)
		{
			var result = new List<GallaTixServiceOverride>();
			overrides.ForEach(result.Add);

			// Defaults for IHttpHandlerCommand are always added, even beside overridden commands.
			// Other defaults are skipped when an override already supplies that service. Example:
			// an index overriding IGallaTixLogger keeps its own logger, and GallaTixLog4NetLogger
			// is not added.
			defaultServices.ToList().ForEach(d =>
			{
				if (typeof(IHttpHandlerCommand).IsAssignableFrom(d.Service))
				{
					result.Add(d);
				}
				else
				{
					if(!result.Exists(r => r.Service == d.Service))
					{
						result.Add(d);
					}
				}
			});

			// Services implementing IGlobalService, such as VersionInformation, are dropped here
			// whether they came from the defaults or from overrides.
			return result.Where(y => !(typeof(IGlobalService).IsAssignableFrom(y.Service))).ToList();
		}

		private void RegisterSearchIndicesFromConfig(string path, IEnumerable<GallaTixServiceOverride> defaultServices)
		{
			var configuration = BootStrapper.GetConfigGallaTixConfigurationSection(path);
			// A config section without a search indices element registers nothing from the file.
			var searchIndexCollection = configuration.SearchIndices ?? new SearchIndexConfigurationCollection();
			foreach (SearchIndexConfigurationElement element in searchIndexCollection)
			{
				RegisterSearchIndex(new GallaTixSearchIndexConfiguration(element.Name, element.DisplayName, element.Url, element.UserName, element.Password, element.SearchPageName)
				{
					ServiceOverrides = GetOverridesFromConfig(element.Components),
					FacetSeparator = element.FacetSeparator,
					CountingAlgorithm = element.CountingAlgorithm,
					TabFacets = element.TabFacets,
					IntersectionFacets = element.IntersectionFacets,
					MultipleChoiceFacets = element.MultipleChoiceFacets,
					SortOrders = SortOrder.Create(element.SortOrders).ToList(),
					EnableNotifications = element.EnableNotifications,
					WcfOpenTimeout = element.WcfOpenTimeout,
					WcfReceiveTimeout = element.WcfReceiveTimeout,
					WcfCloseTimeout = element.WcfCloseTimeout,
					WcfSendTimeout = element.WcfSendTimeout
				}, defaultServices);
			}
		}

		private void RegisterSearchIndices(List<GallaTixSearchIndexConfiguration> indices, IEnumerable<GallaTixServiceOverride> defaultServices)
		{
			indices.ForEach(s => RegisterSearchIndex(s, defaultServices));
		}

		private GallaTixServiceOverride[] GetOverridesFromConfig(ComponentsConfigurationCollection components)
		{
			// A null or empty component list gives no overrides, so the index uses only the
			// defaults.
			if (components == null || components.Count == 0)
				return new GallaTixServiceOverride[0];
			var overridesFromConfig = new List<GallaTixServiceOverride>();
			foreach (ComponentConfigurationElement element in components)
			{
				overridesFromConfig.Add
					(
						new GallaTixServiceOverride(element.Service, element.Implementation, GetParametersFromConfig(element.Parameters))
					);
			}
			return overridesFromConfig.ToArray();
		}

		private List<Parameter> GetParametersFromConfig(ParameterConfigurationCollection parameters)
		{
			if (parameters == null)
				return new List<Parameter>();
			// Each configured name and value pair becomes a Windsor config-value dependency for
			// the component.
			return parameters.Cast<ParameterConfigurationElement>().Select(parameterConfigurationElement =>
				Dependency.OnConfigValue(parameterConfigurationElement.Name, parameterConfigurationElement.Value)).ToList();
		}

		internal void Register(GallaTixConfiguration configuration)
		{
			RegisterSearchIndices(configuration.SearchIndices, configuration.DefaultServices);
			RegisterSearchIndicesFromConfig(configuration.ConfigFilePath, configuration.DefaultServices);

			// This counts all sub-containers, so indices from code, from the file or from any
			// earlier registration all satisfy the check.
			if (Common.IoC.SubContainers == null || Common.IoC.SubContainers.Count == 0)
				throw new System.SystemException("Please register minimum 1 searchIndex when initializing.");
		}
	}
}
