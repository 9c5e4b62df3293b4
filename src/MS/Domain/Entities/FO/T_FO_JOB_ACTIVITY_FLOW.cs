using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 作业活动记录安全措施: one checklist item of a job activity record.
    /// </summary>
    public class T_FO_JOB_ACTIVITY_FLOW : EntityBase
    {
        public Guid? JOB_ACTIVITY_RECORD_ID { get; set; }

        public string SafeMeasuresStr { get; set; }

        public int NUM { get; set; }
    }
}
