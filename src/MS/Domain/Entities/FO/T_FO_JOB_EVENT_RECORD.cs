using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 作业活动记录表(一般作业): a general job's daily record.
    /// </summary>
    public class T_FO_JOB_EVENT_RECORD : EntityBase
    {
        public string CODE { get; set; }

        public Guid? OPERATION_STEP_ID { get; set; }

        public string JOB_DATE { get; set; }
    }
}
