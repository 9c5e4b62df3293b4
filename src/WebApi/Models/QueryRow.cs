namespace NORNEZA.WebApi.Models
{
    /// <summary>
    /// A row of a page, as the row of the table it shows.
    /// </summary>
    public class QueryRow<TEntity>
    {
        public TEntity Key { get; set; }
    }
}
