using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// A production unit's rectified and unrectified hazards in one year.
    /// </summary>
    public class T_BI_HRISK_COUNT : EntityBase
    {
        public Guid? DEPARTMENT_ID { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        public FMDepartmentType DEPARTMENT_TYPE { get; set; }

        public FMProductionUnit? MINETYPE { get; set; }

        public int YEAR { get; set; }

        public int COUNT_CHANGE { get; set; }

        public int COUNT_UNCHANGE { get; set; }
    }
}
