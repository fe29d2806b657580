/*
 * Holds the search index elements of a configuration section as a typed collection. It creates a
 * fresh element for each entry and keys every element by its Name.
 */
using System.Configuration;

namespace GallaTix.Configuration
{
    public class SearchIndexConfigurationCollection : ConfigurationElementCollection
    {
        public SearchIndexConfigurationElement this[int index]
        {
            get
            {
                return BaseGet(index) as SearchIndexConfigurationElement;
            }
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                // BaseAdd inserts at the index, so without the removal above, the old element
                // would stay and move one position later.
                BaseAdd(index, value);
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new SearchIndexConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((SearchIndexConfigurationElement)element).Name;
        }
    }
}
