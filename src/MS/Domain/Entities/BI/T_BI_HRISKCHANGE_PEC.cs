/*
 * Holds one precomputed monthly statistics row as plain auto-properties; nothing in the class
 * computes or checks its figures.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// A production unit's hazard rectification rate in one month.
    /// </summary>
    public class T_BI_HRISKCHANGE_PEC : EntityBase
    {
        public Guid? DEPARTMENT_ID { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        public FMDepartmentType DEPARTMENT_TYPE { get; set; }

        public FMProductionUnit? MINETYPE { get; set; }

        public int YEAR { get; set; }

        public int MONTH { get; set; }

        /// <summary>
        /// YEARMONTH is stored apart from YEAR and MONTH, and no code here keeps the three in step.
        /// </summary>
        public string YEARMONTH { get; set; }

        public int COUNT { get; set; }

        public int COUNT_DEL { get; set; }

        /// <summary>
        /// The decimal value and CHANGE_PERCENT_SHOW are independent properties, so setting one
        /// leaves the other unchanged.
        /// </summary>
        public decimal CHANGE_PERCENT { get; set; }

        public string CHANGE_PERCENT_SHOW { get; set; }
    }
}
