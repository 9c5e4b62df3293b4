using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Enums.PF;

namespace NORNEZA.MS.Domain.Entities.CM
{
    /// <summary>
    /// 年度应急演练计划: the emergency drills of a year.
    /// </summary>
    public class T_CM_DRILL_PLAN : EntityBase
    {
        public int YEAR { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public PFStandardStatus STATUS { get; set; }
    }
}
