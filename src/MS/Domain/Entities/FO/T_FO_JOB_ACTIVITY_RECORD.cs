using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 作业活动记录（关键和许可作业）: a record of a crucial or licensed job.
    /// </summary>
    public class T_FO_JOB_ACTIVITY_RECORD : EntityBase
    {
        public int FORM_STATUS { get; set; }

        public int IS_OVERTIME { get; set; }

        public string IS_OPERATION_ISOLATED { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid JOB_ACTIVITY_RECORD_ID { get; set; }
    }
}
