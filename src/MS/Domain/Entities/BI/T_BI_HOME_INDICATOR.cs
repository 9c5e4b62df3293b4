using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// 首页指标: a statistic (STATISTICS_ID) of a department: its hidden-danger count (TEXT) and training figures (RESULT1-12, PERSONNUM), for a year, quarter or month where set.
    /// </summary>
    public class T_BI_HOME_INDICATOR : EntityBase
    {
        public Guid STATISTICS_ID { get; set; }

        public Guid DEPARTMENT_ID { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        public DateTime? UPDATETIME { get; set; }

        public decimal? RESULT1 { get; set; }

        public decimal? RESULT2 { get; set; }

        public decimal? RESULT3 { get; set; }

        public decimal? RESULT4 { get; set; }

        public decimal? RESULT5 { get; set; }

        public decimal? RESULT6 { get; set; }

        public decimal? RESULT7 { get; set; }

        public decimal? RESULT8 { get; set; }

        public decimal? RESULT9 { get; set; }

        public decimal? RESULT10 { get; set; }

        public decimal? RESULT11 { get; set; }

        public decimal? RESULT12 { get; set; }

        public decimal? PERSONNUM { get; set; }

        public decimal TEXT { get; set; }

        public int? YEAR { get; set; }

        public int? QUARTER { get; set; }

        public int? MONTH { get; set; }
    }
}
