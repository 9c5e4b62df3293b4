namespace NORNEZA.WebApi.Models
{
    /// <summary>
    /// One page of rows and its pager.
    /// </summary>
    public class QueryResult<T>
    {
        public QueryResult(PageCondition pager, T[] data)
        {
            this.pager = pager;
            this.data = data;
        }

        public PageCondition pager { get; }

        public T[] data { get; }
    }
}
