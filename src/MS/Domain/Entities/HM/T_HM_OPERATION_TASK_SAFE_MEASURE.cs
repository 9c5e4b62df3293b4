using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 作业环节安全措施: one item of an operation link's checklist.
    /// </summary>
    public class T_HM_OPERATION_TASK_SAFE_MEASURE : EntityBase
    {
        public Guid? OPERATION_LINK_ID { get; set; }

        public string NAME { get; set; }

        public int NUM { get; set; }

        public string CODE { get; set; }
    }
}
