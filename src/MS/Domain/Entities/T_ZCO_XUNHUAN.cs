using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities
{
    /// <summary>
    /// 年循环项目报警
    /// </summary>
    public class T_ZCO_XUNHUAN : EntityBase
    {
    }
}
