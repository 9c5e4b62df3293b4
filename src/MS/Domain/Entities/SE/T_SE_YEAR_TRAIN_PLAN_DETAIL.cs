using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.SE
{
    /// <summary>
    /// 年度培训计划明细: one training of a year plan, of a responsible department.
    /// </summary>
    public class T_SE_YEAR_TRAIN_PLAN_DETAIL : EntityBase
    {
        public int MOON { get; set; }

        public Guid? RESPONSIBILITY_DEP_ID { get; set; }

        public Guid? YEAR_TRAIN_PLAN_ID { get; set; }

        [ForeignKey(nameof(YEAR_TRAIN_PLAN_ID))]
        public T_SE_YEAR_TRAIN_PLAN Nav_YearTrainPlan { get; set; }
    }
}
