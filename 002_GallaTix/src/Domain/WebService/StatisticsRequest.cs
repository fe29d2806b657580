using System.Diagnostics.CodeAnalysis;
namespace GallaTix.Domain.WebService
{
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17626")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:gallatix")]
public class StatisticsRequest : object, System.ComponentModel.INotifyPropertyChanged {
    
    private int versionField;
    
    private string userTokensField;
    
    private SearchParameter[] parametersField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Order=0)]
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
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
    public string userTokens {
        get {
            return this.userTokensField;
        }
        set {
            this.userTokensField = value;
            this.RaisePropertyChanged("userTokens");
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("parameters", Order=2)]
    public SearchParameter[] parameters {
        get {
            return this.parametersField;
        }
        set {
            this.parametersField = value;
            this.RaisePropertyChanged("parameters");
        }
    }
    
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    
    protected void RaisePropertyChanged(string propertyName) {
        System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
        if ((propertyChanged != null)) {
            propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
}
