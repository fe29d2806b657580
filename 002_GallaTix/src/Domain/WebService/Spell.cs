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
    public class Spell : object, INotifyPropertyChanged {
        private bool autoCorrectField;

        private string htmlspellField;

        private string spellField;
        
        /// <remarks/>
        [XmlElement(Order=2)]
        public bool autoCorrect {
            get {
                return this.autoCorrectField;
            }
            set {
                this.autoCorrectField = value;
                this.RaisePropertyChanged("autoCorrect");
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=1)]
        public string htmlspell {
            get {
                return this.htmlspellField;
            }
            set {
                this.htmlspellField = value;
                this.RaisePropertyChanged("htmlspell");
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=0)]
        public string spell {
            get {
                return this.spellField;
            }
            set {
                this.spellField = value;
                this.RaisePropertyChanged("spell");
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
