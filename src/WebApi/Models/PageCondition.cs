namespace NORNEZA.WebApi.Models
{
    /// <summary>
    /// The page asked for (from the query string) and, in an answer, the number of rows of all pages.
    /// </summary>
    public class PageCondition
    {
        public int PageIndex { get; set; } = 1;

        public int PageSize { get; set; } = 20;

        public int Total { get; set; }
    }
}
