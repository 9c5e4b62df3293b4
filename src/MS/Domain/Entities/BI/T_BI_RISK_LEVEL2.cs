using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// 部门风险等级统计: the number of risks of one level (RiskType) that a department is liable for, in a production unit (MineType).
    /// </summary>
    public class T_BI_RISK_LEVEL2 : EntityBase
    {
        public int MineType { get; set; }

        public string DepName { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public FMDepartmentType DEPARTMENT_TYPE { get; set; }

        public EvaluateLevelEnum? RiskType { get; set; }

        public int RiskCount { get; set; }
    }
}
