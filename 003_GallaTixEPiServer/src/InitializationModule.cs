/*
 * Boots GallaTix at most once per application domain, under a lock and with no service overrides.
 */
using GallaTix.Configuration;
using GallaTix.Extensions.Internal;
using EPiServer.PlugIn;

namespace GallaTix.EPiServer
{
    [PagePlugIn("GallaTix", "GallaTix Plugin Initialization")]
    public class InitializationModule
    {
        static object lockObject = new object();

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// optionFlag is not used. The configuration is read on every call. When AutoConfigure is
        /// false, nothing is booted and IsInitialized stays false, so a later call checks again.
        /// </summary>
        public static void Initialize(int optionFlag)
        {
            lock (lockObject)
            {
                var configSection = GallaTixConfigurationSection.Get();
                var autoconfigure = configSection.AutoConfigure;
                if (!IsInitialized)
                {
                    if (autoconfigure)
                    {
                        BootStrapper.Initialize(new EPiServerGallaTixConfiguration(new GallaTixServiceOverride[0]) { InitializedBy = InitializationTypes.Core });

                        IsInitialized = true;
                    }
                }
            }
        }
    }
}
