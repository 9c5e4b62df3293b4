/*
 * Records one attendee in a meeting's minutes: the minutes id, an optional user, the person type
 * and a flag; T_SC_MT_MINUTES_PREVIEW has the same columns.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 参会记录: an attendee in the minutes.
    /// </summary>
    public class T_SC_MT_MEETING_PJOIN : EntityBase
    {
        public Guid MEETING_MINUTES_ID { get; set; }

        public Guid? USER_ID { get; set; }

        public SCMEETINGPERSONTYPE PERSONTYPE { get; set; }

        public bool ISRECORDRED { get; set; }
    }
}
