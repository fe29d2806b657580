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
    public class SearchResponse : object, INotifyPropertyChanged {
        private HitPartition[] agesField;

        private int batchNumberField;

        private Bet[] betsField;

        private HitCategory[] catsField;

        private HitPartition[] docTypesField;

        private int firstField;

        private Hit[] hitsField;

        private Hit[] imageHitsField;

        private Time indexLastModifiedField;

        private HitPartition[] languagesField;

        private HitCategory[] matchingCatsField;

        private string messageField;

        private int nBatchField;

        private int nHitsBatchField;

        private int nHitsField;

        private bool okField;

        private string queryField;

        private QueryRefinement[] queryRefinementsField;

        private int responseIdField;

        private Spell[] spellsField;
        
        /// <remarks/>
        [XmlArray(IsNullable=true, Order=14)]
        public HitPartition[] ages {
            get {
                return this.agesField;
            }
            set {
                this.agesField = value;
                this.RaisePropertyChanged("ages");
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=6)]
        public int batchNumber {
            get {
                return this.batchNumberField;
            }
            set {
                this.batchNumberField = value;
                this.RaisePropertyChanged("batchNumber");
            }
        }
        
        /// <remarks/>
        [XmlArray(IsNullable=true, Order=15)]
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
        [XmlArray(IsNullable=true, Order=10)]
        public HitCategory[] cats {
            get {
                return this.catsField;
            }
            set {
                this.catsField = value;
                this.RaisePropertyChanged("cats");
            }
        }
        
        /// <remarks/>
        [XmlArray(IsNullable=true, Order=13)]
        public HitPartition[] docTypes {
            get {
                return this.docTypesField;
            }
            set {
                this.docTypesField = value;
                this.RaisePropertyChanged("docTypes");
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=4)]
        public int first {
            get {
                return this.firstField;
            }
            set {
                this.firstField = value;
                this.RaisePropertyChanged("first");
            }
        }
        
        /// <remarks/>
        [XmlArray(IsNullable=true, Order=8)]
        public Hit[] hits {
            get {
                return this.hitsField;
            }
            set {
                this.hitsField = value;
                this.RaisePropertyChanged("hits");
            }
        }
        
        /// <remarks/>
        [XmlArray(IsNullable=true, Order=9)]
        public Hit[] imageHits {
            get {
                return this.imageHitsField;
            }
            set {
                this.imageHitsField = value;
                this.RaisePropertyChanged("imageHits");
            }
        }
        
        /// <remarks/>
        [XmlElement(IsNullable=true, Order=19)]
        public Time indexLastModified {
            get {
                return this.indexLastModifiedField;
            }
            set {
                this.indexLastModifiedField = value;
                this.RaisePropertyChanged("indexLastModified");
            }
        }
        
        /// <remarks/>
        [XmlArray(IsNullable=true, Order=12)]
        public HitPartition[] languages {
            get {
                return this.languagesField;
            }
            set {
                this.languagesField = value;
                this.RaisePropertyChanged("languages");
            }
        }
        
        /// <remarks/>
        [XmlArray(IsNullable=true, Order=11)]
        public HitCategory[] matchingCats {
            get {
                return this.matchingCatsField;
            }
            set {
                this.matchingCatsField = value;
                this.RaisePropertyChanged("matchingCats");
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=1)]
        public string message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
                this.RaisePropertyChanged("message");
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=7)]
        public int nBatch {
            get {
                return this.nBatchField;
            }
            set {
                this.nBatchField = value;
                this.RaisePropertyChanged("nBatch");
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=3)]
        public int nHits {
            get {
                return this.nHitsField;
            }
            set {
                this.nHitsField = value;
                this.RaisePropertyChanged("nHits");
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=5)]
        public int nHitsBatch {
            get {
                return this.nHitsBatchField;
            }
            set {
                this.nHitsBatchField = value;
                this.RaisePropertyChanged("nHitsBatch");
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=2)]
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
        [XmlElement(Order=0)]
        public string query {
            get {
                return this.queryField;
            }
            set {
                this.queryField = value;
                this.RaisePropertyChanged("query");
            }
        }

        /// <remarks/>
        [XmlArray(IsNullable=true, Order=17)]
        [XmlArrayItem("queryRefinements")]
        public QueryRefinement[] queryRefinements {
            get {
                return this.queryRefinementsField;
            }
            set {
                this.queryRefinementsField = value;
                this.RaisePropertyChanged("queryRefinements");
            }
        }

        /// <remarks/>
        [XmlElement(Order=18)]
        public int responseId {
            get {
                return this.responseIdField;
            }
            set {
                this.responseIdField = value;
                this.RaisePropertyChanged("responseId");
            }
        }

        /// <remarks/>
        [XmlArray(IsNullable=true, Order=16)]
        public Spell[] spells {
            get {
                return this.spellsField;
            }
            set {
                this.spellsField = value;
                this.RaisePropertyChanged("spells");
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
