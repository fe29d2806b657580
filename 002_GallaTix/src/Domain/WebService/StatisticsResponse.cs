using System.Diagnostics.CodeAnalysis;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace GallaTix.Domain.WebService
{

    /// <remarks/>
    [GeneratedCode("System.Xml", "4.0.30319.17626")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:gallatix")]
    public class StatisticsResponse : object, INotifyPropertyChanged {
        
        private string jsonResponseField;
        
        /// <remarks/>
        [XmlElement(Order=0)]
        public virtual string jsonResponse {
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
