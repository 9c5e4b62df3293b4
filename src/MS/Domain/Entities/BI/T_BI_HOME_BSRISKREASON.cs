using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// 首页统计: a count (COUNT) of one source (SOURCEID: a hazard reason or a check type) for a department in a year or month; TYPE tells the statistic, CODE the run that wrote it.
    /// </summary>
    public class T_BI_HOME_BSRISKREASON : EntityBase
    {
        public FMDepartmentType DEPARTMENT_TYPE { get; set; }

        public BSCaculateType TYPE { get; set; }

        public int YEAR { get; set; }

        public int MONTH { get; set; }

        public Guid DEPARTMENT_ID { get; set; }

        public Guid SOURCEID { get; set; }

        public int SOURCEVAL { get; set; }

        public int NUMS { get; set; }

        public int NUMD { get; set; }

        public int COUNT { get; set; }

        public string CODE { get; set; }

        /// <summary>The rate of a rate row (NUMS 4), in per cent.</summary>
        public decimal PERCENT { get; set; }
    }
}
