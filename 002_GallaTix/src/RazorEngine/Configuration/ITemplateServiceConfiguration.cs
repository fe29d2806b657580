/*
 * Read-only settings a template service is built from, covering how templates are instantiated,
 * compiled, encoded and resolved; the properties have no setters, so the implementation fixes
 * their values.
 */
using System;
using System.Collections.Generic;
using RazorEngine.Compilation;
using RazorEngine.Compilation.Inspectors;
using RazorEngine.Templating;
using RazorEngine.Text;

namespace RazorEngine.Configuration
{
    public interface ITemplateServiceConfiguration
    {
        IActivator Activator { get; }
        Type BaseTemplateType { get; }
        IEnumerable<ICodeInspector> CodeInspectors { get; }
        ICompilerServiceFactory CompilerServiceFactory { get; }
        bool Debug { get; }
        IEncodedStringFactory EncodedStringFactory { get; }
        Language Language { get; }
        /// <summary>
        /// An ISet, so adding a namespace that is already present leaves one copy.
        /// </summary>
        ISet<string> Namespaces { get; }
        ITemplateResolver Resolver { get; }
    }
}
