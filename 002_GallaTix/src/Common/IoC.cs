using System.Collections.Generic;
using System.Linq;
using Castle.MicroKernel.Resolvers.SpecializedResolvers;
using Castle.Windsor;

namespace GallaTix.Common
{
    /// <summary>
    /// The root container of the global services, and one child container per search index, so
    /// that an index resolves the global services through its parent.
    /// </summary>
    public static class IoC
    {
        private static IWindsorContainer _container;
        private static Dictionary<string, IWindsorContainer> _subContainers = new Dictionary<string, IWindsorContainer>();

        public static IWindsorContainer Container
        {
            get { return _container ?? (_container = Create()); }
        }

        public static IDictionary<string, IWindsorContainer> SubContainers
        {
            get { return _subContainers; }
        }

        public static void Reset()
        {
            if (_container != null)
                _container.Dispose();
            _container = null;
            _subContainers = new Dictionary<string, IWindsorContainer>();
        }

        public static void AddSearchIndexSubContainer(string searchIndexName)
        {
            var subContainer = Create();
            Container.AddChildContainer(subContainer);
            _subContainers.Add(searchIndexName, subContainer);
        }

        public static IWindsorContainer SearchIndexContainer(string searchIndexName)
        {
            IWindsorContainer subContainer;
            if (!_subContainers.TryGetValue(searchIndexName, out subContainer))
                throw new KeyNotFoundException(string.Format("No search index named '{0}' is registered.", searchIndexName));
            return subContainer;
        }

        /// <summary>
        /// Every implementation of T registered in any search index.
        /// </summary>
        public static T[] GetAll<T>()
        {
            return _subContainers.Values.SelectMany(c => c.Kernel.GetHandlers(typeof(T)).Select(h => (T)c.Resolve(h.ComponentModel.Name, typeof(T)))).ToArray();
        }

        /// <summary>
        /// T from the first registered search index.
        /// </summary>
        public static T GetFirst<T>()
        {
            return _subContainers.Values.First().Resolve<T>();
        }

        private static IWindsorContainer Create()
        {
            var container = new WindsorContainer();
            // Array and list dependencies, such as the handler's commands, get every implementation.
            container.Kernel.Resolver.AddSubResolver(new CollectionResolver(container.Kernel, true));
            return container;
        }
    }
}
