using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities
{
    /// <summary>
    /// 职业健康安全环境目标
    /// </summary>
    public class T_ZCO_OHSE_TARGET : EntityBase
    {
    }
}
