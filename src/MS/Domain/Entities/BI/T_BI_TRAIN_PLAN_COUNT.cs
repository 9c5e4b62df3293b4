using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// 年度培训计划完成率: a responsible department's planned and finished trainings of the year.
    /// </summary>
    public class T_BI_TRAIN_PLAN_COUNT : EntityBase
    {
        public string DepName { get; set; }

        public int planCount { get; set; }

        public int activeCount { get; set; }

        public double finishPrecent { get; set; }
    }
}
