using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities
{
    /// <summary>
    /// PEC目标
    /// </summary>
    public class T_ZCO_PEC_TARGET : EntityBase
    {
    }
}
