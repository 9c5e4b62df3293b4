/*
 * Maps a team's shift work record; CLASS_TEAM_ID is the key behind Nav_Team, and
 * NEXT_CLASS_TEAM_ID is a second team id with no navigation property.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 当班工作记录: a team's record of its shift.
    /// </summary>
    public class T_FO_CURRENT_CLASS_RECORD : EntityBase
    {
        public Guid? CLASS_TEAM_ID { get; set; }

        public DateTime RECORD_DATE { get; set; }

        public int SHIFT_STATUS { get; set; }

        public FOISOVERTIME OVERTIME { get; set; }

        /// <summary>
        /// The class start and end are both nullable and independent of the non-nullable
        /// RECORD_DATE, and nothing here checks that they are in order.
        /// </summary>
        public DateTime? CLASS_START_TIME { get; set; }

        public DateTime? CLASS_END_TIME { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        [ForeignKey(nameof(CLASS_TEAM_ID))]
        public T_FM_TEAM Nav_Team { get; set; }

        public Guid? DEPARTMENT_POST_ID { get; set; }

        public Guid? CLASS_ID { get; set; }

        public string NAME { get; set; }

        public Guid? CHARGE_USER_ID { get; set; }

        public Guid? NEXT_CLASS_TEAM_ID { get; set; }

        /// <summary>
        /// SUPPLIES_STATUS, SUPPLIES_USED and COMMIT_STATE are plain ints with no enum type, so the
        /// code that writes them sets their value ranges.
        /// </summary>
        public int SUPPLIES_STATUS { get; set; }

        public int SUPPLIES_USED { get; set; }

        public int COMMIT_STATE { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid CURRENT_CLASS_RECORD_ID { get; set; }
    }
}
