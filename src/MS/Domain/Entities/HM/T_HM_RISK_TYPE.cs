using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 风险类型: a kind of risk.
    /// </summary>
    public class T_HM_RISK_TYPE : EntityBase
    {
        public string NAME { get; set; }
    }
}
