/*
 * Gives Castle Windsor a scoped lifestyle whose scope is kept in the current HTTP request's Items,
 * so a component is shared within one request. Outside a request, each resolve gets a fresh scope,
 * so the component behaves as transient.
 */
using System.Web;
using Castle.MicroKernel.Context;
using Castle.MicroKernel.Lifestyle;
using Castle.MicroKernel.Lifestyle.Scoped;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Registration.Lifestyle;

namespace GallaTix
{
    public static class HybridPerWebRequestLifestyle
    {
        /// <summary>
        /// One instance per web request where there is one; a new instance on every resolve
        /// outside a request.
        /// </summary>
        public static ComponentRegistration<T> HybridPerWebRequestTransient<T>(this LifestyleGroup<T> group) where T : class
        {
            return group.Scoped<HybridPerWebRequestScopeAccessor>();
        }
    }

    public class HybridPerWebRequestScopeAccessor : IScopeAccessor
    {
        private static readonly object ScopeKey = new object();

        public ILifetimeScope GetScope(CreationContext context)
        {
            var httpContext = HttpContext.Current;
            if (httpContext == null)
                return new DefaultLifetimeScope();

            // The private key object cannot clash with other Items entries. The first resolve in a
            // request stores the new scope, and later resolves in that request reuse it.
            var scope = httpContext.Items[ScopeKey] as ILifetimeScope;
            if (scope == null)
                httpContext.Items[ScopeKey] = scope = new DefaultLifetimeScope();
            return scope;
        }

        public void Dispose()
        {
        }
    }
}
