/*
 * Maps a team safety activity and links TEAM_ID to T_FM_TEAM through the navigation Nav_Taem,
 * which includes and queries have to use with exactly that spelling.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 班组安全活动: a team's safety activity.
    /// </summary>
    public class T_FO_TEAM_ACTIVITY : EntityBase
    {
        public Guid? TEAM_ID { get; set; }

        public DateTime ACTIVITY_TIME { get; set; }

        public int TA_STATUS { get; set; }

        public FOISOVERTIME OVERTIME { get; set; }

        [ForeignKey(nameof(TEAM_ID))]
        public T_FM_TEAM Nav_Taem { get; set; }
        public string CODE { get; set; }

        public string TITLE { get; set; }

        public string ADDRESS { get; set; }

        public string ACTIVITY_CONTENT { get; set; }

        /// <summary>
        /// DURATION is a string, so this class neither sums nor compares it as a number.
        /// </summary>
        public string DURATION { get; set; }

        /// <summary>
        /// NOTE_AKER_ID is a bare nullable id with no navigation property.
        /// </summary>
        public Guid? NOTE_AKER_ID { get; set; }
        public int SAVE_STATE { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid TEAM_ACTIVITY_ID { get; set; }
    }
}
