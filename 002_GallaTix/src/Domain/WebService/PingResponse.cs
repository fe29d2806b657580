using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace GallaTix.Domain.WebService
{

    /// <remarks/>
    [MessageContract(WrapperName = "PingResponse", WrapperNamespace = "urn:gallatix", IsWrapped = true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public class PingResponse {

        /// <remarks/>
        [MessageBodyMember(Namespace = "urn:gallatix", Order = 0)]
        [XmlElement(IsNullable = true)]
        public bool? r;

        /// <remarks/>
        public PingResponse() {
        }

        /// <remarks/>
        public PingResponse(bool? r) {
            this.r = r;
        }
    }
}
