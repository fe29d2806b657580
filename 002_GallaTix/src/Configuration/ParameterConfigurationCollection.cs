/*
 * Gives the configuration system a typed collection of parameter elements. It builds a new element
 * for each entry read and uses the element's Name as its key.
 */
using System.Configuration;

namespace GallaTix.Configuration
{
    public class ParameterConfigurationCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ParameterConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ParameterConfigurationElement)element).Name;
        }

        public ParameterConfigurationElement this[int index]
        {
            get
            {
                return BaseGet(index) as ParameterConfigurationElement;
            }
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                // Removing the existing element first makes the setter a replacement, not an
                // insert that would shift later elements along.
                BaseAdd(index, value);
            }
        }
    }
}
