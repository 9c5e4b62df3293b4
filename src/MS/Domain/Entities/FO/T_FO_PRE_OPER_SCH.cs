using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 作业方案: the plan of a job before it starts.
    /// </summary>
    public class T_FO_PRE_OPER_SCH : EntityBase
    {
        public int FORM_STATUS { get; set; }

        public int IS_OVERTIME { get; set; }

        public string COMMIT_STATE { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid PRE_OPER_SCH_ID { get; set; }
    }
}
