using System.Linq;
using System.Text;

namespace GallaTix.Domain
{
    /// <summary>
    /// A Facet value.
    /// </summary>
    public class FacetValue
    {
        /// <summary>
        /// The identifier of the Facet Value.
        /// </summary>
        public int Id { get; internal set; }

        /// <summary>
        /// The text of the Facet Value.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The unique key for this Facet Value.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The number of search results found within this Facet.
        /// </summary>
        public int NumberOfHits { get; set; }

        /// <summary>
        /// The total number of hits for a search results within this Facet, even
        /// where used in combination with other Facets.
        /// </summary>
        public int TotalNumberOfHits { get; set; }

        /// <summary>
        /// The service-side id, used in requests and hit matching, distinct from the public Id.
        /// </summary>
        internal int InternalID { get; set; }

        /// <summary>
        /// the Owner facet of this value.
        /// </summary>
        public Facet Facet { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is selected ("active").
        /// </summary>
        /// <value>
        ///   <c>true</c> if selected; otherwise, <c>false</c>.
        /// </value>
        public bool Selected { get; set; }

        /// <summary>
        /// Converts into string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("value={0},text={1},internalId={2}", Id, Text, InternalID));
            return sb.ToString();
        }
        
        /// <summary>
        /// Equality is by Id only; text, hits and owner facet are ignored, so values of different
        /// facets with the same Id are equal.
        /// </summary>
        public override bool Equals(object otherObject)
        {
            // Object compared to is not a FacetValue
            if (otherObject == null || this.GetType() != otherObject.GetType())
            {
                return false;
            }

            FacetValue fv = (FacetValue)otherObject;
            // Equal values always share a hash, since both use Id alone.
            return this.Id == fv.Id;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
