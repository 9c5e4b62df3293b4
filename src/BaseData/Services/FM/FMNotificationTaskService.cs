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
            var endTime = GetTaskEndTime(type, orgId ?? Guid.Empty, startTime, frequency, null, null);
            return userIds.Select((userId, i) => InsertUserNoticeTaskModel(title, sourceDataIds?.ElementAtOrDefault(i), orgId, userId, userNames[i], startTime, endTime, noticeType, formCode)).ToList();
        }

        public List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(string title, Guid? sourceDataId, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode, Guid? sourceId = null)
        {
            return userIds.Select((userId, i) => InsertUserNoticeTaskModel(title, sourceDataId, orgId, userId, userNames[i], startTime, endTime, noticeType, formCode)).ToList();
        }

        public List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(List<string> titles, List<Guid> sourceDataIds, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode)
        {
            return userIds.Select((userId, i) => InsertUserNoticeTaskModel(titles[i], sourceDataIds[i], orgId, userId, userNames[i], startTime, endTime, noticeType, formCode)).ToList();
        }

        public void SendNotificationTask(string title, Guid sourceDataId, Guid? orgId, Guid userId, string userName, DateTime startTime, DateTime endTime, int noticeType, string formCode, Action action)
        {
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
            var transaction = context.Database.CurrentTransaction == null ? context.Database.BeginTransaction() : null;
            try
            {
                action?.Invoke();
                context.AddRange(tasks);
                context.SaveChanges();
                if (transaction != null)
                {
                    transaction.Commit();
                    context.ChangeTracker.Clear();
                }
            }
            finally
            {
                transaction?.Dispose();
            }
        }
    }
}
