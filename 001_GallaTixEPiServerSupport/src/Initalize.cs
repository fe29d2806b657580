using System.Collections.Generic;
using GallaTix.Extensions;
using GallaTix.Extensions.Internal;

// ReSharper disable once CheckNamespace
namespace GallaTix.EPiServer.Support {
    /// <summary>
    ///     Service initialiser for EPiServer support
    /// </summary>
    public class Initalize : IEPiServerSupportInitialize
    {
        /// <summary>
        /// Get service overrideses
        /// </summary>
        /// <returns>List of service overrides</returns>
        public GallaTixServiceOverride[] GetServices()
        {
            // Each entry here becomes one service override; callers receive the list as an array.
            var services = new List<GallaTixServiceOverride>();

            // Registers this version 5 helper as the implementation of IEPiServerVersionHelper,
            // overriding through IGallaTixOverridable.
            services.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IEPiServerVersionHelper>().ImplementedBy<EPiServerVersion5Helper>());

            return services.ToArray();
        }
    }
}
