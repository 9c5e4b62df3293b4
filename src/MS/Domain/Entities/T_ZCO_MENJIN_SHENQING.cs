using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities
{
    /// <summary>
    /// 需求性质（生产单位自主制定）
    /// </summary>
    public class T_ZCO_MENJIN_SHENQING : EntityBase
    {
    }
}
