using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SE
{
    /// <summary>
    /// 年度培训计划: a year's training plan; STATUS is the YearPlanStatusEnum.
    /// </summary>
    public class T_SE_YEAR_TRAIN_PLAN : EntityBase
    {
        public int PLAN_YEAR { get; set; }

        public int STATUS { get; set; }
    }
}
