using Castle.DynamicProxy;
using GallaTix.Common;

namespace GallaTix.Logging
{
    /// <summary>
    /// Writes a debug line before and after each intercepted call.
    /// </summary>
    public class LoggingInterceptor : IInterceptor
    {
        public void Intercept(IInvocation invocation)
        {
            var name = invocation.TargetType.Name + "." + invocation.Method.Name;
            Logger.Instance.Debug("Begin " + name);
            invocation.Proceed();
            Logger.Instance.Debug("End " + name);
        }
    }
}
