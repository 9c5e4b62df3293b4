using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// 检查类型统计: an organisation's safety checks of one check type in the year, up to the day of
    /// the run.
    /// </summary>
    public class T_BI_BSCHECKTYPE : EntityBase
    {
        public int YEAR { get; set; }

        public Guid? CHECK_TYPE_ID { get; set; }

        public string NAME { get; set; }

        public int NUM { get; set; }

        public int CHECK_COUNT { get; set; }

        public int FINISH_COUNT { get; set; }
    }
}
