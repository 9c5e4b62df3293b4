namespace NORNEZA.WebApi.Models
{
    /// <summary>
    /// A row of a completion page: its key, the counts of the forms and the targets.
    /// </summary>
    public class CompletionRow<TKey, T1, T2, T3, T4, T5>
    {
        public TKey Key { get; set; }

        public T1 TOTAL_COUNT { get; set; }

        public T2 WAITTING_COUNT { get; set; }

        public T3 FINISH_COUNT { get; set; }

        public T4 ONTIME_COUNT { get; set; }

        public T5 OVERTIME_COUNT { get; set; }

        public decimal? YEAR_TARGET { get; set; }

        public decimal? MONTH_TARGET { get; set; }

        public string TYPE { get; set; }
    }
}
