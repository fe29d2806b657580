/*
 * Compiles a template type context into a type paired with its assembly, with settable code
 * inspectors and a debug flag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RazorEngine.Compilation.Inspectors;

namespace RazorEngine.Compilation
{
    public interface ICompilerService
    {
        IEnumerable<ICodeInspector> CodeInspectors { get; set; }
        bool Debug { get; set; }
        string BuildTypeName(Type templateType);
        /// <summary>
        /// The Tuple returns the generated Type and the Assembly holding it.
        /// </summary>
        Tuple<Type, Assembly> CompileType(TypeContext context);
        IEnumerable<string> IncludeAssemblies();
    }
}
