using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums.BI;

namespace NORNEZA.MS.Domain.Entities.SC.BI
{
    /// <summary>
    /// 模块运行汇总: the task counts of one module in one time window.
    /// </summary>
    public class T_BI_MOULD_RUN_SUMMARY : EntityBase
    {
        public string MOUDLE_NAME { get; set; }

        public BIEnums.FilterTimeType TYPE { get; set; }

        public int TOTAL_QTY { get; set; }

        public int FINISH_QTY { get; set; }

        public int OVER_FINISH_QTY { get; set; }

        public int UNFINISH_QTY { get; set; }

        public string FINISH_RATE { get; set; }

        public string NORMAL_FINISH_RATE { get; set; }
    }
}
