using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 作业活动记录处理措施: one checklist item of a job activity record.
    /// </summary>
    public class T_FO_JOB_ACTIVITY_MEASURE : EntityBase
    {
        public Guid? JOB_ACTIVITY_RECORD_ID { get; set; }

        public string DealMeasuresStr { get; set; }

        public int NUM { get; set; }
    }
}
