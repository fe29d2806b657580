/*
 * Limits interception to methods returning string or TagBuilder. For any other return type an
 * empty array is returned, so the call reaches the target without interceptors.
 */
using System;
using System.Reflection;
using Castle.DynamicProxy;
using GallaTix.Common;

namespace GallaTix.Configuration
{
    internal class DefaultInterceptorSelector : IInterceptorSelector
    {
        #region Implementation of IInterceptorSelector

        public IInterceptor[] SelectInterceptors(Type type, MethodInfo method, IInterceptor[] interceptors)
        {
            if (method.ReturnType != typeof(string) && method.ReturnType != typeof(TagBuilder))
            {
                return new IInterceptor[0];
            }
            
            return interceptors;
        }

        #endregion
    }
}
