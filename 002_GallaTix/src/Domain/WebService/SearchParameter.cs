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
    public class SearchParameter : object, INotifyPropertyChanged {
        private string keyField;
        private string valueField;

        /// <remarks/>
        [XmlElement(Order=0)]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
                this.RaisePropertyChanged("key");
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=1)]
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
                this.RaisePropertyChanged("value");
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
