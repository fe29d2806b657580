/*
 * Produces an AppDomain on demand for its callers.
 */
using System;

namespace RazorEngine.Templating
{
    public interface IAppDomainFactory
    {
        AppDomain CreateAppDomain();
    }
}
