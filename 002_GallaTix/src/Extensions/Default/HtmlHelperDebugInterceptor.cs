/*
 * Wraps the output of intercepted HtmlHelper calls in HTML comments naming the method, but only
 * when the helper's Debug flag is on; otherwise the call just proceeds.
 */
using Castle.DynamicProxy;
using GallaTix.Common;
using GallaTix.Extensions;
using GallaTix.UI;

namespace GallaTix.Extensions.Default
{
    public class HtmlHelperDebugInterceptor : IGallaTixOverridable, IInterceptor
    {
        #region Implementation of IInterceptor

        public void Intercept(IInvocation invocation)
        {
            var helper = (HtmlHelper) invocation.InvocationTarget;

            if (!helper.Debug)
            {
                invocation.Proceed();
                return;
            }

            invocation.Proceed();

            var methodName = string.Format("{0}()", invocation.Method.Name);
            var beginString = string.Format("<!--Begin:{0}-->", methodName);
            var endString = string.Format("<!--end:{0}-->", methodName);


            // Example: a Label call returning "<b/>" becomes
            // "<!--Begin:Label()--><b/><!--end:Label()-->". A null result matches neither check
            // and is left as it is.
            if (invocation.ReturnValue is string)
            {
                invocation.ReturnValue = beginString + invocation.ReturnValue + endString;
            }

            if (invocation.ReturnValue is TagBuilder)
            {
                // For a TagBuilder the comments go around its InnerHtml, so they appear inside the
                // element rather than around it.
                var tagBuilder = invocation.ReturnValue as TagBuilder;
                var html = beginString + tagBuilder.InnerHtml + endString;
                tagBuilder.InnerHtml = html;
                invocation.ReturnValue = tagBuilder;
            }
        }
        #endregion
    }
}
