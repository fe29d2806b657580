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
    public class QueryCompletionResponse : object, INotifyPropertyChanged {
        
        private string jsonResponseField;
        
        /// <remarks/>
        [XmlElement(Order=0)]
        public string jsonResponse {
            get {
                return this.jsonResponseField;
            }
            set {
                this.jsonResponseField = value;
                this.RaisePropertyChanged("jsonResponse");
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
