using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities
{
    /// <summary>
    /// 履职清单处理
    /// </summary>
    public class T_ZCO_CHECK_LIST_DEAL : EntityBase
    {
    }
}
