using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.PF
{
    /// <summary>
    /// 审批角色: an approve role.
    /// </summary>
    public class T_PF_APPROVAL_ROLE : EntityBase
    {
        public string NAME { get; set; }
    }
}
