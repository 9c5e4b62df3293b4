using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// 安全检查月统计: an organisation's safety checks of one month, up to the day of the run.
    /// </summary>
    public class T_BI_BSSAFECHECK : EntityBase
    {
        public int YEAR { get; set; }

        public int MONTH { get; set; }

        public int CHECK_COUNT { get; set; }

        public int FINISH_COUNT { get; set; }

        public int INTTIME_COUNT { get; set; }
    }
}
