using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities
{
    /// <summary>
    /// 年度工作计划
    /// </summary>
    public class T_ZCO_PLAN : EntityBase
    {
    }
}
