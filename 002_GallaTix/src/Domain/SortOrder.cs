using System;
using System.Collections.Generic;
using System.Linq;
using GallaTix.Common;

namespace GallaTix.Domain
{
    /// <summary>
    /// Represents a sort order that is passed to Search Request
    /// </summary>
    public class SortOrder
    {
        internal SortOrder() { }

        /// <summary>
        /// Creates a new sort order.
        /// </summary>
        /// <param name="field">The field to sort on.</param>
        public SortOrder(String field) : this(field, SortDirection.Ascending) { }

        /// <summary>
        /// Creates a new sort order.
        /// </summary>
        /// <param name="field">The field to sort on.</param>
        /// <param name="sortDirection">The direction of the sort order.</param>
        public SortOrder(String field, SortDirection sortDirection)
            : this(field, sortDirection, false)
        {
            // Only this two-argument constructor, and the single-field one through it, marks the
            // order as built in; the three-argument constructor leaves BuiltIn false.
            BuiltIn = true;
        }

        /// <summary>
        /// Creates a new sort order.
        /// </summary>
        /// <param name="field">The field to sort on.</param>
        /// <param name="sortDirection">The direction of the sort order.</param>
        /// <param name="selected">Indicates whether or not the sort order is supposed to be applied.</param>
        public SortOrder(String field, SortDirection sortDirection, bool selected)
        {
            Field = field;
            SortDirection = sortDirection;
            Selected = selected;
        }

        /// <summary>
        /// Gets or sets the field that you want to sort on.
        /// </summary>
        public String Field { get; set; }

        /// <summary>
        /// Gets or sets the direction of the sort.
        /// </summary>
        public SortDirection SortDirection { get; set; }

        /// <summary>
        /// Gets or sets whether or not the sort order should by applied.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Gets or sets whether or not the ordering uses a builtin field or a user-defined 
        /// meta attribute.
        /// </summary>
        public bool BuiltIn { get; set; }


        /// <summary>
        /// Get the direction opposite of direction.
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public static SortDirection GetOppositeDirection(SortDirection direction)
        {
            return direction == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
        }

        /// <summary>
        /// Converts a string of the form 
        ///     DATE_DESCENDING,RELEVANCE_DESCENDING,AGE_ASCENDING, etc.
        /// into a collection of SortOrders.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static IEnumerable<SortOrder> ConvertStringToSelectedSortOrders(string s)
        {
            // Empty or null input yields an empty collection, not null.
            var sortOrders = new List<SortOrder>();
            if (string.IsNullOrEmpty(s))
            {
                return sortOrders;
            }

            var values = s.Split(',');
            foreach (var sorting in values)
            {
                // The trimmed value is discarded; trimming happens on the split parts instead.
                sorting.Trim();
                var pair = sorting.Split('_');
                // Entries without exactly one underscore are silently skipped, so a field name
                // containing "_" cannot be parsed.
                if (pair.Count() == 2)
                {
                    string fieldname = pair[0].Trim();
                    try
                    {
                        // An unknown direction makes the parser throw ArgumentException, and that
                        // entry is skipped.
                        SortDirection direction = EnumHelper.Parse<SortDirection>(pair[1].Trim());
                        // Parsed orders use the three-argument constructor, so they come out
                        // selected but not built in.
                        sortOrders.Add(new SortOrder(fieldname, direction, true));
                    }
                    catch (ArgumentException)
                    {
    
                    }
                }
            }
            return sortOrders;
        }

