/*
 * Entry-point HTTP handler that turns each request URL into command data and picks an IoC
 * container for the target search index. It then hands the request to the command factory resolved
 * from that container. Any exception is traced and answered as a 500 with a fixed plain-text body.
 * The handler keeps no fields, so one instance can serve many requests, as IsReusable declares,
 * and IRequiresSessionState gives commands session access.
 */
using System;
using System.Web;

namespace GallaTix.UI
{
    class FactoryHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        public void ProcessRequest(System.Web.HttpContext context)
        {
            HttpContextWrapper contextWrapper = null;
            try
            {
                contextWrapper = new HttpContextWrapper(context);
                var parser = UrlParser.Create(context.Request.Url, contextWrapper);
                var commandData = parser.Parse();
                // A named index selects its own subcontainer; with no name, the first registered
                // one is used and its name is written back into commandData.
                var container = !string.IsNullOrEmpty(commandData.SearchIndexName) ? Common.IoC.SearchIndexContainer(commandData.SearchIndexName) : GetFirstSubcontainer(commandData);

                ProcessRequest(contextWrapper, container.Resolve<HttpHandlerCommandFactory>(), commandData);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError(e.ToString());
                // The response carries only this fixed HTML comment, so the exception details
                // appear only in the trace.
                string result = "<!--Exception: the request could not be processed.-->";
                // TrySkipIisCustomErrors keeps IIS from replacing this body with its own error
                // page.
                contextWrapper.Response.TrySkipIisCustomErrors = true;
                contextWrapper.Response.StatusCode = 500;
                contextWrapper.Response.ContentType = "text/plain";
                contextWrapper.Response.Write(result);
            }
        }

        /// <summary>
        /// Also names the first index in the command data, so that commands which look the index
        /// up again by name find the same one.
        /// </summary>
        Castle.Windsor.IWindsorContainer GetFirstSubcontainer(CommandData commandData)
        {
            if (Common.IoC.SubContainers.Count == 0)
            {
                throw new Exception("No indices exist! Register at least one index when bootstrapping the system.");
            }

            // The keys are copied to an array only so the first can be indexed; which name comes
            // first follows the key collection's enumeration order.
            var subContainerNames = new string[Common.IoC.SubContainers.Keys.Count];
            Common.IoC.SubContainers.Keys.CopyTo(subContainerNames, 0);
            commandData.SearchIndexName = subContainerNames[0];
            return Common.IoC.SubContainers[subContainerNames[0]];
        }

        /// <summary>
        /// Taking the wrapper, factory and parsed data as arguments lets this step run without URL
        /// parsing or container lookup.
        /// </summary>
        internal void ProcessRequest(HttpContextWrapper contextWrapper, HttpHandlerCommandFactory commandFactory, CommandData commandData)
        {
            commandFactory.Execute(contextWrapper, commandData);
        }

        public bool IsReusable
        {
            get { return true; }
        }
    }
}
