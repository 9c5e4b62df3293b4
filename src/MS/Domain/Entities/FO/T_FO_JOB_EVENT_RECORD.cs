using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 作业活动记录: the record of a job carried out at an operation step.
    /// </summary>
    public class T_FO_JOB_EVENT_RECORD : EntityBase
    {
        public Guid? OPERATION_STEP_ID { get; set; }
    }
}
