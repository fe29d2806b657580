/*
 * Reads one component entry from configuration and turns it into a GallaTixServiceOverride that
 * pairs a service type with its implementation. TypeNameConverter converts the service and
 * implementation attributes to Type objects when the configuration is read. Each nested parameter
 * becomes a Windsor config-value dependency.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using Castle.MicroKernel.Registration;
using GallaTix.Extensions.Internal;

namespace GallaTix.Configuration
{
    /// <summary>
    /// A service override from the configuration:
    /// &lt;add name="…" service="Type, Assembly" implementation="Type, Assembly"&gt;&lt;parameters&gt;…&lt;/parameters&gt;&lt;/add&gt;.
    /// </summary>
    public class ComponentConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)base["name"]; }
        }

        [ConfigurationProperty("service", IsRequired = true)]
        [TypeConverter(typeof(TypeNameConverter))]
        public Type Service
        {
            get { return (Type)base["service"]; }
        }

        [ConfigurationProperty("implementation", IsRequired = true)]
        [TypeConverter(typeof(TypeNameConverter))]
        public Type Implementation
        {
            get { return (Type)base["implementation"]; }
        }

        [ConfigurationProperty("parameters")]
        public ParameterConfigurationCollection Parameters
        {
            get { return (ParameterConfigurationCollection)base["parameters"]; }
        }

        public GallaTixServiceOverride ToGallaTixOverride()
        {
            // Each parameter element becomes Dependency.OnConfigValue(name, value), cast to
            // Parameter, and the list keeps the order of the elements.
            return new GallaTixServiceOverride(Service, Implementation,
                Parameters.Cast<ParameterConfigurationElement>().Select(p => (Parameter)Dependency.OnConfigValue(p.Name, p.Value)).ToList());
        }
    }
}
