using System.Configuration;

namespace GallaTix.Configuration
{
    /// <summary>
    /// A constructor or property value for a component: &lt;add name="…" value="…"/&gt;.
    /// </summary>
    public class ParameterConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)base["name"]; }
        }

        [ConfigurationProperty("value", IsRequired = true)]
        public string Value
        {
            get { return (string)base["value"]; }
        }
    }
}
