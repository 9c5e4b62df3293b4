using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 作业活动记录流程: belongs to the job event record JOB_EVENT_RECORD_ID.
    /// </summary>
    public class T_FO_JOB_EVENT_FLOW : EntityBase
    {
        public Guid JOB_EVENT_RECORD_ID { get; set; }
    }
}
