/*
 * Holds one row of a statistics page's head figures as plain auto-properties; the class gives the
 * generic Parameter and Count slots no meaning, so the code that writes a given CODE and the code
 * that reads it have to agree on them.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BI
{
    /// <summary>
    /// 统计汇总: the head figures of a statistics page (CODE), in parts; Parameter1..9 are labels or values.
    /// </summary>
    public class T_BI_SUMMARY : EntityBase
    {
        public string CODE { get; set; }

        public int PART { get; set; }

        public int NUM { get; set; }

        /// <summary>
        /// MineType is a non-nullable enum, so a row whose MineType is never set holds the default
        /// value of BSMineTypeEditEnum.
        /// </summary>
        public BSMineTypeEditEnum MineType { get; set; }

        public string Parameter1 { get; set; }

        public string Parameter2 { get; set; }

        public string Parameter3 { get; set; }

        public string Parameter4 { get; set; }

        public string Parameter5 { get; set; }

        public string Parameter6 { get; set; }

        public string Parameter7 { get; set; }

        public string Parameter8 { get; set; }

        public string Parameter9 { get; set; }

        public int Count1 { get; set; }

        public int Count2 { get; set; }

        public int Count3 { get; set; }

        public int Count4 { get; set; }
    }
}
