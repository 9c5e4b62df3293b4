/*
 * A row holds the counts of a check type on an inspection object (MineType) for a year, kept as
 * month columns and a total. Through EntityBase it also carries its organisation, deletion flag
 * and times, and gets a new ID when constructed.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// 检查类型年统计: the checks of one check type on one inspection object in each month of a year.
    /// </summary>
    public class T_BI_BSSAFECHECKTYPE_YEAR : EntityBase
    {
        public BSMineTypeEnum MineType { get; set; }

        public int YEAR { get; set; }

        public Guid? CHECK_TYPE_ID { get; set; }

        public string NAME { get; set; }

        public int ROW_NO { get; set; }

        /// <summary>
        /// Each month may be null, unlike zero; COUNTTOTAL is a column of its own, not derived here
        /// from the months.
        /// </summary>
        public int? COUNTJANUARY { get; set; }

        public int? COUNTFEBRUARY { get; set; }

        public int? COUNTMARCH { get; set; }

        public int? COUNTAPRIL { get; set; }

        public int? COUNTMAY { get; set; }

        public int? COUNTJUNE { get; set; }

        public int? COUNTJULY { get; set; }

        public int? COUNTAUGUST { get; set; }

        public int? COUNTSEPTEMBER { get; set; }

        public int? COUNTOCTOBER { get; set; }

        public int? COUNTNOVEMBER { get; set; }

        public int? COUNTDECEMBER { get; set; }

        public int? COUNTTOTAL { get; set; }
    }
}
