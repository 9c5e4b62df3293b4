using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities
{
    /// <summary>
    /// 计划外停工
    /// </summary>
    public class T_ZCO_DEP_STOP : EntityBase
    {
    }
}
