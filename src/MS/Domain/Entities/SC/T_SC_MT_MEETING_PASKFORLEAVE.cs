using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 请假记录: an invitee on leave, in the minutes.
    /// </summary>
    public class T_SC_MT_MEETING_PASKFORLEAVE : EntityBase
    {
        public Guid MEETING_MINUTES_ID { get; set; }

        public Guid? USER_ID { get; set; }

        public SCMEETINGPERSONTYPE PERSONTYPE { get; set; }
    }
}
