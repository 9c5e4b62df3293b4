/*
 * Builds notification tasks for users, each unfinished with status 0 and an end time worked out
 * from its start or a given date. It saves them together with rows the caller stages through an
 * action, all in one transaction. It also saves meeting plan sets and, when asked, creates a
 * meeting and a task for each plan department's head. Every method works on the request's scoped
 * context, and it is cleared after its own commit or save so that later saves do not resend those
 * rows.
 */
using Microsoft.EntityFrameworkCore;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.SC;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Migrations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.BaseData.Services.FM
{
    public class FMNotificationTaskService : IFMNotificationTaskService
    {
        private readonly MigrationContext context;

        public FMNotificationTaskService(MigrationContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// orgId falls back to Guid.Empty only for the end-time lookup; the task itself keeps the
        /// nullable orgId.
        /// </summary>
        public T_FM_NOTIFICATION_TASK InsertUserNoticeTaskModel(string title, Guid? sourceDataId, Guid? orgId, Guid userId, string userName, DateTime startTime, int noticeType, string formCode, FMTASKTYPE type = FMTASKTYPE.Default, int? frequency = null, DateTime? date = null, List<T_FM_NOTIFICATION_TASK_TIME_SET> timeSets = null)
        {
            var endTime = GetTaskEndTime(type, orgId ?? Guid.Empty, startTime, frequency, date, timeSets);
            return InsertUserNoticeTaskModel(title, sourceDataId, orgId, userId, userName, startTime, endTime, noticeType, formCode);
        }

        /// <summary>
        /// An unfinished task of the user about the source record, from start to end.
        /// </summary>
        public T_FM_NOTIFICATION_TASK InsertUserNoticeTaskModel(string title, Guid? sourceDataId, Guid? orgId, Guid userId, string userName, DateTime startTime, DateTime endTime, int noticeType, string formCode)
        {
            return new T_FM_NOTIFICATION_TASK
            {
                NOTICE_TITLE = title,
                SOURCE_DATA_ID = sourceDataId,
                ORG_ID = orgId,
                USER_ID = userId,
                USER_NAME = userName,
                TASK_STARTDT = startTime,
                TASK_ENDDT = endTime,
                NOTICE_TYPE = noticeType,
                SOURCE_FORMCODE = formCode,
                NOTICE_STATUS = 0,
                CREATE_TIME = DateTime.Now,
                MODIFY_TIME = DateTime.Now
            };
        }

        public List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(string title, List<Guid> sourceDataIds, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, int noticeType, string formCode, FMTASKTYPE type = FMTASKTYPE.Default, int? frequency = null)
        {
            // One end time is worked out once and shared by every task in the batch.
            var endTime = GetTaskEndTime(type, orgId ?? Guid.Empty, startTime, frequency, null, null);
            // userNames needs an entry for every index of userIds, or the indexer throws. A null
            // sourceDataIds gives every task a null source.
            return userIds.Select((userId, i) => InsertUserNoticeTaskModel(title, sourceDataIds?.ElementAtOrDefault(i), orgId, userId, userNames[i], startTime, endTime, noticeType, formCode)).ToList();
        }

        public List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(string title, Guid? sourceDataId, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode, Guid? sourceId = null)
        {
            // Every task points at the same source record; only user and name vary by index.
            return userIds.Select((userId, i) => InsertUserNoticeTaskModel(title, sourceDataId, orgId, userId, userNames[i], startTime, endTime, noticeType, formCode)).ToList();
        }

        public List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(List<string> titles, List<Guid> sourceDataIds, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode)
        {
            // titles, sourceDataIds and userNames are all read at the user's index, so each must
            // be at least as long as userIds.
            return userIds.Select((userId, i) => InsertUserNoticeTaskModel(titles[i], sourceDataIds[i], orgId, userId, userNames[i], startTime, endTime, noticeType, formCode)).ToList();
        }

        public void SendNotificationTask(string title, Guid sourceDataId, Guid? orgId, Guid userId, string userName, DateTime startTime, DateTime endTime, int noticeType, string formCode, Action action)
        {
            // A single task goes through the same transactional Send as the batch form.
            Send(new List<T_FM_NOTIFICATION_TASK> { InsertUserNoticeTaskModel(title, sourceDataId, orgId, userId, userName, startTime, endTime, noticeType, formCode) }, action);
        }

        public void SendNotificationTask(List<string> titles, List<Guid> sourceDataIds, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode, Action action)
        {
            Send(InsertUserNoticeTaskModels(titles, sourceDataIds, orgId, userIds, userNames, startTime, endTime, noticeType, formCode), action);
        }

        /// <summary>
        /// The end of the date's day where one is given, else a day after the start.
        /// </summary>
        public DateTime GetTaskEndTime(FMTASKTYPE type, Guid orgId, DateTime? startTime, int? frequency, DateTime? date, List<T_FM_NOTIFICATION_TASK_TIME_SET> timeSets)
        {
            // With a date, the task ends at 23:59:59 of that day, whatever time the date carries.
            // Without one, a task starting at 09:30 ends at 09:30 the next day, and a null start
            // counts from now.
            if (date.HasValue)
                return date.Value.Date.AddDays(1).AddSeconds(-1);
            return (startTime ?? DateTime.Now).AddDays(1);
        }

        /// <summary>
        /// Runs the action, which stages the caller's rows, and saves them with the tasks in one
        /// transaction (the caller's, where one is open).
        /// </summary>
        private void Send(List<T_FM_NOTIFICATION_TASK> tasks, Action action)
        {
            // A transaction is opened only when none is current. Inside a caller's transaction,
            // this method saves but leaves the commit and the tracked rows to that caller.
            var transaction = context.Database.CurrentTransaction == null ? context.Database.BeginTransaction() : null;
            try
            {
                // The action runs first so that its staged rows go out in the same SaveChanges as
                // the tasks. If it throws, nothing is saved.
                action?.Invoke();
                context.AddRange(tasks);
                context.SaveChanges();
                if (transaction != null)
                {
                    // Clearing the tracker after its own commit keeps later saves on this context
                    // from sending these rows again.
                    transaction.Commit();
                    context.ChangeTracker.Clear();
                }
            }
            finally
            {
                // Disposing a transaction that was not committed rolls back everything saved
                // inside it.
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Each plan department's head gets a meeting of the plan (with its agenda) and a task to
        /// hold it, saved with the plan in one transaction.
        /// </summary>
        public JsonActionResult<bool> CreateTimeRunPreShiftTask(T_SC_MT_PLAN_SET planSet, List<T_SC_MT_PLAN_SET_DEPARTMENT> departments, List<T_FM_NOTIFICATION_TASK_TIME_SET> timeSets, Guid? loginUserId, bool run)
        {
            // The action runs inside SavePlanSet after the plan's rows are marked and before the
            // single save, so meetings, agenda and tasks are written with the plan or not at all.
            return SavePlanSet(planSet, departments, loginUserId, () =>
            {
                // When run is false, only the plan and its departments are saved.
                if (!run)
                    return;
                var now = DateTime.Now;
                var departmentIds = departments.Select(e => e.ORG_ID_DEPARTMENT).ToList();
                // Only plan departments that have a head user are taken; these queries are
                // tracked.
                var heads = context.Set<T_FM_DEPARTMENT>().Where(e => departmentIds.Contains(e.ID) && e.USER_ID != null).ToList();
                var headIds = heads.Select(e => e.USER_ID).ToList();
                var users = context.Set<T_FM_USER>().Where(e => headIds.Contains(e.ID)).ToList();
                // The content name is null when the plan has none or it is not found. It is still
                // used in the meeting name and the task title.
                var name = context.Set<T_SC_MT_CONTENT_NAME>().FirstOrDefault(e => e.ID == planSet.CONTENTNAME_ID)?.NAME;
                foreach (var department in heads)
                {
                    // A department whose head user is not found gets no meeting and no task.
                    var user = users.FirstOrDefault(e => e.ID == department.USER_ID);
                    if (user == null)
                        continue;
                    // The code joins the current time to the second with the department's index in
                    // heads. For example, the third head gets a code ending in that timestamp and
                    // "2", so codes within one run do not clash.
                    var meeting = new T_SC_MT_MEETING
                    {
                        ORG_ID = planSet.ORG_ID, NAME = name, CODE = $"HY{now:yyyyMMddHHmmss}{heads.IndexOf(department)}",
                        MEETINGTYPE = planSet.MEETINGTYPE, PLANSET_ID = planSet.ID, CREACTTYPE = CREACTTYPEEnum.Manual, STATUS = PFStandardStatus.Modify,
                        CREATER_ID = user.ID, USER_ID_ORIGINATOR = user.ID, DEPARTMENT_ID = department.ID, LEVELVALUE = department.DEPARTMENT_TYPE, CREATE_TIME = now
                    };
                    context.Add(meeting);
                    // An agenda row is added only when the plan names a content.
                    if (planSet.CONTENTNAME_ID != null)
                        context.Add(new T_SC_MT_MEETING_CONTENT { ORG_ID = planSet.ORG_ID, MEETING_ID = meeting.ID, CONTENTNAME_ID = planSet.CONTENTNAME_ID.Value });
                    // Safe-check and fire-check meetings get form code "SC028", and every other
                    // type gets "SC032". No date is passed, so the task ends one day after now.
                    context.Add(InsertUserNoticeTaskModel($"请召开{planSet.MEETINGTYPE.GetDescription()}-{name}会议", meeting.ID, planSet.ORG_ID, user.ID, user.NAME, now, 0,
                        planSet.MEETINGTYPE == SCMEETINGTYPE.SafeCheck || planSet.MEETINGTYPE == SCMEETINGTYPE.FireCheck ? "SC028" : "SC032",
                        FMTASKTYPE.SCSafeCheckMeetingTaskRun, (int)planSet.PLANCHECKFREQUENCY, null, timeSets));
                }
            });
        }

        public JsonActionResult<bool> CreateTimeRunPreShiftTaskSet(T_SC_MT_PLAN_SET planSet, List<T_SC_MT_PLAN_SET_DEPARTMENT> departments, List<T_FM_NOTIFICATION_TASK_TIME_SET> timeSets, Guid? loginUserId)
        {
            // No meetings or tasks are made; only the plan and its departments are saved.
            return SavePlanSet(planSet, departments, loginUserId, null);
        }

        /// <summary>
        /// Adds or updates the plan and its departments (by ID), with what the action adds, in one
        /// save.
        /// </summary>
        private JsonActionResult<bool> SavePlanSet(T_SC_MT_PLAN_SET planSet, List<T_SC_MT_PLAN_SET_DEPARTMENT> departments, Guid? loginUserId, Action action)
        {
            try
            {
                // A null list saves only the plan.
                departments ??= new List<T_SC_MT_PLAN_SET_DEPARTMENT>();
                // On an update, an existing creator and create time are kept, and only the modify
                // time is renewed.
                planSet.CREATER_ID ??= loginUserId;
                planSet.CREATE_TIME ??= DateTime.Now;
                planSet.MODIFY_TIME = DateTime.Now;
                // Each department is tied to this plan and takes the plan's organisation.
                departments.ForEach(e => { e.PLAN_SET_ID = planSet.ID; e.ORG_ID = planSet.ORG_ID; });
                // One query per table finds which of these IDs are already stored. Each entity is
                // then marked Modified if stored and Added otherwise, and a Modified entity writes
                // all its columns.
                var ids = departments.Select(e => e.ID).Append(planSet.ID).ToList();
                var stored = context.Set<T_SC_MT_PLAN_SET>().Where(e => ids.Contains(e.ID)).Select(e => e.ID)
                    .Concat(context.Set<T_SC_MT_PLAN_SET_DEPARTMENT>().Where(e => ids.Contains(e.ID)).Select(e => e.ID)).ToList();
                foreach (var entity in departments.Cast<EntityBase>().Append(planSet))
                    context.Entry(entity).State = stored.Contains(entity.ID) ? EntityState.Modified : EntityState.Added;
                // The action stages its rows after the marking so they go out in the same
                // SaveChanges.
                action?.Invoke();
                context.SaveChanges();
                return new JsonActionResult<bool> { IsSuccessful = true, Data = true };
            }
            catch (Exception ex)
            {
                // Any exception, including one from the action, becomes a failed result with its
                // message instead of being thrown on.
                return new JsonActionResult<bool> { ErrCode = ErrCodes.SystemError, ErrorMessage = ex.Message };
            }
            finally
            {
                // The tracker is cleared on success and failure alike, so rejected entities do not
                // stay attached to the request's context.
                context.ChangeTracker.Clear();
            }
        }
    }
}
