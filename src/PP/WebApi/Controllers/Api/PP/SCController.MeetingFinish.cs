/*
 * Closes pending meeting-end records and turns the finished meetings into follow-up notification
 * tasks, logging its run as a scheduled task. GetSCFinish picks end records created up to a cutoff
 * day, loads their meetings, and for each creation type present builds task models for recipients
 * found by approval role, department head, meeting recorder or meeting creator. The changed end
 * records, the new tasks and the optional sync-task record are then written in one unified commit,
 * after which a sync log entry records how much work was done. Early returns when nothing is
 * pending, or when no safety-department user can be found, change no record and write no log.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.SC;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
  public partial class SCController : AuthorizeApiController<T_SC_MT_PLAN_SET>
  {
    /// <summary>
    /// Returns true whenever it finishes, including the early exits where nothing is saved; any
    /// failure surfaces as a rethrown exception rather than false. filter.Parameter1 may carry a
    /// cutoff date, filter.OrgId is required, and filter.Keyword selects the sync-task record to
    /// stamp.
    /// </summary>
    [HttpGet("")]
    [DisableRequestSizeLimit]
    public bool GetSCFinish([FromQuery] BaseFilter filter)
    {
      try
      {
        // The cutoff defaults to now. A Parameter1 that Convert.ToDateTime can parse replaces it.
        // Unparseable text is swallowed and the default is kept, so a bad parameter never aborts
        // the run.
        DateTime dtNow = DateTime.Now;
        if (!string.IsNullOrEmpty(filter.Parameter1))
        {
          try
          {
            dtNow = Convert.ToDateTime(filter.Parameter1);
          }
          catch
          {
          }
        }
        // emp is resolved only when some meeting has a creation type from listEnum. Every branch
        // below that sends a task to emp filters on a type that is in this list, so emp is always
        // set before those branches use it.
        T_FM_USER emp = null;
        List<T_FM_NOTIFICATION_TASK> listTaskSend = new List<T_FM_NOTIFICATION_TASK>();
        T_FM_SYNC_TASK taskSync = null;
        List<CREACTTYPEEnum> listEnum = new List<CREACTTYPEEnum>()
        {
          CREACTTYPEEnum.作业文件计划,
          CREACTTYPEEnum.内部文件设计审核,
          CREACTTYPEEnum.内部设计文件,
          CREACTTYPEEnum.崩塌考察,
          CREACTTYPEEnum.长期稳定性分析,
          CREACTTYPEEnum.安全管理计划,
          CREACTTYPEEnum.应急年度演练,
          CREACTTYPEEnum.应急年度培训,
          CREACTTYPEEnum.年度风险评价计划,
          CREACTTYPEEnum.承包方安全评估计划,
          CREACTTYPEEnum.年度危废年度审定,
          CREACTTYPEEnum.应急管理评审
        };
        // Only end records that are not yet ended are picked, so each record is processed once.
        // Because only the Date parts are compared, a record created at any time on the cutoff day
        // still qualifies.
        IEnumerable<T_SC_MT_MEETING_END> listMtEnd = this.GetEntities<T_SC_MT_MEETING_END>(e => !e.IS_DELETED && !e.ISEND && e.CREATE_TIME.HasValue && e.CREATE_TIME.Value.Date <= dtNow.Date, (BaseFilter) null, (string[]) null);
        // With nothing pending the method returns before any commit, so neither the sync task nor
        // the sync log is touched.
        if (listMtEnd == null || !listMtEnd.Any<T_SC_MT_MEETING_END>())
          return true;
        IEnumerable<Guid> listMTID = listMtEnd.Select<T_SC_MT_MEETING_END, Guid>(e => e.MEETING_ID);
        // Meetings are matched through the MEETING_ID of each pending end record. If all of them
        // are deleted, the end records stay unended and are picked up again on the next run.
        IEnumerable<T_SC_MT_MEETING> all = this.GetEntities<T_SC_MT_MEETING>(e => !e.IS_DELETED && listMTID.Contains<Guid>(e.ID), (BaseFilter) null, (string[]) null);
        if (all == null || !all.Any<T_SC_MT_MEETING>())
          return true;
        // The list is materialized once, so each of the many filters below runs in memory over the
        // same meetings instead of querying again.
        IEnumerable<T_SC_MT_MEETING> meetings = all.ToList<T_SC_MT_MEETING>();
        T_SC_MT_MEETING scMtMeeting = meetings.FirstOrDefault<T_SC_MT_MEETING>(e =>
        {
          CREACTTYPEEnum? creacttype = e.CREACTTYPE;
          return creacttype.HasValue && listEnum.Contains(creacttype.Value);
        });
        if (scMtMeeting != null)
        {
          string msg = string.Empty;
          // The safety-department head role is tried first and the safety officer role second. If
          // neither has a user, the method returns without marking the end records, so they are
          // retried on the next run.
          emp = this.UserService.GetRoleUser(ref msg, "安环部负责人", new Guid?(), new int?());
          if (emp == null)
            emp = this.UserService.GetRoleUser(ref msg, "安环部安全员", new Guid?(), new int?());
          if (emp == null)
            return true;
        }
        // filter.OrgId.Value throws when OrgId is null, and the catch below wraps that exception.
        // This deadline is passed only to the batch InsertUserNoticeTaskModels calls that take an
        // end time.
        DateTime taskEndTime = this.NotificationTaskService.GetTaskEndTime(FMTASKTYPE.Default, filter.OrgId.Value, new DateTime?(DateTime.Now), new int?(), new DateTime?(), (List<T_FM_NOTIFICATION_TASK_TIME_SET>) null);
        // These in-memory changes to the end records are persisted only by the batch update inside
        // UnifiedCommit. Setting ISEND is what keeps the query above from selecting the same
        // records again.
        listMtEnd.ForEach<T_SC_MT_MEETING_END>(e =>
        {
          ++e.RUN_COUNT;
          e.ISEND = true;
          e.MODIFY_TIME = new DateTime?(DateTime.Now);
        });
        // Safety-inspection meetings notify department heads. Departments must be enabled and not
        // of type 3, and the head counts if the department is type 1 or 2, or type 0 with a status
        // other than 0. Head IDs are deduplicated before the user lookup.
        IEnumerable<T_SC_MT_MEETING> source4 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.安全检查会议);
        if (source4 != null && source4.Any<T_SC_MT_MEETING>())
        {
          IEnumerable<T_FM_DEPARTMENT> source5 = this.GetEntities<T_FM_DEPARTMENT>(e => !e.IS_DELETED && e.ENABLE_STATUS == 0 && e.DEPARTMENT_TYPE != 3, (BaseFilter) null, (string[]) null);
          IEnumerable<Guid> list2 = source5.Where<T_FM_DEPARTMENT>(e => e.USER_ID.HasValue && (e.DEPARTMENT_TYPE == 1 || e.DEPARTMENT_TYPE == 2 || e.DEPARTMENT_TYPE == 0 && e.DEPARTMENT_STATUS != 0)).Select<T_FM_DEPARTMENT, Guid>(e => e.USER_ID.Value).Distinct<Guid>();
          if (list2 != null && list2.Any<Guid>())
          {
            IEnumerable<T_FM_USER> source6 = this.GetEntities<T_FM_USER>(e => !e.IS_DELETED && e.ENABLE_STATUS == 0 && list2.Contains<Guid>(e.ID), (BaseFilter) null, (string[]) null);
            List<Guid> listUserIDTask = new List<Guid>();
            List<string> listUserNameTask = new List<string>();
            // A user ID is added only if it has not been seen yet, which keeps the ID and name
            // lists aligned index by index for the batch call.
            source6.ForEach<T_FM_USER>(e =>
            {
              if (listUserIDTask.Contains(e.ID))
                return;
              listUserIDTask.Add(e.ID);
              listUserNameTask.Add(e.NAME);
            });
            listTaskSend.AddRange(this.NotificationTaskService.InsertUserNoticeTaskModels("检查任务制定", new Guid?(), filter.OrgId, listUserIDTask, listUserNameTask, DateTime.Now, taskEndTime, 0, "BS032", new Guid?()));
          }
        }
        IEnumerable<T_SC_MT_MEETING> source5a = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.应急管理评审);
        // A single task goes to emp however many matching meetings exist. The same meeting type is
        // handled again below for the recorders.
        if (source5a != null && source5a.Any<T_SC_MT_MEETING>())
          listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("年度应急演练计划", new Guid?(), filter.OrgId, emp.ID, emp.NAME, DateTime.Now, 0, "CM002"));
        IEnumerable<T_SC_MT_MEETING> source7 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.崩塌考察);
        if (source7 != null && source7.Any<T_SC_MT_MEETING>())
        {
          // Recorders of meetings that are not cancelled and not deleted are notified. The user
          // lookup applies no enabled or deleted filter, unlike most other branches.
          IEnumerable<Guid> userIDs = source7.Where<T_SC_MT_MEETING>(e => e.USER_ID_RECORDER.HasValue && !e.ISCANCEL && !e.IS_DELETED).Select<T_SC_MT_MEETING, Guid>(e => e.USER_ID_RECORDER.Value);
          if (userIDs != null && userIDs.Any<Guid>())
          {
            IEnumerable<T_FM_USER> source8 = this.GetEntities<T_FM_USER>(e => userIDs.Contains<Guid>(e.ID), (BaseFilter) null, Array.Empty<string>());
            foreach (T_FM_USER entity in source8)
              listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("潜在紧急事件", new Guid?(Guid.Empty), filter.OrgId, entity.ID, entity.NAME, DateTime.Now, 0, "CM018"));
          }
        }
        IEnumerable<T_SC_MT_MEETING> source9 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.应急管理评审);
        if (source9 != null && source9.Any<T_SC_MT_MEETING>())
        {
          // Emergency-management reviews also notify each distinct recorder of the meetings that
          // are not cancelled, in addition to the single task sent to emp above.
          IEnumerable<Guid> userIDs = source9.Where<T_SC_MT_MEETING>(e => e.USER_ID_RECORDER.HasValue && !e.ISCANCEL && !e.IS_DELETED).Select<T_SC_MT_MEETING, Guid>(e => e.USER_ID_RECORDER.Value).Distinct<Guid>();
          if (userIDs != null && userIDs.Any<Guid>())
          {
            IEnumerable<T_FM_USER> source8 = this.GetEntities<T_FM_USER>(e => userIDs.Contains<Guid>(e.ID), (BaseFilter) null, Array.Empty<string>());
            foreach (T_FM_USER entity in source8)
              listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("应急能力评估", new Guid?(), filter.OrgId, entity.ID, entity.NAME, DateTime.Now, 0, "CM026"));
          }
        }
        IEnumerable<T_SC_MT_MEETING> source10 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.职业病危害申报);
        if (source10 != null && source10.Any<T_SC_MT_MEETING>())
        {
          // Heads of type-0 departments with status 0 are notified; only heads that are set are
          // taken, and each user is kept once by the loop below.
          IEnumerable<T_FM_DEPARTMENT> source8 = this.GetEntities<T_FM_DEPARTMENT>(e => !e.IS_DELETED && e.DEPARTMENT_STATUS == 0 && e.USER_ID.HasValue && e.DEPARTMENT_TYPE == 0, (BaseFilter) null, (string[]) null);
          IEnumerable<Guid> listUsers = source8.Select<T_FM_DEPARTMENT, Guid>(e => e.USER_ID.Value);
          IEnumerable<T_FM_USER> source11 = this.GetEntities<T_FM_USER>(e => listUsers.Contains<Guid>(e.ID), (BaseFilter) null, (string[]) null);
          List<Guid> listUserIDdep = new List<Guid>();
          List<string> listUserNamedep = new List<string>();
          source11.ForEach<T_FM_USER>(e =>
          {
            if (listUserIDdep.Contains(e.ID))
              return;
            listUserIDdep.Add(e.ID);
            listUserNamedep.Add(e.NAME);
          });
          listTaskSend.AddRange(this.NotificationTaskService.InsertUserNoticeTaskModels("作业任务识别", (List<Guid>) null, filter.OrgId, listUserIDdep, listUserNamedep, DateTime.Now, 0, "HM104"));
        }
        IEnumerable<T_SC_MT_MEETING> source12 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.内部文件设计审核);
        // One task goes to emp when any internal-design-review meeting exists.
        if (source12 != null && source12.Any<T_SC_MT_MEETING>())
          listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("年度风险评价计划", new Guid?(), filter.OrgId, emp.ID, emp.NAME, DateTime.Now, 0, "HM134"));
        IEnumerable<T_SC_MT_MEETING> source13 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.危废年度审定);
        if (source13 != null && source13.Any<T_SC_MT_MEETING>())
        {
          // Recipients are the meeting creators, limited to enabled users that are not deleted.
          // Tasks are issued per meeting, not per user: three such meetings by one creator yield
          // six tasks, two for each meeting.
          IEnumerable<Guid> listUserID = source13.Where<T_SC_MT_MEETING>(e => e.CREATER_ID.HasValue).Select<T_SC_MT_MEETING, Guid>(e => e.CREATER_ID.Value).Distinct<Guid>();
          if (listUserID != null && listUserID.Any<Guid>())
          {
            IEnumerable<T_FM_USER> source8 = this.GetEntities<T_FM_USER>(e => !e.IS_DELETED && e.ENABLE_STATUS == 0 && listUserID.Contains<Guid>(e.ID), (BaseFilter) null, (string[]) null);
            foreach (T_SC_MT_MEETING meeting in source13)
            {
              if (meeting.CREATER_ID.HasValue)
              {
                T_FM_USER entity = source8.FirstOrDefault<T_FM_USER>(e => e.ID == meeting.CREATER_ID.Value);
                if (entity != null)
                {
                  listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("危险源/风险辨识任务", new Guid?(), filter.OrgId, entity.ID, entity.NAME, DateTime.Now, 0, "HM062"));
                  listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("职业危害辨识任务", new Guid?(), filter.OrgId, entity.ID, entity.NAME, DateTime.Now, 0, "HM102"));
                }
              }
            }
          }
        }
        IEnumerable<T_SC_MT_MEETING> source14 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.应急年度培训);
        if (source14 != null && source14.Any<T_SC_MT_MEETING>())
        {
          // The creator IDs stay nullable so they can be matched against the user IDs directly.
          // The same meetings also trigger two tasks to emp further down.
          IEnumerable<Guid?> listUserID = source14.Where<T_SC_MT_MEETING>(e => e.CREATER_ID.HasValue).Select<T_SC_MT_MEETING, Guid?>(e => e.CREATER_ID);
          IEnumerable<T_FM_USER> source8 = this.GetEntities<T_FM_USER>(e => listUserID.Contains<Guid?>(e.ID), (BaseFilter) null, (string[]) null);
          List<Guid> listAllIDTask = new List<Guid>();
          List<string> listAllNameTask = new List<string>();
          source8.ForEach<T_FM_USER>(e =>
          {
            if (listAllIDTask.Contains(e.ID))
              return;
            listAllIDTask.Add(e.ID);
            listAllNameTask.Add(e.NAME);
          });
          listTaskSend.AddRange(this.NotificationTaskService.InsertUserNoticeTaskModels("法律法规更新与融入", (List<Guid>) null, filter.OrgId, listAllIDTask, listAllNameTask, DateTime.Now, 0, "LR010"));
        }
        // This filter has no meeting-type condition, so a meeting of any type with this creation
        // type qualifies. Each matching recorder gets one task.
        IEnumerable<T_SC_MT_MEETING> source15 = meetings.Where<T_SC_MT_MEETING>(e => e.CREACTTYPE == CREACTTYPEEnum.标准化系统评审);
        if (source15 != null && source15.Any<T_SC_MT_MEETING>())
        {
          IEnumerable<Guid> userIDs = source15.Where<T_SC_MT_MEETING>(e => e.USER_ID_RECORDER.HasValue && !e.ISCANCEL && !e.IS_DELETED).Select<T_SC_MT_MEETING, Guid>(e => e.USER_ID_RECORDER.Value);
          if (userIDs != null && userIDs.Any<Guid>())
          {
            IEnumerable<T_FM_USER> source8 = this.GetEntities<T_FM_USER>(e => userIDs.Contains<Guid>(e.ID), (BaseFilter) null, Array.Empty<string>());
            foreach (T_FM_USER entity in source8)
              listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("标准化系统评审意见", new Guid?(), filter.OrgId, entity.ID, entity.NAME, DateTime.Now, 0, "OG034_EDIT"));
          }
        }
        // Any meeting type qualifies here as well, and one task goes to emp.
        IEnumerable<T_SC_MT_MEETING> source16 = meetings.Where<T_SC_MT_MEETING>(e => e.CREACTTYPE == CREACTTYPEEnum.内部设计文件);
        if (source16 != null && source16.Any<T_SC_MT_MEETING>())
          listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("人员任命书", new Guid?(), filter.OrgId, emp.ID, emp.NAME, DateTime.Now, 0, "OG010"));
        IEnumerable<T_SC_MT_MEETING> source17 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.认可与奖励);
        if (source17 != null && source17.Any<T_SC_MT_MEETING>())
        {
          // The recipient is the user in the type-0, status-2 department whose approval role name
          // contains "安环部安全员". No task is sent if that department, that role or that user is
          // not found.
          T_FM_DEPARTMENT depSafe = this.GetEntity<T_FM_DEPARTMENT>(e => !e.IS_DELETED && e.DEPARTMENT_TYPE == 0 && e.DEPARTMENT_STATUS == 2);
          if (depSafe != null)
          {
            T_PF_APPROVAL_ROLE approrole = this.GetEntity<T_PF_APPROVAL_ROLE>(e => e.NAME.Contains("安环部安全员"));
            T_FM_USER entity = approrole == null ? null : this.GetEntity<T_FM_USER>(e => e.DEPARTMENT_ID.HasValue && e.DEPARTMENT_ID.Value == depSafe.ID && e.APPROVE_ROLE_ID.HasValue && e.APPROVE_ROLE_ID.Value == approrole.ID);
            if (entity != null)
              listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("认可与奖励上报", new Guid?(), filter.OrgId, entity.ID, entity.NAME, DateTime.Now, 0, "OG028"));
          }
        }
        IEnumerable<T_SC_MT_MEETING> source18 = meetings.Where<T_SC_MT_MEETING>(e => e.CREACTTYPE == CREACTTYPEEnum.部门安全职责公示);
        if (source18 != null && source18.Any<T_SC_MT_MEETING>())
        {
          IEnumerable<T_FM_DEPARTMENT> departments = this.GetEntities<T_FM_DEPARTMENT>(e => e.ENABLE_STATUS == 0 && !e.IS_DELETED && e.DEPARTMENT_TYPE == 0 && e.DEPARTMENT_STATUS == 1, (BaseFilter) null, (string[]) null);
          if (departments != null && departments.Any<T_FM_DEPARTMENT>())
          {
            IEnumerable<Guid> listDepID = departments.Select<T_FM_DEPARTMENT, Guid>(e => e.ID);
            // Recipients are users holding a role whose name contains the department safety
            // officer text, inside enabled type-0 departments with status 1. If no such role
            // exists, no task is sent.
            T_PF_APPROVAL_ROLE approveRole = this.GetEntity<T_PF_APPROVAL_ROLE>(e => !e.IS_DELETED && e.NAME.Contains("部门安全员"));
            if (approveRole != null)
            {
              IEnumerable<T_FM_USER> source8 = this.GetEntities<T_FM_USER>(e => e.APPROVE_ROLE_ID.HasValue && e.APPROVE_ROLE_ID.Value == approveRole.ID && e.DEPARTMENT_ID.HasValue && listDepID.Contains<Guid>(e.DEPARTMENT_ID.Value), (BaseFilter) null, (string[]) null);
              foreach (T_FM_USER entity in source8)
                listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("员工意见征集", new Guid?(), filter.OrgId, entity.ID, entity.NAME, DateTime.Now, 0, "OG060"));
            }
          }
        }
        IEnumerable<T_SC_MT_MEETING> source19 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.应急年度培训);
        // The same annual emergency training meetings handled above also give emp this
        // evaluation-plan task.
        if (source19 != null && source19.Any<T_SC_MT_MEETING>())
          listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("安全标准化内部评价计划录入", new Guid?(), filter.OrgId, emp.ID, emp.NAME, DateTime.Now, 0, "PE027"));
        IEnumerable<T_SC_MT_MEETING> source20 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.作业文件计划);
        if (source20 != null && source20.Any<T_SC_MT_MEETING>())
          listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("安全生产方针调查", new Guid?(), filter.OrgId, emp.ID, emp.NAME, DateTime.Now, 0, "PT014"));
        IEnumerable<T_SC_MT_MEETING> source21 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.变化识别与评估);
        if (source21 != null && source21.Any<T_SC_MT_MEETING>())
        {
          // Distinct creator IDs are materialized into a list before the lookup. The tasks use the
          // shared deadline computed earlier.
          List<Guid> list3 = source21.Where<T_SC_MT_MEETING>(e => e.CREATER_ID.HasValue).Select<T_SC_MT_MEETING, Guid>(e => e.CREATER_ID.Value).Distinct<Guid>().ToList<Guid>();
          if (list3 != null && list3.Any<Guid>())
          {
            IEnumerable<T_FM_USER> source8 = this.GetEntities<T_FM_USER>(e => !e.IS_DELETED && e.ENABLE_STATUS == 0 && list3.Contains(e.ID), (BaseFilter) null, (string[]) null);
            List<Guid> listUserIDTask = new List<Guid>();
            List<string> listUserNameTask = new List<string>();
            source8.ForEach<T_FM_USER>(e =>
            {
              if (listUserIDTask.Contains(e.ID))
                return;
              listUserIDTask.Add(e.ID);
              listUserNameTask.Add(e.NAME);
            });
            listTaskSend.AddRange(this.NotificationTaskService.InsertUserNoticeTaskModels("变化识别评估表", new Guid?(), filter.OrgId, listUserIDTask, listUserNameTask, DateTime.Now, taskEndTime, 0, "PR023", new Guid?()));
          }
        }
        // Meetings of any of the four listed creation types together produce a single task to emp.
        IEnumerable<T_SC_MT_MEETING> source22 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && (e.CREACTTYPE == CREACTTYPEEnum.应急年度演练 || e.CREACTTYPE == CREACTTYPEEnum.年度风险评价计划 || e.CREACTTYPE == CREACTTYPEEnum.承包方安全评估计划 || e.CREACTTYPE == CREACTTYPEEnum.年度危废年度审定));
        if (source22 != null && source22.Any<T_SC_MT_MEETING>())
          listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("内部设计文件审核表", new Guid?(), filter.OrgId, emp.ID, emp.NAME, DateTime.Now, 0, "PR002"));
        IEnumerable<T_SC_MT_MEETING> source23 = meetings.Where<T_SC_MT_MEETING>(e => e.MEETINGTYPE == SCMEETINGTYPE.综合会议 && e.CREACTTYPE == CREACTTYPEEnum.应急年度培训);
        if (source23 != null && source23.Any<T_SC_MT_MEETING>())
          listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("应急预案修订记录", new Guid?(), filter.OrgId, emp.ID, emp.NAME, DateTime.Now, 0, "SC067"));
        IEnumerable<T_SC_MT_MEETING> source24 = meetings.Where<T_SC_MT_MEETING>(e => e.CREACTTYPE == CREACTTYPEEnum.年度放炮计划);
        if (source24 != null && source24.Any<T_SC_MT_MEETING>())
        {
          // The mine type is looked up as the enum row with this code and value. Production units
          // linked to it, whose department is type 0 and has a head, supply the recipients, and
          // Nav_Department is loaded with them so its head can be read.
          T_FM_ENUMS lyType = this.GetEntity<T_FM_ENUMS>(e => e.CODE == "BSMineTypeEnum" && e.VALUE == 20);
          IEnumerable<T_FM_DEPARTMENT_PRODUCTION_UNIT> source8 = this.GetEntities<T_FM_DEPARTMENT_PRODUCTION_UNIT>(e => e.ENUMS_ID == lyType.ID && e.Nav_Department.USER_ID.HasValue && e.Nav_Department.DEPARTMENT_TYPE == 0, (BaseFilter) null, "Nav_Department");
          if (source8 != null && source8.Any<T_FM_DEPARTMENT_PRODUCTION_UNIT>())
          {
            IEnumerable<Guid> listUserID = source8.Select<T_FM_DEPARTMENT_PRODUCTION_UNIT, Guid>(e => e.Nav_Department.USER_ID.Value);
            IEnumerable<T_FM_USER> source11 = this.GetEntities<T_FM_USER>(e => listUserID.Contains<Guid>(e.ID), (BaseFilter) null, (string[]) null);
            List<Guid> listUserIDD = new List<Guid>();
            List<string> listUserNAMED = new List<string>();
            source11.ForEach<T_FM_USER>(e =>
            {
              if (listUserIDD.Contains(e.ID))
                return;
              listUserIDD.Add(e.ID);
              listUserNAMED.Add(e.NAME);
            });
            listTaskSend.AddRange(this.NotificationTaskService.InsertUserNoticeTaskModels("回采计划", new Guid?(), filter.OrgId, listUserIDD, listUserNAMED, DateTime.Now, taskEndTime, 0, "TL014", new Guid?()));
          }
        }
        IEnumerable<T_SC_MT_MEETING> source25 = meetings.Where<T_SC_MT_MEETING>(e => e.CREACTTYPE == CREACTTYPEEnum.领导会);
        if (source25 != null && source25.Any<T_SC_MT_MEETING>())
        {
          // Each meeting's creator, if enabled and not deleted, gets one task per meeting. This is
          // the only call here that passes 2 and an empty code string.
          IEnumerable<Guid> listUserID = source25.Where<T_SC_MT_MEETING>(e => e.CREATER_ID.HasValue).Select<T_SC_MT_MEETING, Guid>(e => e.CREATER_ID.Value).Distinct<Guid>();
          if (listUserID != null && listUserID.Any<Guid>())
          {
            IEnumerable<T_FM_USER> source8 = this.GetEntities<T_FM_USER>(e => !e.IS_DELETED && e.ENABLE_STATUS == 0 && listUserID.Contains<Guid>(e.ID), (BaseFilter) null, (string[]) null);
            foreach (T_SC_MT_MEETING scMtMeeting1 in source25)
            {
              if (scMtMeeting1.CREATER_ID.HasValue)
              {
                T_FM_USER entity = source8.FirstOrDefault<T_FM_USER>(e => e.ID == scMtMeeting1.CREATER_ID.Value);
                if (entity != null)
                  listTaskSend.Add(this.NotificationTaskService.InsertUserNoticeTaskModel("请上传下年度生产作业计划至文件库", new Guid?(), filter.OrgId, entity.ID, entity.NAME, DateTime.Now, 2, ""));
              }
            }
          }
        }
        // filter.Keyword identifies the sync-task record. When it is found, any parameter text is
        // cleared and both the end time and the last success time are stamped with the current
        // time.
        taskSync = this.GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
        if (taskSync != null)
        {
          if (taskSync.SYNC_PARAM != null)
            taskSync.SYNC_PARAM = "";
          taskSync.TASK_END_TIME = DateTime.Now;
          taskSync.UPDATE_SUCCES_TIME = new DateTime?(DateTime.Now);
        }
        // All writes share one commit: the sync task if present, the updated end records, and then
        // the new tasks. When no task was built, the callback returns after the updates, so the
        // end records are still saved.
        this.UnifiedCommit(() =>
        {
          if (taskSync != null)
            this.UpdateEntityNoCommit(taskSync);
          this.BantchUpdateEntityNoCommit(listMtEnd);
          if (listTaskSend == null || !listTaskSend.Any<T_FM_NOTIFICATION_TASK>())
            return;
          this.BantchSaveEntityNoCommit<T_FM_NOTIFICATION_TASK>(listTaskSend);
        });
        // The logged count is the end records closed plus the tasks created; for example, 3 end
        // records and 5 tasks log 8.
        int count = (listMtEnd != null && listMtEnd.Any<T_SC_MT_MEETING_END>() ? listMtEnd.Count<T_SC_MT_MEETING_END>() : 0) + (listTaskSend != null && listTaskSend.Any<T_FM_NOTIFICATION_TASK>() ? listTaskSend.Count : 0);
        // The log stores the raw Parameter1 text together with the request's trace identifier.
        this.SyncLogDetailService.InsertSyncLogDetail(this.HttpContext.Items, this.HttpContext.TraceIdentifier, filter.OrgId, count, filter.Parameter1, SyncLogType.ScheduleTask);
        return true;
      }
      catch (Exception ex)
      {
        // When a stack trace exists, the rethrown message carries the original message and
        // exception. Otherwise the message carries the request path and the original message.
        if (!string.IsNullOrEmpty(ex.StackTrace))
          throw new Exception("错误日志：[Message]" + ex.Message, ex);
        throw new Exception("【" + this.HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message);
      }
    }
  }
}
