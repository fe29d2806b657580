/*
 * Template service covering compilation under a cache name, creation of template types and
 * instances, cache lookup and removal, and parsing or running with a model and view bag to produce
 * output text. Batch methods take several sequences at once; their parallel flag defaults to
 * false, except in ParseMany, where it must be passed. As an IDisposable, the service should be
 * disposed by whoever owns it.
 */
using System;
using System.Collections.Generic;
using RazorEngine.Text;

namespace RazorEngine.Templating
{
    public interface ITemplateService : IDisposable
    {
        IEncodedStringFactory EncodedStringFactory { get; }

        void AddNamespace(string ns);

        /// <summary>
        /// Returns nothing; HasTemplate, RemoveTemplate, Resolve and Run address the same entry by
        /// cacheName.
        /// </summary>
        void Compile(string razorTemplate, Type modelType, string cacheName);

        ITemplate CreateTemplate(string razorTemplate, Type templateType, object model);

        IEnumerable<ITemplate> CreateTemplates(
            IEnumerable<string> razorTemplates,
            IEnumerable<Type> templateTypes,
            IEnumerable<object> models,
            bool parallel = false);

        Type CreateTemplateType(string razorTemplate, Type modelType);

        IEnumerable<Type> CreateTemplateTypes(
            IEnumerable<string> razorTemplates,
            IEnumerable<Type> modelTypes,
            bool parallel = false);

        ITemplate GetTemplate(string razorTemplate, object model, string cacheName);

        IEnumerable<ITemplate> GetTemplates(
            IEnumerable<string> razorTemplates,
            IEnumerable<object> models,
            IEnumerable<string> cacheNames,
            bool parallel = false);

        bool HasTemplate(string cacheName);

        bool RemoveTemplate(string cacheName);

        string Parse(string razorTemplate, object model, DynamicViewBag viewBag, string cacheName);

        /// <summary>
        /// Same parameters as Parse, with an extra type argument.
        /// </summary>
        string Parse<T>(string razorTemplate, object model, DynamicViewBag viewBag, string cacheName);

        IEnumerable<string> ParseMany(
            IEnumerable<string> razorTemplates,
            IEnumerable<object> models,
            IEnumerable<DynamicViewBag> viewBags,
            IEnumerable<string> cacheNames,
            bool parallel);

        ITemplate Resolve(string cacheName, object model);

        string Run(string cacheName, object model, DynamicViewBag viewBag);

        /// <summary>
        /// Takes an existing template instance instead of a cache name and model.
        /// </summary>
        string Run(ITemplate template, DynamicViewBag viewBag);
    }
}
