using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;

namespace GallaTix.Domain.WebService
{

    /// <remarks/>
    [GeneratedCode("ignore", "9.0")]
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlType(Namespace = "urn:gallatix")]
    public class QueryRefinement : object, INotifyPropertyChanged
    {
        private string newTermsField;

        private string queryField;
        
        /// <remarks/>
        [XmlElement(Order=1)]
        public string newTerms {
            get {
                return this.newTermsField;
            }
            set {
                this.newTermsField = value;
                this.RaisePropertyChanged("newTerms");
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

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static IEnumerable<Domain.QueryRefinement> Create(QueryRefinement[] queryRefinements)
        {
            if (queryRefinements == null || queryRefinements.Count() == 0)
                return new List<Domain.QueryRefinement>();

            var i = 1;
            var dtos = queryRefinements.ToList().ConvertAll(x => new Domain.QueryRefinement(i++) { Term = x.newTerms, Query = x.query });
            
            return dtos;
        }
    }
}
