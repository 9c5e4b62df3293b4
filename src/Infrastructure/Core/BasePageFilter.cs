namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// Reads one page of rows, ordered by the field named in Sort.
    /// </summary>
    public class BasePageFilter : BaseFilter
    {
        public BasePageFilter(int pageIndex, int limit)
        {
            PageIndex = pageIndex;
            Limit = limit;
        }

        /// <summary>The page to read, counted from 1.</summary>
        public int PageIndex { get; set; }

        public int Limit { get; set; }

        public string Sort { get; set; }
    }
}
