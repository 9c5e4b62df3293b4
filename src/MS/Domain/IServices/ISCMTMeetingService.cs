using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.DataTransferObject.SC;
using NORNEZA.MS.Domain.Entities.SC;

namespace NORNEZA.MS.Domain.IServices
{
    public interface ISCMTMeetingService
    {
        /// <summary>
        /// Ends the meetings of the ended plan sets and saves them with their end records.
        /// </summary>
        SCMTMeetingBusinessData MeetingEndToOther(KeywordFilter filter, List<T_SC_MT_MEETING_END> meetingEnds, List<T_SC_MT_PLAN_SET> planSets, List<T_SC_MT_MEETING> meetings);

        /// <summary>
        /// Saves the organisers and recorders given to the meetings and notifies them.
        /// </summary>
        SCMTMeetingBusinessData OtherToMeetingBegin(KeywordFilter filter, List<T_SC_MT_PLAN_SET> planSets, List<T_SC_MT_MEETING> meetings);
    }
}
