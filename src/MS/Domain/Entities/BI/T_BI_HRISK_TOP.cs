using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// One of the year's most frequent hazard check contents.
    /// </summary>
    public class T_BI_HRISK_TOP : EntityBase
    {
        public Guid? DEPARTMENT_ID { get; set; }

        public FMDepartmentType DEPARTMENT_TYPE { get; set; }

        public Guid? MAINID { get; set; }

        public int YEAR { get; set; }

        public string CHECKCONTENT { get; set; }

        public int COUNT { get; set; }
    }
}
