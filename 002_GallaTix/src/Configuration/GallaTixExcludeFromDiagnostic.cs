using System;

namespace GallaTix.Configuration
{
    /// <summary>
    /// Software may use this attribute to indicate that a member, class or interface should be ommited
    /// from diagnostic output. This "feature" is mainly related to the ConfigurationDiagnostic 
    /// which uses reflection to diagnose the configuration and could trigger instantiation
    /// of service implementations.
    /// </summary>
    internal class GallaTixExcludeFromDiagnostic : Attribute
    {
    }
}
