using System.Diagnostics.CodeAnalysis;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GallaTix.Domain.WebService
{

    /// <remarks/>
    [GeneratedCode("ignore", "9.0")]
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlType(Namespace="urn:gallatix")]
    public class QueryCompletionRequest : object, INotifyPropertyChanged {
        
        private int versionField;

        private SearchParameter[] parametersField = new SearchParameter[0];
        
        /// <remarks/>
        [XmlElement(Order=0)]
        public int version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
                this.RaisePropertyChanged("version");
            }
        }
        
        /// <remarks/>
        [XmlElement("parameters", Order=1)]
        public SearchParameter[] parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
                this.RaisePropertyChanged("parameters");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
