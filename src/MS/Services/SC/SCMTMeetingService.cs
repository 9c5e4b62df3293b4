/*
 * Moves meeting data between workflow stages. MeetingEndToOther marks the meetings of each ended
 * plan set as finished and fills in the end records' counts. OtherToMeetingBegin saves meetings
 * and raises notification tasks for their organisers and recorders. Both methods change only the
 * lists they are given and the tasks they add, commit with one SaveChanges, and return the plan
 * set IDs along with the processed rows.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;
using NORNEZA.MS.Domain.DataTransferObject.SC;
using NORNEZA.MS.Domain.Entities.SC;
using NORNEZA.MS.Domain.IServices;
using NORNEZA.Utility;

namespace NORNEZA.MS.Services.SC
{
    public class SCMTMeetingService : ISCMTMeetingService
    {
        private readonly MigrationContext context;
        /// <summary>
        /// Builds the task entities; this service adds them to the context itself, so they are
        /// saved together with the meetings.
        /// </summary>
        private readonly IFMNotificationTaskService notificationTaskService;

        public SCMTMeetingService(MigrationContext context, IFMNotificationTaskService notificationTaskService)
        {
            this.context = context;
            this.notificationTaskService = notificationTaskService;
        }

        /// <summary>
        /// An end record's MEETING_ID names a plan set: its meetings are ended, and the record counts
        /// them (TOTAL_COUNT) and those that had begun (ACT_COUNT). The given rows are tracked.
        /// </summary>
        public SCMTMeetingBusinessData MeetingEndToOther(KeywordFilter filter, List<T_SC_MT_MEETING_END> meetingEnds, List<T_SC_MT_PLAN_SET> planSets, List<T_SC_MT_MEETING> meetings)
        {
            foreach (var end in meetingEnds)
            {
                // Meetings are matched in memory from the given list, not queried. With four
                // matches of which three have ISBEGIN, TOTAL_COUNT is 4 and ACT_COUNT is 3; an end
                // record with no match gets 0 and 0.
                var ended = meetings.Where(m => m.PLAN_SET_ID == end.MEETING_ID).ToList();
                end.PLAN_SET_ID = end.MEETING_ID;
                end.TOTAL_COUNT = ended.Count;
                end.ACT_COUNT = ended.Count(m => m.ISBEGIN);
                // Each ended meeting takes the end record's MODIFY_TIME, so a meeting matched by
                // two end records keeps the later record's time.
                ended.ForEach(m => { m.ISEND = true; m.MODIFY_TIME = end.MODIFY_TIME; });
            }
            // One save after the loop commits every end record and meeting together, or none if it
            // fails.
            context.SaveChanges();
            return new SCMTMeetingBusinessData { BaseDataIDs = planSets.Select(e => e.ID).ToList(), MeetingEnds = meetingEnds };
        }

        /// <summary>
        /// Saves the meetings and gives the organiser and the recorder of each active meeting a task
        /// about it, in one save.
        /// </summary>
        public SCMTMeetingBusinessData OtherToMeetingBegin(KeywordFilter filter, List<T_SC_MT_PLAN_SET> planSets, List<T_SC_MT_MEETING> meetings)
        {
            context.UpdateRange(meetings);
            // Cancelled or deleted meetings are still updated above but get no tasks.
            var active = meetings.Where(m => !m.ISCANCEL && !m.IS_DELETED).ToList();
            // Organiser and recorder IDs are collected and deduplicated so that all users load in
            // one query. A missing ID, or a user that is not found, skips that task.
            var userIds = active.SelectMany(m => new[] { m.CREATER_ID, m.USER_ID_RECORDER }).Where(id => id.HasValue).Select(id => id.Value).Distinct().ToList();
            var users = context.Set<T_FM_USER>().Where(u => userIds.Contains(u.ID)).ToDictionary(u => u.ID);
            foreach (var meeting in active)
            {
                // A user who is both organiser and recorder gets two tasks, one for each text.
                if (meeting.CREATER_ID.HasValue && users.TryGetValue(meeting.CREATER_ID.Value, out var organiser))
                    context.Add(notificationTaskService.InsertUserNoticeTaskModel($"请召开{meeting.MEETINGTYPE.GetDescription()}-{meeting.NAME}", meeting.ID, meeting.ORG_ID, organiser.ID, organiser.NAME, DateTime.Now, 0, "SC032"));
                if (meeting.USER_ID_RECORDER.HasValue && users.TryGetValue(meeting.USER_ID_RECORDER.Value, out var recorder))
                    context.Add(notificationTaskService.InsertUserNoticeTaskModel($"请记录{meeting.MEETINGTYPE.GetDescription()}-{meeting.NAME}", meeting.ID, meeting.ORG_ID, recorder.ID, recorder.NAME, DateTime.Now, 0, "SC032"));
            }
            context.SaveChanges();
            return new SCMTMeetingBusinessData { BaseDataIDs = planSets.Select(e => e.ID).ToList(), MeetingBegins = meetings };
        }
    }
}