        /// <summary>
        /// Builds a sort order collection where sortOrders are matched against other collection
        /// (selectedFields) in order to set Selected property of the sortOrders accordingly.
        /// </summary>
        /// <param name="sortOrders">SortOrders to match against</param>
        /// <param name="selectedFields">Collection of sort orders. Each SortOrder in
        /// the return collection will have Selected set if its Fieldname matches the field name of a sort order in this collection.</param>
        /// <returns>An enumeration of sort orders.</returns>
        public static IEnumerable<SortOrder> BuildSortOrders(IEnumerable<SortOrder> sortOrders, IEnumerable<SortOrder> selectedFields)
        {
            var sortings = new List<SortOrder>();
            // Output keeps the order of sortOrders; null entries are dropped.
            foreach (var sortOrder in  sortOrders)
            {
                if (sortOrder != null)
                {
                    SortOrder found = null;
                    if (selectedFields != null)
                    {
                        // Fields match case-insensitively; when a field is selected, the selected
                        // entry's direction replaces the original one.
                        found = selectedFields.ToList<SortOrder>().FirstOrDefault(s => s.Field.Equals(sortOrder.Field, StringComparison.InvariantCultureIgnoreCase));
                    }

                    if (found == null)
                    {
                        // New instances are created, so the inputs are not modified; the new ones
                        // are not marked built in.
                        sortings.Add(new SortOrder(sortOrder.Field, sortOrder.SortDirection, false));
                    }
                    else
                    {
                        sortings.Add(new SortOrder(found.Field, found.SortDirection, true));
                    }
                }
            }
            return sortings;
        }

        /// <summary>
        /// Constructs a query language fragment from the sort order.
        /// </summary>
        /// <returns></returns>
        public string ToQueryLanguage()
        {

            var direction = SortDirection;
            // For date and relevance the engine's direction is inverted, so "relevance descending"
            // is sent without the reverse marker.
            if (Field.Equals("date") || Field.Equals("relevance"))
            {
                direction = GetOppositeDirection(direction);
            }
            // For a built-in descending field the string is "hidden:sort::field"; the Replace
            // collapses "::" to give "hidden:sort:field".
            return string.Format("hidden:sort{0}{1}{2}", (direction == SortDirection.Ascending ? ":reverse:" : ":"), (BuiltIn ? "" : ":meta:"), Field).Replace("::", ":");
        }

        /// <summary>
        /// Is Field equal and SortDirection
        /// </summary>
        /// <param name="otherObject"></param>
        /// <returns></returns>
        public override bool Equals(object otherObject)
        {
            // Different types compare unequal, so a subclass is never equal to a base SortOrder.
            if (otherObject == null || GetType() != otherObject.GetType())
            {
                return false;
            }
            var otherSorting = otherObject as SortOrder;
            return Field.Equals(otherSorting.Field, StringComparison.InvariantCultureIgnoreCase) && otherSorting.SortDirection == SortDirection;
        }

        /// <summary>
        /// Gets a hashcode based on Field and Direction.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The field is upper-cased, as Equals ignores case, so "Date" and "date" hash alike.
            return string.Format("{0}{1})",Field.ToUpperInvariant(),SortDirection).GetHashCode();
        }

        internal static SortOrder[] Create(string sortOrders)
        {
            var result = new List<SortOrder>();
            // Split always returns at least one element, so only the null or empty check can
            // trigger here.
            if (string.IsNullOrEmpty(sortOrders) || !sortOrders.Split('|').Any())
            {
                return new SortOrder[] { };
            }
            var parts = sortOrders.Split('|');
            foreach (var part in parts)
            {
                var fieldname = part.Split(';')[0];
                // Each part must have the form "field;direction"; a part without ";" throws
                // IndexOutOfRangeException.
                var direction = EnumHelper.Parse<SortDirection>(part.Split(';')[1]);
                // A "meta:" prefix marks a user-defined field; it is removed from the name and
                // clears BuiltIn.
                result.Add(new SortOrder(fieldname.Replace("meta:", ""), direction) { BuiltIn = !fieldname.Contains("meta:") });
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets a string fragment representing the sort order, on the form: field:direction
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Prefixes "meta:" for non-built-in fields, the reverse of the prefix handling in
            // Create.
            return string.Format("{0}{1}:{2}",(BuiltIn ? string.Empty : "meta:"),Field,SortDirection.ToString());
        }

    }
}
