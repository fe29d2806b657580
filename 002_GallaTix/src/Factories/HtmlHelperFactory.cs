/*
 * Hands out HTML helpers for a named search index, formatted for a given culture. The static
 * HtmlHelperFactory forwards every call to one HtmlHelperFactoryImplementation, resolved from the
 * main container on first use. The first time a helper type is requested for an index, the
 * implementation registers it in that index's container. It then resolves the helper by type name,
 * releases it to the container and sets its translator culture. When no value is given, calls use
 * the current thread culture, XHtmlHelpers and the first registered search index.
 */
using System;
using System.Globalization;
using System.Threading;
using GallaTix.Common;
using GallaTix.Configuration;
using GallaTix.Extensions;
using GallaTix.UI;

namespace GallaTix.Factories
{
	public static class HtmlHelperFactory
	{
		private static HtmlHelperFactoryImplementation _instance;

	    private static HtmlHelperFactoryImplementation Instance
	    {
	        get
	        {
	            // Resolved on first access and then kept for the rest of the process.
	            _instance = _instance ?? IoC.Container.Resolve<HtmlHelperFactoryImplementation>();
	            return _instance;
	        }
	    }

	    public static IHtmlHelpers Get<THtmlHelper>(string searchIndexName) 
			where THtmlHelper: HtmlHelper, new()
		{
			return Get<THtmlHelper>(searchIndexName, Thread.CurrentThread.CurrentCulture);
		}

	    public static IHtmlHelpers Get()
	    {
            // Picks the first SearchIndex the container returns.
            return Get<XHtmlHelpers>(IoC.GetFirst<SearchIndexes.SearchIndex>().Name, Thread.CurrentThread.CurrentCulture);
	    }

		public static IHtmlHelpers Get<THtmlHelper>(string searchIndexName, CultureInfo cultureInfo)
			where THtmlHelper : HtmlHelper, new()
		{
			return Instance.Get<THtmlHelper>(searchIndexName, cultureInfo);
		}

		public static ITemplateHelper GetTemplateHelper<T>(string searchIndexName) where T : HtmlHelper, ITemplateHelper, new()
		{
			return Instance.Get<T>(searchIndexName) as ITemplateHelper;
		}
	}

	public class HtmlHelperFactoryImplementation : IGlobalService, IGallaTixOverridable, ILoggable
	{
		private static readonly object lockObject = new object();

		public IHtmlHelpers Get<THtmlHelper>(string searchIndexName)
			where THtmlHelper : HtmlHelper, new()
		{
			return Get<THtmlHelper>(searchIndexName, Thread.CurrentThread.CurrentCulture);
		}

	    public IHtmlHelpers Get()
	    {
	        return Get<XHtmlHelpers>(IoC.GetFirst<SearchIndexes.SearchIndex>().Name, Thread.CurrentThread.CurrentCulture);
	    }

	    public IHtmlHelpers Get<THtmlHelper>(string searchIndexName, CultureInfo cultureInfo)
			where THtmlHelper : HtmlHelper, new()
		{
			try
			{
				// A null culture falls back to the thread's culture. Neutral cultures are rejected
				// because they cannot format numbers or dates.
				if (cultureInfo == null)
				{
					cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
				}

				if(cultureInfo.IsNeutralCulture)
				{
					throw new ArgumentException("The Culture is a neutral culture and cant be used for formatting. Please pass in a non neutral culture like 'sv-SE' and not 'SE'");
				}
				
				// The lock is static, so the check and the registration run one at a time across
				// all search indexes.
				lock (lockObject)
				{
					if (!IoC.SearchIndexContainer(searchIndexName).Kernel.HasComponent(typeof(THtmlHelper).Name))
					{
						GlobalServicesRegistrar.RegisterHtmlHelper<THtmlHelper>(searchIndexName);
					}
				}

				// The component name is the helper type's short Name, the same name that the
				// HasComponent check above uses.
				var helper = IoC.SearchIndexContainer(searchIndexName).Resolve<HtmlHelper>(typeof(THtmlHelper).Name);
				
				// The helper is released right after resolving, yet it is still configured and
				// returned.
				IoC.SearchIndexContainer(searchIndexName).Release(helper);

				helper.Translator.CultureInfo = cultureInfo;

				return helper;
			}
			catch (Exception exception)
			{
				// Writes the exception to the injected Logger, then rethrows it to the caller.
				Logger.Exception(exception);
				throw exception;
			}
		}

		public IGallaTixLogger Logger { get; set; }
	}
	
}
