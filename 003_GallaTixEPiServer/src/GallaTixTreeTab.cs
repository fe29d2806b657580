/*
 * Adds a GallaTix entry to the EPiServer admin menu and tells the plug-in system whether to show
 * it. List keeps the entry only on EPiServer versions below 6.1. GetGallaTixResourcePath returns
 * the folder of the current request.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Web.UI;
using EPiServer.PlugIn;
using GallaTix.Common;

namespace GallaTix.EPiServer
{
    [GuiPlugIn(DisplayName = "GallaTix", Area = PlugInArea.AdminMenu, Url = "~/GallaTix_Resource/GallaTixTreeTab.ascx", LanguagePath = "/admin/admingroup/addgroup")]
    public class GallaTixTreeTab : UserControl, ICustomPlugInLoader
    {
        public PlugInDescriptor[] List()
        {
            var plugIns = new PlugInDescriptor[0];
            try
            {
                // The assembly is found by a file location ending in EPiServer.dll; if none is
                // loaded, the null result throws and the catch returns no entries.
                var epiServerAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => !x.IsDynamic && x.Location.EndsWith(@"\EPiServer.dll", StringComparison.InvariantCultureIgnoreCase));

                // For example, file versions 5.2 or 6.0 keep the entry, while 6.1 or 7.0 return an
                // empty array.
                var isBelowEpi6Point1 = FileVersionInfo.GetVersionInfo(epiServerAssembly.Location).FileMajorPart < 6 ||
                                        (FileVersionInfo.GetVersionInfo(epiServerAssembly.Location).FileMajorPart == 6 && FileVersionInfo.GetVersionInfo(epiServerAssembly.Location).FileMinorPart < 1);
                
                if (isBelowEpi6Point1)
                {
                    plugIns = new[] { PlugInDescriptor.Load(GetType()) };
                }
                return plugIns;
            }
            catch
            {
                return plugIns;
            }   
        }

        public string GetGallaTixResourcePath()
        {

            // Drops the query string, then keeps everything up to and including the last slash;
            // "/a/b/page.ascx?x=1" gives "/a/b/".
            var result = WebUtility.Context.Request.RawUrl.Split('?')[0];
            result=result.Substring(0, result.LastIndexOf("/") + 1);
            return result;
        }
    }
}
