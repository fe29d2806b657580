/*
 * Event data carrying a search index name and a query string.
 */
namespace GallaTix.UI.Events
{
    using System;

    public class SearchDataEventArgs : EventArgs
    {
        public string SearchIndexName { get; set; }

        public string Query { get; set; }
    }
}
