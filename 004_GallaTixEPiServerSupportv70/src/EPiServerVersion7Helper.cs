/*
 * Builds the HTML for EPiServer's shell CSS. It calls the framework's ClientResources extension
 * through reflection for the "ShellCore" and "ShellCoreLightTheme" resources, then returns both
 * outputs joined, with ShellCore first.
 */
using System;
using System.Reflection;
using System.Text;
using System.Web.UI;
using GallaTix.Extensions;

namespace GallaTix.EPiServer.Support.v7_0
{
    internal class EPiServerVersion7Helper : IEPiServerVersionHelper, IGallaTixOverridable
    {
        public string CreateEPiServerCssLinks(Page page)
        {
            Assembly frameworkAssembly = Assembly.Load("EPiServer.Framework");
            Type extensionsType = frameworkAssembly.GetType("EPiServer.Framework.Web.Mvc.Html.ClientResourceExtensions");
            MethodInfo clientResources = extensionsType.GetMethod("ClientResources", new Type[] { typeof(Page), typeof(string) });
            // ClientResources is a static extension method, so the invoke target is ignored. The
            // page is passed again as its first argument.
            string shellCore = clientResources.Invoke(page, new object[] { page, "ShellCore" }).ToString();
            string shellCoreLightTheme = clientResources.Invoke(page, new object[] { page, "ShellCoreLightTheme" }).ToString();
            StringBuilder links = new StringBuilder();
            links.Append(shellCore);
            links.Append(shellCoreLightTheme);
            return links.ToString();
        }
    }
}
