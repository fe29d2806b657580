/*
 * Gives the configuration system a typed collection of component elements. It creates one element
 * for each entry it reads and keys each by its Name.
 */
using System.Configuration;

namespace GallaTix.Configuration
{
    public class ComponentsConfigurationCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ComponentConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ComponentConfigurationElement)element).Name;
        }

        public ComponentConfigurationElement this[int index]
        {
            get
            {
                return BaseGet(index) as ComponentConfigurationElement;
            }
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                // The element already at this index is removed first, so the new one takes its
                // place instead of pushing it one slot down.
                BaseAdd(index, value);
            }
        }
    }
}
