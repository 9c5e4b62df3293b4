using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 关键作业许可票安全确认: one checklist item of a crucial licence job.
    /// </summary>
    public class T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM : EntityBase
    {
        public Guid? CRUCIAL_LICENSE_JOB_ID { get; set; }

        public string NAME { get; set; }

        public int NUM { get; set; }

        public string CODE { get; set; }
    }
}
