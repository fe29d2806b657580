using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Castle.DynamicProxy;
using GallaTix.Common;
using GallaTix.Diagnostics;
using GallaTix.Extensions.Internal;

namespace GallaTix.Configuration
{
    /// <summary>
    /// Tells the configuration diagnostic about each search index that the registrar registers
    /// and about the default services it was given.
    /// </summary>
    public class DiagnosticInterceptor : IInterceptor
    {
        public void Intercept(IInvocation invocation)
        {
            invocation.Proceed();

            var configuration = invocation.Arguments.OfType<GallaTixSearchIndexConfiguration>().FirstOrDefault();
            var defaultServices = invocation.Arguments.OfType<IEnumerable<GallaTixServiceOverride>>().FirstOrDefault();
            if (configuration == null)
                return;

            var diagnostic = IoC.Container.Resolve<IConfigurationDiagnostic>();
            diagnostic.AddSearchIndex(configuration);
            if (defaultServices != null)
                diagnostic.SetDefaultServices(defaultServices.ToList());
        }
    }

    /// <summary>
    /// Leaves out the methods marked GallaTixExcludeFromDiagnostic.
    /// </summary>
    public class DiagnosticInterceptorSelector : IInterceptorSelector
    {
        public IInterceptor[] SelectInterceptors(Type type, MethodInfo method, IInterceptor[] interceptors)
        {
            return method.GetCustomAttributes(typeof(GallaTixExcludeFromDiagnostic), true).Length > 0 ? new IInterceptor[0] : interceptors;
        }
    }
}
