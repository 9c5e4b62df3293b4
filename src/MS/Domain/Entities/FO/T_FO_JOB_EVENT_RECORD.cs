using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 作业活动记录（一般作业）: a record of a general job.
    /// </summary>
    public class T_FO_JOB_EVENT_RECORD : EntityBase
    {
        public int FORM_STATUS { get; set; }

        public int IS_OVERTIME { get; set; }

        public int PERSON_INVOLVED_STATE { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid EVENT_RECORD_ID { get; set; }

        public Guid? OPERATION_STEP_ID { get; set; }

        public string CODE { get; set; }

        public string JOB_DATE { get; set; }
    }
}
