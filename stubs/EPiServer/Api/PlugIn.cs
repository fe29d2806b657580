// Stand-in for the CMS (a plain one that lets the integration run), not the real product.
// Plug-in attributes and descriptors, the shell menu types and the base of the CMS's system pages.
// The host part (EPiServer.StandIn.CmsHost) finds the attributed classes and calls them.
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using EPiServer.Security;
using EPiServer.StandIn;

namespace EPiServer.PlugIn
{
    // Base of the plug-in attributes. At start the host calls the public static Start() of every
    // class deriving from it.
    [AttributeUsage(AttributeTargets.Class)]
    public class PlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string LanguagePath { get; set; }
        public int SortIndex { get; set; }
    }

    // At start the host calls the class's public static Initialize(int).
    public class PagePlugInAttribute : PlugInAttribute
    {
        public PagePlugInAttribute() { }
        public PagePlugInAttribute(string displayName, string description) { DisplayName = displayName; Description = description; }
    }

    // A job: the host runs the class's public static Execute() and logs what it returns or throws.
    public class ScheduledPlugInAttribute : PlugInAttribute { }

    public enum PlugInArea { None = 0, AdminMenu = 1 }

    // A user interface plug-in: the host links to Url from the area's menu.
    public class GuiPlugInAttribute : PlugInAttribute
    {
        public PlugInArea Area { get; set; }
        public string Url { get; set; }
    }

    // A plug-in class that decides itself which plug-ins it shows.
    public interface ICustomPlugInLoader
    {
        PlugInDescriptor[] List();
    }

    public class PlugInDescriptor
    {
        PlugInDescriptor(Type type) { PlugInType = type; }
        public Type PlugInType { get; private set; }
        public static PlugInDescriptor Load(Type type) => new PlugInDescriptor(type);
    }
}

namespace EPiServer.Shell.Navigation
{
    // Marks an IMenuProvider whose items the host shows in its menu.
    [AttributeUsage(AttributeTargets.Class)]
    public class MenuProviderAttribute : Attribute { }

    public interface IMenuProvider
    {
        IEnumerable<MenuItem> GetMenuItems();
    }

    public class MenuItem
    {
        public MenuItem(string text, string path) { Text = text; Path = path; }
        public string Text { get; set; }
        // The place in the menu, e.g. "/global/gallatix".
        public string Path { get; set; }
        public string Url { get; set; }
    }

    public class UrlMenuItem : MenuItem
    {
        public UrlMenuItem(string text, string path, string url) : base(text, path) { Url = url; }
    }
}

namespace EPiServer.UI
{
    // A page of the CMS's own interface: only editors and administrators may open it.
    public class SystemPageBase : Page
    {
        protected override void OnPreInit(EventArgs e)
        {
            if (!CmsUsers.IsEditor(PrincipalInfo.CurrentPrincipal))
                throw new HttpException(403, "Log in as an editor or administrator (cmsadmin.axd).");
            base.OnPreInit(e);
        }
    }
}
