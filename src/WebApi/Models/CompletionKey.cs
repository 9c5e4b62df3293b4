namespace NORNEZA.WebApi.Models
{
    /// <summary>
    /// The key of a row of a completion page: the department or team, its name and its parent.
    /// </summary>
    public class CompletionKey<T1, T2, T3>
    {
        public T1 ID { get; set; }

        public T2 NAME { get; set; }

        public T3 PARENT_ID { get; set; }
    }
}
