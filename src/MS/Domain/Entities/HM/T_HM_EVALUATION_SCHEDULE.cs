using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 风险评价计划设置: when the yearly risk evaluation plan is issued, and whose role approves it.
    /// </summary>
    public class T_HM_EVALUATION_SCHEDULE : EntityBase
    {
        public DateTime START_TIME { get; set; }

        public HMCycleEnum Cycle { get; set; }

        public Guid? APPROVE_ROLE_ID { get; set; }
    }
}
