/*
 * Computes the row window for one page of results and starts a header carrying the total count,
 * page size and zero-based page.
 */
using System.Text;


namespace BelleRia
{
	/// <summary>
	/// Grid 的摘要说明。
	/// </summary>
	public class Grid
	{
        public int BeginRow = 0; 
        public int EndRow = 0;
        public int PageSize = 0;
		public int TotalCounts = 0;
		public System.Text.StringBuilder GridHead = new StringBuilder();

        public Grid()
		{ }
		public Grid(int pageSize, int CurrentPage, int TotalCount)
		{
            StringBuilder sb = new StringBuilder();

            PageSize = (pageSize > 0) ? pageSize : 20;
            CurrentPage--;
            CurrentPage = (CurrentPage < 0) ? 0 : CurrentPage;
            // Clamps past-the-end pages to the last page; e.g. size 10, page 5, 23 rows give
            // BeginRow 20, EndRow 23 (exclusive).
            BeginRow = (CurrentPage * PageSize >= TotalCount) ? ((TotalCount - 1) / PageSize) * PageSize : CurrentPage * PageSize;
            EndRow = ((BeginRow + PageSize) > TotalCount) ? TotalCount : (BeginRow + PageSize);
            TotalCounts = TotalCount;

			sb.Append("<TABLE>");
			sb.Append("<Count>" + TotalCount + "</Count>");
			sb.Append("<PageSize>" + PageSize.ToString() + "</PageSize>");
			sb.Append("<CurrentPage>" + CurrentPage.ToString() + "</CurrentPage>");
            this.GridHead.Append(sb);
		}
	}
}
