/*
 * Picks which HtmlHelper methods HtmlHelperDebugInterceptor wraps: public methods that return
 * string or TagBuilder and are not marked with ExcludeFromHtmlHelperDebuggerAttribute. All other
 * methods get no interceptors.
 */
using System;
using System.Reflection;
using Castle.DynamicProxy;
using GallaTix.Extensions.Default;
using GallaTix.Common;

namespace GallaTix.Configuration
{
    internal class HtmlHelperDebugInterceptorSelector : IInterceptorSelector
    {
        #region Implementation of IInterceptorSelector

        public IInterceptor[] SelectInterceptors(Type type, MethodInfo method, IInterceptor[] interceptors)
        {
            if ((method.ReturnType != typeof (string) && method.ReturnType != typeof(TagBuilder)) ||
                !method.IsPublic || !IsMethodIncluded(method))
            {
                return new IInterceptor[0];
            }


            return interceptors;
        }

        private bool IsMethodIncluded(MethodInfo method)
        {
            // Inherit is true, so the attribute is also found on a method that overrides a marked
            // base method.
            var attributes = method.GetCustomAttributes(typeof(ExcludeFromHtmlHelperDebuggerAttribute), true);
            return attributes.Length == 0;
        }

        #endregion
    }
}
