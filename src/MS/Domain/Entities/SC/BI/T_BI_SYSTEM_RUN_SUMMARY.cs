/*
 * Stores one precomputed summary row per department, workshop or team and time window: total,
 * finished, late and unfinished task counts, with finish rates as strings.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.MS.Domain.Enums.BI;

namespace NORNEZA.MS.Domain.Entities.SC.BI
{
    /// <summary>
    /// 系统运行汇总: the task counts of one department, workshop or team in one time window.
    /// </summary>
    public class T_BI_SYSTEM_RUN_SUMMARY : EntityBase
    {
        public Guid DEPARTMENT_ID { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        /// <summary>
        /// The parent id is nullable, so a row may have no parent; DEPARTMENT_TYPE gives the row's
        /// level.
        /// </summary>
        public Guid? PARENT_DEPARTMENT_ID { get; set; }

        public FMDepartmentType DEPARTMENT_TYPE { get; set; }

        public BIEnums.FilterTimeType TYPE { get; set; }

        public int TOTAL_QTY { get; set; }

        public int FINISH_QTY { get; set; }

        public int OVER_FINISH_QTY { get; set; }

        public int UNFINISH_QTY { get; set; }

        /// <summary>
        /// Rates are stored as text, so they must be parsed before they can be compared or
        /// averaged.
        /// </summary>
        public string FINISH_RATE { get; set; }

        public string NORMAL_FINISH_RATE { get; set; }
    }
}
