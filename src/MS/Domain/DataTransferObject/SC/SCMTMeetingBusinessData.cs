using NORNEZA.MS.Domain.Entities.SC;

namespace NORNEZA.MS.Domain.DataTransferObject.SC
{
    /// <summary>
    /// What a meeting action changed, for the business log: the plan sets it worked on and the
    /// end records or meetings it saved.
    /// </summary>
    public class SCMTMeetingBusinessData
    {
        public List<Guid> BaseDataIDs { get; set; }

        public List<T_SC_MT_MEETING_END> MeetingEnds { get; set; }

        public List<T_SC_MT_MEETING> MeetingBegins { get; set; }
    }
}
