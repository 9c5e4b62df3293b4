using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 作业活动记录表人员: a person working a job event record.
    /// </summary>
    public class T_FO_JOB_EVENT_PERSON : EntityBase
    {
        public Guid? USER_ID { get; set; }

        public Guid? JOB_EVENT_RECORD_ID { get; set; }
    }
}
