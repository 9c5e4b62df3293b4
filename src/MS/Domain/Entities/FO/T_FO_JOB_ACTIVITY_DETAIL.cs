using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 作业活动记录安全确认: one checklist item of a job activity record.
    /// </summary>
    public class T_FO_JOB_ACTIVITY_DETAIL : EntityBase
    {
        public Guid? JOB_ACTIVITY_RECORD_ID { get; set; }

        public string SafeConfirmsStr { get; set; }

        public int NUM { get; set; }
    }
}
