/*
 * Supplies the EPiServer 7 service overrides under IGallaTixOverridable. The version helper
 * interface maps to EPiServerVersion7Helper and the events manager base maps to
 * EPiServer7EventsManager, returned as an array in that order.
 */
using System.Collections.Generic;
using GallaTix.Extensions;
using GallaTix.Extensions.Internal;

namespace GallaTix.EPiServer.Support.v7_0
{
    public class Initalize : IEPiServerSupportInitialize
    {
        public GallaTixServiceOverride[] GetServices()
        {
            List<GallaTixServiceOverride> services = new List<GallaTixServiceOverride>();
            services.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<IEPiServerVersionHelper>().ImplementedBy<EPiServerVersion7Helper>());
            services.Add(GallaTixServiceOverride<IGallaTixOverridable>.For<EPiServerEventsManager>().ImplementedBy<EPiServer7EventsManager>());
            return services.ToArray();
        }
    }
}
