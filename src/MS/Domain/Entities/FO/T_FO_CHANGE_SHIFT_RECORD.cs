/*
 * Maps a team's change-shift record and links TEAM_ID to T_FM_TEAM through Nav_Team;
 * CHANGE_SHIFT_TIME is non-nullable, while TEAM_ID and DEPARTMENT_ID may be null.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 交接班记录: a team's change-shift record.
    /// </summary>
    public class T_FO_CHANGE_SHIFT_RECORD : EntityBase
    {
        public Guid? TEAM_ID { get; set; }

        public DateTime CHANGE_SHIFT_TIME { get; set; }

        public int SHIFT_STATUS { get; set; }

        public FOISOVERTIME OVERTIME { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        /// <summary>
        /// When TEAM_ID is null, Nav_Team has no team to resolve.
        /// </summary>
        [ForeignKey(nameof(TEAM_ID))]
        public T_FM_TEAM Nav_Team { get; set; }
    }
}
