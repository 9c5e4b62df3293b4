using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 关键作业许可票: a crucial licence job, with the checklists of its step.
    /// </summary>
    public class T_FO_CRUCIAL_LICENSE_JOB : EntityBase
    {
        public string CODE { get; set; }

        public Guid? APPLY_USER_ID { get; set; }

        public int IS_AUTO { get; set; }

        public Guid? OPERATION_STEP_ID { get; set; }

        public int AUDIT_LEVEL { get; set; }

        public int IS_PUBLISH { get; set; }

        [ForeignKey(nameof(T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM.CRUCIAL_LICENSE_JOB_ID))]
        public ICollection<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM> Nav_SafeConfirms { get; set; }

        [ForeignKey(nameof(T_FO_CRUCIAL_LICENSE_SAFE_MEASURE.CRUCIAL_LICENSE_JOB_ID))]
        public ICollection<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE> Nav_SafeMeasures { get; set; }

        [ForeignKey(nameof(T_FO_CRUCIAL_LICENSE_DEAL_MEASURE.CRUCIAL_LICENSE_JOB_ID))]
        public ICollection<T_FO_CRUCIAL_LICENSE_DEAL_MEASURE> Nav_DealMeasures { get; set; }
    }
}
