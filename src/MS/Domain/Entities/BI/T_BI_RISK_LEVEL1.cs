using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// 风险等级统计: the number of risks of one level (RiskType) in a production unit (MineType).
    /// </summary>
    public class T_BI_RISK_LEVEL1 : EntityBase
    {
        public int MineType { get; set; }

        public EvaluateLevelEnum? RiskType { get; set; }

        public int RiskCount { get; set; }
    }
}
