/*
 * Contract for a component that supplies an array of GallaTix service overrides.
 */
using GallaTix.Configuration;
using GallaTix.Extensions;
using GallaTix.Extensions.Internal;
using GallaTix.Factories;

namespace GallaTix.EPiServer
{
    public interface IEPiServerSupportInitialize
    {
        GallaTixServiceOverride[] GetServices();
    }
}
