using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 会议计划部门: a department a meeting plan is for.
    /// </summary>
    public class T_SC_MT_PLAN_SET_DEPARTMENT : EntityBase
    {
        public Guid PLAN_SET_ID { get; set; }

        public Guid? ORG_ID_DEPARTMENT { get; set; }
    }
}
