/*
 * Serves GallaTix UI files embedded in this assembly as if they were files under the web
 * application. Start registers AssemblyResourceProvider, which claims paths under a
 * GallaTix_Resource folder beneath either the EPiServer UI url or the site root. When no
 * FileInformation.aspx exists on disk, Start also registers LegacyFileInformationProvider for that
 * one page. Both providers answer claimed paths with AssemblyResourceVirtualFile, which finds the
 * embedded resource by file name, and pass every other path to the previous provider. Claimed
 * files get no cache dependency and a hash that changes on each call.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using EPiServer.PlugIn;

namespace GallaTix.EPiServer
{
    public class SingleAssemblyInitPlugin : PlugInAttribute
    {

        internal class AssemblyResourceVirtualFile:VirtualFile
        {
            private string path;
            
            public AssemblyResourceVirtualFile(string virtualPath)
                : base(virtualPath)
            {
                // Stored in app-relative form, such as ~/GallaTix_Resource/style.css; only its
                // last segment is used.
                path = VirtualPathUtility.ToAppRelative(virtualPath);
            }


            /// <summary>
            /// When overridden in a derived class, returns a read-only stream to the virtual resource.
            /// </summary>
            /// <returns>
            /// A read-only stream to the virtual file.
            /// </returns>
            public override Stream Open()
            {
                // The last path segment is matched as a suffix of the manifest resource names, so
                // the first name ending in, for example, GallaTixTreeTab.ascx is served; no match
                // gives HTTP 404.
                var parts = path.Split('/').ToList();
                var resource = parts.Last();
                var assembly = GetType().Assembly;

                var actualResourceKey = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resource));
                if (actualResourceKey == null)
                    throw new HttpException(404, "File not found.");
                return assembly.GetManifestResourceStream(actualResourceKey);
            }
        }

        public static void Start()
        {
            // The resource provider is registered first; if that registration throws
            // InvalidOperationException, the legacy page setup is skipped as well.
            try
            {
                HostingEnvironment.RegisterVirtualPathProvider(new AssemblyResourceProvider());
                SetupLegacyFileInformationVpp();
            }
            catch (InvalidOperationException)
            {
            }
        }


        static void SetupLegacyFileInformationVpp()
        {
            var legacyFileInformationPath = Path.Combine(HostingEnvironment.ApplicationVirtualPath, "GallaTix/FileInformation.aspx");
            // A physical FileInformation.aspx takes precedence, so the provider is registered only
            // when the mapped file is absent.
            if(!File.Exists(HostingEnvironment.MapPath(legacyFileInformationPath)))
            {
                HostingEnvironment.RegisterVirtualPathProvider(new LegacyFileInformationProvider());
            }
        }

        public class AssemblyResourceProvider : VirtualPathProvider
        {
            static string _uiUrl;

            internal static string UiUrl
            {
                get
                {
                    // Computed once and cached; the setter can replace it, but providers already
                    // built keep the resource path derived when they were constructed.
                    if (string.IsNullOrEmpty(_uiUrl))
                    {
                        _uiUrl = global::EPiServer.Configuration.Settings.Instance.UIUrl.ToString();
                        // A trailing /CMS/ is cut off, then an absolute URL is reduced to its
                        // path; a UI url whose path is /ui/CMS/ becomes ~/ui.
                        if (_uiUrl.EndsWith("/CMS/", StringComparison.InvariantCultureIgnoreCase))
                            _uiUrl = _uiUrl.Remove(_uiUrl.LastIndexOf("/CMS/", StringComparison.InvariantCultureIgnoreCase)); 
                        if (UI.UrlBuilder.IsAbsoluteUrl(_uiUrl))
                            _uiUrl = GetRelativeUrl(_uiUrl);
                    }
                    return _uiUrl;
                }
                set
                {
                    _uiUrl = value;
                }
            }

            private static string GetRelativeUrl(string fullUrl)
            {
                // Returns the input unchanged when it cannot be parsed as a URI.
                try
                {
                    Uri uri = new Uri(fullUrl);
                    return string.Format("~{0}", uri.AbsolutePath);
                }
                catch (Exception e)
                {
                    return fullUrl;
                }
            }

            /// <summary>
            /// Evaluated per instance when the provider is constructed, giving for example
            /// ~/ui/GallaTix_Resource/.
            /// </summary>
            private string _resPathv6v7 = string.Format("{0}/GallaTix_Resource/", UiUrl);
            private string _resPathv5 = "~/GallaTix_Resource/";

            bool IsAppResourcePath(string virtualPath)
            {
                // When reading the current request's URL throws HttpException, no path is claimed,
                // so outside a request every path falls through to the previous provider.
                try
                {
                    var url = Common.WebUtility.Context.Request.RawUrl;
                }
                catch (HttpException)
                {
                    return false;
                }

                // The UI-based folder is compared in app-relative form, but the root folder is
                // compared against the absolute form of ~/GallaTix_Resource/. In an application at
                // /app, the path must therefore start with /app/GallaTix_Resource/.
                if (VirtualPathUtility.ToAppRelative(virtualPath).StartsWith(_resPathv6v7, StringComparison.InvariantCultureIgnoreCase))
                    return true;
                return virtualPath.StartsWith(VirtualPathUtility.ToAbsolute(_resPathv5), StringComparison.InvariantCultureIgnoreCase);
            }

            public override bool FileExists(string virtualPath)
            {
                // Claimed paths are reported as existing even when no matching resource is
                // embedded; Open then reports 404.
                return IsAppResourcePath(virtualPath) || base.FileExists(virtualPath);
            }

            public override VirtualFile GetFile(string virtualPath)
            {
                if (IsAppResourcePath(virtualPath))
                {
                    return new AssemblyResourceVirtualFile(virtualPath);
                }

                return base.GetFile(virtualPath);
            }
            
            public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
            {
                if (IsAppResourcePath(virtualPath))
                {
                    // Returning null means no dependency, so ASP.NET watches no file for a claimed
                    // path.
                    return null;
                }

                return base.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);
            }

            public override string GetFileHash(string virtualPath, IEnumerable virtualPathDependencies)
            {
                if (IsAppResourcePath(virtualPath))
                {
                    // returning a "time stamp" to bust asp.net cache
                    return string.Format("{0}_{1}", virtualPath, DateTime.UtcNow);
                }

                return base.GetFileHash(virtualPath, virtualPathDependencies);
            }

        }


        public class LegacyFileInformationProvider : VirtualPathProvider
        {
            bool IsAppResourcePath(string virtualPath)
            {
                // Matches by prefix, so any app-relative path starting with
                // ~/GallaTix/FileInformation.aspx is claimed. Unlike the resource provider, it
                // does not need a current request.
                return VirtualPathUtility.ToAppRelative(virtualPath).StartsWith("~/GallaTix/FileInformation.aspx", StringComparison.InvariantCultureIgnoreCase);
            }

            public override bool FileExists(string virtualPath)
            {
                return IsAppResourcePath(virtualPath) || base.FileExists(virtualPath);
            }

            public override VirtualFile GetFile(string virtualPath)
            {
                if (IsAppResourcePath(virtualPath))
                {
                    return new AssemblyResourceVirtualFile(virtualPath);
                }

                return base.GetFile(virtualPath);
            }

            public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
            {
                if (IsAppResourcePath(virtualPath))
                {
                    return null;
                }

                return base.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart);
            }

            public override string GetFileHash(string virtualPath, IEnumerable virtualPathDependencies)
            {
                if (IsAppResourcePath(virtualPath))
                {
                    // returning a "time stamp" to bust asp.net cache
                    return string.Format("{0}_{1}", virtualPath, DateTime.UtcNow);
                }

                return base.GetFileHash(virtualPath, virtualPathDependencies);
            }
           

        }
    }
}
