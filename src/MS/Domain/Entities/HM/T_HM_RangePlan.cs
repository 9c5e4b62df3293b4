using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 安全检查区间计划: the checks a plan asks at one of its places (CompleteTimes).
    /// </summary>
    public class T_HM_RangePlan : EntityBase
    {
        public Guid PlanID { get; set; }

        public Guid PlanRangePlaceID { get; set; }

        public Guid RangePlanID { get; set; }

        public int CompleteTimes { get; set; }
    }
}
