namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// A field that the rows are read ordered by, ascending.
    /// </summary>
    public class DataOrder
    {
        public string Field { get; set; }
    }
}
