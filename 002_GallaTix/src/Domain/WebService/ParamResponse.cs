using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace GallaTix.Domain.WebService
{

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("ignore", "9.0")]
[System.SerializableAttribute()]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:gallatix")]
public class ParamResponse : object, System.ComponentModel.INotifyPropertyChanged {
    
    private Age[] agesField;
    
    private Bet[] betsField;
    
    private Category[] catsField;
    
    private DateInfo datesField;
    
    private DocType[] docsField;
    
    private Lang[] langsField;
    
    private bool notUpdatedField;
    
    private bool okField;
    
    private System.DateTime timeField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=7)]
    public Age[] ages {
        get {
            return this.agesField;
        }
        set {
            this.agesField = value;
            this.RaisePropertyChanged("ages");
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=4)]
    public Bet[] bets {
        get {
            return this.betsField;
        }
        set {
            this.betsField = value;
            this.RaisePropertyChanged("bets");
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=3)]
    public Category[] cats {
        get {
            return this.catsField;
        }
        set {
            this.catsField = value;
            this.RaisePropertyChanged("cats");
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
    public DateInfo dates {
        get {
            return this.datesField;
        }
        set {
            this.datesField = value;
            this.RaisePropertyChanged("dates");
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=5)]
    public DocType[] docs {
        get {
            return this.docsField;
        }
        set {
            this.docsField = value;
            this.RaisePropertyChanged("docs");
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=8)]
    public Lang[] langs {
        get {
            return this.langsField;
        }
        set {
            this.langsField = value;
            this.RaisePropertyChanged("langs");
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Order=1)]
    public bool notUpdated {
        get {
            return this.notUpdatedField;
        }
        set {
            this.notUpdatedField = value;
            this.RaisePropertyChanged("notUpdated");
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Order=0)]
    public bool ok {
        get {
            return this.okField;
        }
        set {
            this.okField = value;
            this.RaisePropertyChanged("ok");
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Order=2)]
    public System.DateTime time {
        get {
            return this.timeField;
        }
        set {
            this.timeField = value;
            this.RaisePropertyChanged("time");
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
