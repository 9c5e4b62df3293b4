namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// A field that GetOrderEntities orders the rows by, ascending.
    /// </summary>
    public class DataOrder
    {
        public string Field { get; set; }
    }
}
