using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// 统计运行日志: one computation of a statistics page (CODE): for which day and how many rows.
    /// </summary>
    public class T_BI_RUNLOG : EntityBase
    {
        public string CODE { get; set; }

        public DateTime? RUN_TIME { get; set; }

        public int DATA_COUNT { get; set; }
    }
}
