/*
 * Runs the registrars that BootStrapper.Initialize resolves from the container: global services
 * first, then search indexes, each given the same configuration.
 */
using GallaTix.Extensions;

namespace GallaTix.Configuration
{
    internal class BootstrapperRegistrar : GallaTix.Configuration.IGlobalService, IGallaTixOverridable
    {
        private readonly GlobalServicesRegistrar _globalServicesRegistrar;

        private readonly SearchIndexRegistrar _searchIndexRegistrar;
        /// <summary>
        /// The container supplies both registrars when BootStrapper resolves this class.
        /// </summary>
        public BootstrapperRegistrar(GlobalServicesRegistrar globalServicesRegistrar, SearchIndexRegistrar searchIndexRegistrar)
        {
            _globalServicesRegistrar = globalServicesRegistrar;
            _searchIndexRegistrar = searchIndexRegistrar;
        }

        public void Initialize(GallaTixConfiguration configuration)
        {
            _globalServicesRegistrar.Register(configuration);
            _searchIndexRegistrar.Register(configuration);
        }
    }
}
