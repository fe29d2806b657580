/*
 * Works out which page links a paginator shows around the current page. It builds a window of page
 * entries, each with its URL and a selected flag, plus a hidden placeholder just before or after
 * the window when pages lie beyond it. Page numbers are 1-based, and every URL is built by setting
 * the "pn" parameter on the shared UrlBuilder. Previous and next URLs exist only when a
 * neighbouring page does.
 */
using System.Collections.Generic;


namespace GallaTix.UI
{
    public class PaginationPage
    {
        public PaginationPage(int pageNumber, string url, bool isSelected, bool isHidden)
        {
            this.pageNumber = pageNumber;
            this.url = url;
            this.isHidden = isHidden;
            this.isSelected = isSelected;
        }

        public PaginationPage(int pageNumber, string url, bool isSelected)
            :this(pageNumber, url, isSelected, false)
        {
        }

        /// <summary>
        /// A single shared placeholder, with page number -1 and no URL, stands for a gap in the
        /// paginator.
        /// </summary>
        public static PaginationPage Hidden = new PaginationPage(-1, string.Empty, false, true);
        
        public int PageNumber
        {
            get { return pageNumber; }
        }

        public bool IsSelected
        {
            get { return isSelected; }
        }

        public bool IsHidden
        {
            get { return isHidden; }
        }

        public string Url
        {
            get { return url; }
        }
        
        private readonly string url;
        private readonly bool isHidden;
        private readonly bool isSelected;
        private readonly int pageNumber;
    }
    
    public class PaginationPages : List<PaginationPage>
    {
        /// <summary>
        /// nVisiblePages is the window width, paginationNumber the current 1-based page, and
        /// totalNumberOfPaginationPages the page count; the list is filled here, once.
        /// </summary>
        public PaginationPages(int nVisiblePages, int paginationNumber, int totalNumberOfPaginationPages, UrlBuilder urlBuilder)
        {
            this.nVisiblePageLinks = nVisiblePages;
            this.paginationNumber = paginationNumber;
            this.totalNumberOfPaginationPages = totalNumberOfPaginationPages;
            this.urlBuilder = urlBuilder;
            CreatePageLinks();
        }

        public bool PreviousExist
        {
            get{return paginationNumber > 1;}
        }

        public bool NextExist
        {
            get{return paginationNumber < totalNumberOfPaginationPages;}
        }
        
        public string PreviousUrl
        {
            get{ return PreviousExist ? CreateUrl(paginationNumber - 1) : null; }
        }

        public string NextUrl
        {
            get { return NextExist ? CreateUrl(paginationNumber + 1) : null; }
        }
        
        public int NVisiblePageLinks
        {
            get{ return nVisiblePageLinks; }
        }
        
        /// <summary>
        /// -1 adds the hidden placeholder; any other number adds a page, marked selected when it is
        /// the current page.
        /// </summary>
        private void Add(int batchNumber)
        {
            if (batchNumber == -1)
            {
                base.Add(PaginationPage.Hidden);
                return;
            }
            
            base.Add(new PaginationPage(batchNumber, CreateUrl(batchNumber), (paginationNumber == batchNumber)));
        }
        
        private void CreatePageLinks()
        {
            // Trace with 10 visible links and page 10 of 30: visibleToBeShown is 9, middle 4,
            // pgNum 9, firstPage 5 and maxPage 14, so the loop adds a placeholder at index 4,
            // pages 6 to 15, and a placeholder at index 15.
            var visibleToBeShown = nVisiblePageLinks - 1;
            int middle = (visibleToBeShown / 2);
            int pgNum = paginationNumber - 1;
            int hitsPages = totalNumberOfPaginationPages;
            if (visibleToBeShown > hitsPages)
                visibleToBeShown = hitsPages;

            int firstPage = pgNum - middle;
            
            if (firstPage < 0)
                firstPage = 0;

            int maxPage = firstPage + visibleToBeShown;
            
            // Near the end the window is moved back so it stops at the last page; for example,
            // page 30 of 30 gives firstPage 21 and pages 22 to 30.
            if (maxPage > hitsPages)
            {
                maxPage = hitsPages;
                firstPage = (hitsPages < visibleToBeShown ? 0 : hitsPages - visibleToBeShown);
            }

            // Indexes are 0-based and pages are i + 1; the window runs from firstPage to maxPage
            // inclusive.
            for (int i = 0; i < hitsPages; i++)
            {

                if (i < firstPage)
                {
                    // Only the index right before the window and the one right after it add a
                    // placeholder, so at most one gap shows on each side.
                    if (i - firstPage == -1)
                        Add(-1);
                }
                else if (i > maxPage)
                {
                    if (maxPage - i == -1)
                        Add(-1);
                }
                else
                {
                    Add(i + 1);
                }
            }
        }

        private string CreateUrl(int batchNumber)
        {
            // This changes the builder that was passed in, which keeps the last page number set.
            urlBuilder.SetPrefixParam("pn", batchNumber.ToString());
            return urlBuilder.BuildUrl();
        }

        private readonly int paginationNumber;
        private readonly int totalNumberOfPaginationPages;
        private readonly UrlBuilder urlBuilder;
        private readonly int nVisiblePageLinks;
    }
}
