using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace GallaTix.Domain.WebService
{

    /// <remarks/>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(WrapperName = "Ping", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    public class PingRequest {
    }
}
