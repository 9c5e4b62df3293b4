using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.SC;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using System;
using System.Collections.Generic;

namespace NORNEZA.BaseData.Domain.IServices.FM
{
    /// <summary>
    /// 待办: builds the tasks notified to users; the Insert… members leave the saving to the caller.
    /// </summary>
    public interface IFMNotificationTaskService
    {
        T_FM_NOTIFICATION_TASK InsertUserNoticeTaskModel(string title, Guid? sourceDataId, Guid? orgId, Guid userId, string userName, DateTime startTime, int noticeType, string formCode, FMTASKTYPE type = FMTASKTYPE.Default, int? frequency = null, DateTime? date = null, List<T_FM_NOTIFICATION_TASK_TIME_SET> timeSets = null);

        T_FM_NOTIFICATION_TASK InsertUserNoticeTaskModel(string title, Guid? sourceDataId, Guid? orgId, Guid userId, string userName, DateTime startTime, DateTime endTime, int noticeType, string formCode);

        List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(string title, List<Guid> sourceDataIds, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, int noticeType, string formCode, FMTASKTYPE type = FMTASKTYPE.Default, int? frequency = null);

        List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(string title, Guid? sourceDataId, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode, Guid? sourceId = null);

        List<T_FM_NOTIFICATION_TASK> InsertUserNoticeTaskModels(List<string> titles, List<Guid> sourceDataIds, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode);

        /// <summary>Saves the task with what the action stages, in one transaction.</summary>
        void SendNotificationTask(string title, Guid sourceDataId, Guid? orgId, Guid userId, string userName, DateTime startTime, DateTime endTime, int noticeType, string formCode, Action action);

        /// <summary>Saves the tasks (lists paired by position) with what the action stages, in one transaction.</summary>
        void SendNotificationTask(List<string> titles, List<Guid> sourceDataIds, Guid? orgId, List<Guid> userIds, List<string> userNames, DateTime startTime, DateTime endTime, int noticeType, string formCode, Action action);

        DateTime GetTaskEndTime(FMTASKTYPE type, Guid orgId, DateTime? startTime, int? frequency, DateTime? date, List<T_FM_NOTIFICATION_TASK_TIME_SET> timeSets);

        /// <summary>
        /// Stores the meeting plan with its departments; and, where run is set, makes its meetings
        /// and their tasks at once. A failure answers ErrCodes.SystemError.
        /// </summary>
        JsonActionResult<bool> CreateTimeRunPreShiftTask(T_SC_MT_PLAN_SET planSet, List<T_SC_MT_PLAN_SET_DEPARTMENT> departments, List<T_FM_NOTIFICATION_TASK_TIME_SET> timeSets, Guid? loginUserId, bool run);

        /// <summary>
        /// Stores the meeting plan with its departments, for the plan runner to make its meetings on
        /// schedule. A failure answers ErrCodes.SystemError.
        /// </summary>
        JsonActionResult<bool> CreateTimeRunPreShiftTaskSet(T_SC_MT_PLAN_SET planSet, List<T_SC_MT_PLAN_SET_DEPARTMENT> departments, List<T_FM_NOTIFICATION_TASK_TIME_SET> timeSets, Guid? loginUserId);
    }
}
