/*
 * Maps a team's pre-shift meeting with two navigations: Nav_Team through TEAM_ID, and Nav_Users,
 * the attendee rows whose PRE_SHIFT_MEETING_RECORD_ID points back to this meeting.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 班前会议记录: a team's pre-shift meeting.
    /// </summary>
    public class T_FO_PRE_SHIFT_MEETING_RECORD : EntityBase
    {
        public Guid? TEAM_ID { get; set; }

        /// <summary>
        /// MEETING_TIME, START_TIME and END_TIME are non-nullable, while MEETING_START_TIME may be
        /// null, and no code here relates the four times to each other.
        /// </summary>
        public DateTime MEETING_TIME { get; set; }

        public FOPreMeetingStatusEnum PRE_MEETING_STATUS { get; set; }

        public FOISOVERTIME OVERTIME { get; set; }

        public DateTime? MEETING_START_TIME { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        [ForeignKey(nameof(TEAM_ID))]
        public T_FM_TEAM Nav_Team { get; set; }

        public Guid? CLASS_ID { get; set; }

        public Guid? USER_ID { get; set; }

        public DateTime START_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        public string NAME { get; set; }

        public Guid? DEPARTMENT_SCHEDULING_ID { get; set; }

        /// <summary>
        /// IS_RUN reuses WFDisableStatusEnum and PRE_MEETING_STATUS uses FOPreMeetingStatusEnum, so
        /// both are typed, unlike the plain int COMMIT_STATE.
        /// </summary>
        public WFDisableStatusEnum IS_RUN { get; set; }

        [ForeignKey(nameof(T_FO_PRE_SHIFT_MEETING_RECORD_USER.PRE_SHIFT_MEETING_RECORD_ID))]
        public ICollection<T_FO_PRE_SHIFT_MEETING_RECORD_USER> Nav_Users { get; set; }

        public int COMMIT_STATE { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid PRE_SHIFT_MEETING_RECORD_ID { get; set; }
    }
}
