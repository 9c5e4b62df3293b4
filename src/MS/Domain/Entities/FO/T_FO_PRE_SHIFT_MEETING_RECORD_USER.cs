using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 班前会议人员: an attendee of a pre-shift meeting.
    /// </summary>
    public class T_FO_PRE_SHIFT_MEETING_RECORD_USER : EntityBase
    {
        public Guid? PRE_SHIFT_MEETING_RECORD_ID { get; set; }

        public Guid USER_ID { get; set; }
    }
}
