/*
 * Stores one team's precomputed counts for a time window as plain auto-properties, in four groups
 * FO01 to FO04, each with total, finished, unfinished and overtime figures.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums.BI;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// A team's counts of its four safety record kinds in one time window.
    /// </summary>
    public class T_BI_SAFETASK_FINISH : EntityBase
    {
        /// <summary>
        /// TEAM_ID is non-nullable, so every row names a team, while the team, charge user and
        /// department are plain strings with no navigation property.
        /// </summary>
        public Guid TEAM_ID { get; set; }

        public string TEAM_NAME { get; set; }

        public string TEAM_CHARGE_USER { get; set; }

        public string DEPARTMENT_NAME { get; set; }

        /// <summary>
        /// The window kind sits beside STARTTIME and ENDTIME, but nothing here derives the dates
        /// from it, so a writer has to set all three together.
        /// </summary>
        public BIEnums.FilterTimeType FILTER_TIME { get; set; }

        public DateTime STARTTIME { get; set; }

        public DateTime ENDTIME { get; set; }

        public int FO01_TOTAL { get; set; }

        public int FO01_FINISH { get; set; }

        public int FO01_UNFINISH { get; set; }

        public int FO01_OVERTIME { get; set; }

        public int FO02_TOTAL { get; set; }

        public int FO02_FINISH { get; set; }

        public int FO02_UNFINISH { get; set; }

        public int FO02_OVERTIME { get; set; }

        public int FO03_TOTAL { get; set; }

        public int FO03_FINISH { get; set; }

        public int FO03_UNFINISH { get; set; }

        public int FO03_OVERTIME { get; set; }

        public int FO04_TOTAL { get; set; }

        public int FO04_FINISH { get; set; }

        public int FO04_UNFINISH { get; set; }

        public int FO04_OVERTIME { get; set; }
    }
}
