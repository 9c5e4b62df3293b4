using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.SC.BI
{
    /// <summary>
    /// 作业概况: the count of crucial and licensed jobs of one step type in one production unit.
    /// </summary>
    public class T_BI_JOB_PROFILE : EntityBase
    {
        public FMProductionUnit MineType { get; set; }

        public string JobName { get; set; }

        public int RiskCount { get; set; }
    }
}
