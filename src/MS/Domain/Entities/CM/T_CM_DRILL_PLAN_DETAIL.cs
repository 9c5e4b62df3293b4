using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Entities.FM;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.CM
{
    /// <summary>
    /// 演练计划明细: one drill of a plan, due on TRIGGER_TIME, held in the month of DRLL_DATE.
    /// </summary>
    public class T_CM_DRILL_PLAN_DETAIL : EntityBase
    {
        public Guid? PLAN_ID { get; set; }

        [ForeignKey(nameof(PLAN_ID))]

        public T_CM_DRILL_PLAN Nav_PLAN { get; set; }

        public Guid? NAME_ID { get; set; }

        public string NAME { get; set; }

        public DateTime? TRIGGER_TIME { get; set; }

        public DateTime? DRLL_DATE { get; set; }

        public Guid? USER_ID { get; set; }

        [ForeignKey(nameof(USER_ID))]

        public T_FM_USER Nav_User { get; set; }
    }
}
