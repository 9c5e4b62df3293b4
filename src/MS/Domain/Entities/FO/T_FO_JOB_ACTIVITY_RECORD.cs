using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 作业活动记录
    /// </summary>
    public class T_FO_JOB_ACTIVITY_RECORD : EntityBase
    {
        public string IS_OPERATION_ISOLATED { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid JOB_ACTIVITY_RECORD_ID { get; set; }
    }
}
