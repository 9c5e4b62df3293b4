using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 风险评价: an evaluated risk, with the level that controls it.
    /// </summary>
    public class T_HM_EVALUATE_RISK : EntityBase
    {
        public int STATUS { get; set; }

        public Guid? DEPARTMENT_LIABLE_ID { get; set; }

        public Guid? AREA_ID { get; set; }

        public Guid? IDENTIFYING_ID { get; set; }

        public FMDepartmentType LEVEL { get; set; }
    }
}
