using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities
{
    /// <summary>
    /// 审批角色: the approval role a user holds, such as 安环部负责人.
    /// </summary>
    public class T_PF_APPROVAL_ROLE : EntityBase
    {
        public string NAME { get; set; }
    }
}
