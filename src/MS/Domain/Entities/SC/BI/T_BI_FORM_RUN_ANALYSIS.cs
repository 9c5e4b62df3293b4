using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC.BI
{
    /// <summary>
    /// 表单运行分析: the total, on-time, late and unfinished counts of one form of a module.
    /// </summary>
    public class T_BI_FORM_RUN_ANALYSIS : EntityBase
    {
        public string MOUDLE_NAME { get; set; }

        public string FORM_NAME { get; set; }

        public int NUM { get; set; }

        public int TOTAL_QTY { get; set; }

        public int FINISH_QTY { get; set; }

        public int OVER_FINISH_QTY { get; set; }

        public int UNFINISH_QTY { get; set; }

        public string FINISH_RATE { get; set; }

        public string NORMAL_FINISH_RATE { get; set; }

        public DateTime? ANALYSIS_DATE { get; set; }
    }
}
