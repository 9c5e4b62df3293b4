/*
 * Turns the enabled, undeleted meeting plan settings into meetings for a reference date. That date
 * is the current time unless Parameter1 holds a parseable date. A plan is kept when ISTimeOK
 * accepts its RUNSETTIME against that date and its frequency (year, day, week, month or quarter)
 * matches the day. For each kept plan that has no meeting created in that day's window, the plan's
 * approval-role users are filtered by their department's link to the plan. One meeting, an
 * optional content row and notification tasks are created per remaining user, then saved with the
 * sync task in one commit per plan and written to the sync log.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.SC;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using NORNEZA.WebApi.Models.AuthorizeAttribute;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 安环部--上下周会/月会/年会计划设置
    /// </summary>
    public partial class SCController : AuthorizeApiController<T_SC_MT_PLAN_SET>
    {
        /// <summary>
        /// 上下周会/月会/年会计划执行
        /// </summary>
        [SessionVerify(false)]
        public JsonActionResult<bool> RunSCPlanSet([FromBody] KeywordFilter filter)
        {
            return SafeExecute<bool>(() =>
            {
                // The reference time defaults to now. A parseable Parameter1 replaces it, and
                // parse errors are swallowed so the default stays. Every later date check, meeting
                // code and CREATE_TIME derives from this value.
                DateTime dt = DateTime.Now;
                if (!string.IsNullOrEmpty(filter.Parameter1))
                {
                    try
                    {
                        dt = Convert.ToDateTime(filter.Parameter1);
                    }
                    catch { }
                }
                // Parameter1 is overwritten only after the date has been read from it. This fixed
                // text is what GetOrderEntities receives here and what InsertSyncLogDetail logs at
                // the end.
                filter.Parameter1 = " ENABLE_STATUS = false ";
                // Only plans that are not deleted and have ENABLE_STATUS 0 are candidates.
                Expression<Func<T_SC_MT_PLAN_SET, bool>> funWhere = e => (e.IS_DELETED == false && e.ENABLE_STATUS == 0); 
                #region 安环设置

                // Nav_ContentName is loaded with each plan because its NAME becomes the meeting
                // name, the notification title and the emergency test further down.
                var listPlanSet = GetOrderEntities<T_SC_MT_PLAN_SET>(funWhere, filter, "Nav_ContentName").ToList();
                var listPlanSetRund = new List<T_SC_MT_PLAN_SET>();
                if (listPlanSet.Count >= 1)
                {
                    // This user is needed only for the SC024 log entry. The first active user
                    // whose code starts with "admin" is preferred. Otherwise the active creator of
                    // the first plan in the list is used.
                    var user = GetEntity<T_FM_USER>(e => e.CODE.StartsWith("admin") && e.ENABLE_STATUS == 0);
                    if (user == null)
                    {
                        user = GetEntity<T_FM_USER>(e => e.ID == listPlanSet[0].CREATER_ID.Value && e.ENABLE_STATUS == 0);
                    }
                    // The same value of 5 is passed as both tolerances to ISTimeOK.
                    int isOKTime = 5;//时间相差秒数   例如相差5秒那么都不会运行计划任务
                    var isStartMonths = new List<int> { 1, 4, 7, 10 };//季度计划只在周期开始的月份执行 1.4.7.10月份开始
                    for (int i = 0; i < listPlanSet.Count; i++)
                    {
                        // Plans whose RUNSETTIME is rejected by ISTimeOK are dropped before any
                        // frequency test.
                        if (!ISTimeOK(listPlanSet[i].RUNSETTIME,dt, isOKTime, isOKTime))
                        {
                            continue;
                        }

                        switch (listPlanSet[i].PLANCHECKFREQUENCY)
                        {
                            case BSPLANCHECKFREQUENCYEnum.Year:
                                // RUNDATA is a comma-separated list of month-day entries. The
                                // separator inside the entries decides which branch parses them:
                                // "-" is checked first, then "/".
                                if (!string.IsNullOrEmpty(listPlanSet[i].RUNDATA))
                                {
                                    var restDatas = listPlanSet[i].RUNDATA.Split(",").ToList();
                                    if (listPlanSet[i].RUNDATA.Contains("-"))
                                    {
                                        for (int a = 0; a < restDatas.Count; a++)
                                        {
                                            try
                                            {
                                                // Each entry gets the current year prepended and is
                                                // parsed, then compared with the reference day in
                                                // padded and unpadded form. The first match adds the
                                                // plan once and breaks. An unparseable entry throws
                                                // into the empty catch and the next entry is tried.
                                                if ((!string.IsNullOrEmpty(restDatas[a]) &&
                                                    Convert.ToDateTime($"{dt.Year}-{restDatas[a]}") == Convert.ToDateTime(dt.ToString("yyyy-MM-dd"))) ||
                                                    (!string.IsNullOrEmpty(restDatas[a]) &&
                                                    Convert.ToDateTime($"{dt.Year}-{restDatas[a]}") == Convert.ToDateTime(dt.ToString("yyyy-M-d"))))
                                                {
                                                    listPlanSetRund.Add(listPlanSet[i]);
                                                    break;
                                                }
                                            }
                                            catch { }
                                        }

                                    }
                                    else if (listPlanSet[i].RUNDATA.Contains("/"))
                                    {
                                        for (int a = 0; a < restDatas.Count; a++)
                                        {
                                            try
                                            {
                                                // Same test as the "-" branch, but built with "/"
                                                // separators.
                                                if ((!string.IsNullOrEmpty(restDatas[a]) &&
                                                    Convert.ToDateTime($"{dt.Year}/{restDatas[a]}") == Convert.ToDateTime(dt.ToString("yyyy/MM/dd"))) ||
                                                    (!string.IsNullOrEmpty(restDatas[a]) &&
                                                    Convert.ToDateTime($"{dt.Year}/{restDatas[a]}") == Convert.ToDateTime(dt.ToString("yyyy/M/d"))))
                                                {
                                                    listPlanSetRund.Add(listPlanSet[i]);
                                                    break;
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                break;
                            //每天
                            case BSPLANCHECKFREQUENCYEnum.Day:
                                // Daily plans run on every call that passes the time check.
                                listPlanSetRund.Add(listPlanSet[i]);
                                break;
                            //周
                            case BSPLANCHECKFREQUENCYEnum.Week:
                                // WEEKDATA is compared with the .NET DayOfWeek number, where
                                // Sunday is 0 and Saturday is 6, so a WEEKDATA of 1 matches
                                // Mondays. A plan without WEEKDATA never runs.
                                if (listPlanSet[i].WEEKDATA.HasValue && ((int)dt.DayOfWeek == (int)listPlanSet[i].WEEKDATA.Value))
                                {
                                    listPlanSetRund.Add(listPlanSet[i]);
                                }
                                break;
                            //每月
                            case BSPLANCHECKFREQUENCYEnum.Month:
                                // DATA is the day of the month. A DATA of 31 only matches in
                                // months that have a 31st day.
                                if (listPlanSet[i].DATA.HasValue && listPlanSet[i].DATA.Value == dt.Day)
                                {
                                    listPlanSetRund.Add(listPlanSet[i]);
                                }
                                break;
                            //季度
                            case BSPLANCHECKFREQUENCYEnum.Quarterly:
                                // A quarterly plan needs both the day match and a month in
                                // isStartMonths. With DATA 5, the plan runs on the 5th of April
                                // but not on the 5th of May.
                                if (listPlanSet[i].DATA.HasValue && listPlanSet[i].DATA.Value == dt.Day && isStartMonths.Contains(dt.Month))
                                {
                                    listPlanSetRund.Add(listPlanSet[i]);
                                }
                                break;
                        }


                    }
                    if (listPlanSetRund.Count >= 1)
                    {
                        // The duplicate check covers the window from 30 minutes before the
                        // reference day's midnight to the next midnight. Only Manual or
                        // AutomaticEmergency meetings that reference one of the plans selected to
                        // run are counted. They are loaded once for all plans.
                        var dtFirst = dt.Date;
                        var listPlansetId = listPlanSetRund.Select(e => e.ID).ToList();
                        var dtCheckMin = dtFirst.AddMinutes(-30);
                        var listMeetings = GetOrderEntities<T_SC_MT_MEETING>(e => ((int?)e.CREACTTYPE == (int)CREACTTYPEEnum.Manual || (int?)e.CREACTTYPE == (int)CREACTTYPEEnum.AutomaticEmergency)
                        && e.CREATE_TIME>=dtCheckMin  && e.CREATE_TIME <= dtFirst.AddDays(1) 
                        && e.PLANSET_ID.HasValue &&  listPlansetId.Contains(e.PLANSET_ID.Value)).ToList();
                        Guid PLANSET_ID = Guid.Empty;
                        T_SC_MT_MEETING existingMeeting = null;
                        var listSafeCheckAdd = new List<T_SC_MT_MEETING>();
                        var listcont = new List<T_SC_MT_MEETING_CONTENT>();
                        List<T_FM_USER> listFMUserNotice = null;
                        List<T_FM_DEPARTMENT> listFMDepartment = null;
                        int sum = 0;
                        DateTime dtIsNow = dtFirst;

                        DateTime dtModifytime = DateTime.Now;

                        // The role lookup only controls the SC024 log entry below. Processing
                        // continues whether or not the role is found.
                        var PFApprovalRole = GetEntity<T_PF_APPROVAL_ROLE>(e => e.NAME.Contains("安环部"));
                        if (PFApprovalRole == null || PFApprovalRole.ID == default)
                        {
                            try
                            {
                                // The log uses the first selected plan's ORG_ID. Any failure,
                                // including a missing org or user, is swallowed so the run goes
                                // on.
                                SysLogService.AddLog(listPlanSetRund[0].ORG_ID.Value, user.ID, PFSysLogTypeEnum.TaskRun, $"SC024", $"未找到审批角色【安环部】", null, null);
                            }
                            catch { }
                        }
                        var listPlanSetID = listPlanSetRund.Select(e => e.ID);
                        // Department links for all selected plans are read in one query and then
                        // narrowed per plan inside the loop.
                        var listPlanSetDep = GetEntities<T_SC_MT_PLAN_SET_DEPARTMENT>(e => listPlanSetID.Contains(e.PLAN_SET_ID));
                        IEnumerable<T_SC_MT_PLAN_SET_DEPARTMENT> listPlanSetDepByPlanSetId = null;
                        T_SC_MT_PLAN_SET_DEPARTMENT planSetDepByApprove = null;
                        // Parent departments fetched for Zone users are cached here across all
                        // plans, so each parent is read at most once per call.
                        var listFMDepartmentCheck = new List<T_FM_DEPARTMENT>();//通知任务已经取到的主部门
                        T_FM_DEPARTMENT depCheck = null;
                        bool isAdd = false;

                        // The sync task named by filter.Keyword is stamped with a success time and
                        // a cleared SYNC_PARAM. It is then saved again in every plan's commit.
                        var task = GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                        if (task!=null)
                        {
                            task.UPDATE_SUCCES_TIME = DateTime.Now;
                            task.SYNC_PARAM = "";
                        } 
                        string formCode = "";
                        List<T_FM_NOTIFICATION_TASK> listTask = null;
                        for (int i = 0; i < listPlanSetRund.Count; i++)
                        {
                            // The lists are recreated per plan so that each commit holds only that
                            // plan's meetings, contents and tasks.
                            listSafeCheckAdd = new List<T_SC_MT_MEETING>();
                            listcont = new List<T_SC_MT_MEETING_CONTENT>();
                            List<string> listTitle = new List<string> { };
                            List<Guid> listId = new List<Guid> { };
                            var listUserId = new List<Guid> { };
                            var listUserName = new List<string> { };

                            PLANSET_ID = listPlanSetRund[i].ID;
                            //根据计划查找当天已生成的会议，防止重复生成

                            existingMeeting = listMeetings.FirstOrDefault(e => e.PLANSET_ID.Value == PLANSET_ID);

                            if (existingMeeting == null)
                            {
                                listFMDepartment = new List<T_FM_DEPARTMENT> { };
                                listFMUserNotice = new List<T_FM_USER> { };
                                // A plan without APPROVE_ROLE_ID keeps an empty user list and is
                                // skipped at the count check below.
                                if (listPlanSetRund[i].APPROVE_ROLE_ID!=null)
                                {
                                    /**
                                     * 计划内容的部门和审批角色关联的部门可能不一致
                                     * 根据审批角色下人员所在部门(及其上层部门)与计划部门比对，决定是否通知
                                     */
                                    var listUser = GetEntities<T_FM_USER>(e => e.APPROVE_ROLE_ID == listPlanSetRund[i].APPROVE_ROLE_ID && e.ENABLE_STATUS == 0, null, "Nav_Department");
                                    //加查到审批角色
                                    if (listUser != null && listUser.Any())
                                    {
                                        listFMUserNotice = listUser.ToList();
 
                                        // This is a deferred Where over the preloaded links. It is
                                        // enumerated within the same iteration, so the captured i
                                        // still points to this plan.
                                        listPlanSetDepByPlanSetId = listPlanSetDep.Where(e=> e.PLAN_SET_ID==listPlanSetRund[i].ID);

                                        // If the plan has no department links, no filtering
                                        // happens and every role user is notified.
                                        if (listPlanSetDepByPlanSetId!=null && listPlanSetDepByPlanSetId.Any())
                                        {
                                            for (int k = 0; k < listFMUserNotice.Count; k++)
                                            {
                                                isAdd = false;
                                                //通知 根据部门类型来;
                                                switch (listFMUserNotice[k].Nav_Department.DEPARTMENT_TYPE)
                                                {
                                                    // A user in a company-level department is kept only
                                                    // if that department is itself linked to the plan.
                                                    case (int)PFDepartmentTypeEnum.Company:
                                                        if (listFMUserNotice[k].DEPARTMENT_ID.HasValue)
                                                        {
                                                            //公司
                                                            planSetDepByApprove = listPlanSetDepByPlanSetId.FirstOrDefault(e => e.ORG_ID_DEPARTMENT == listFMUserNotice[k].DEPARTMENT_ID.Value);
                                                            if (planSetDepByApprove != null)
                                                                isAdd = true;
                                                        }
                                                        break;
                                                    // A user in a department-level unit is kept only if
                                                    // the parent of that unit is linked to the plan.
                                                    case (int)PFDepartmentTypeEnum.Department:
                                                        if (listFMUserNotice[k].Nav_Department.PARENT_ID!=null)
                                                        {
                                                            planSetDepByApprove = listPlanSetDepByPlanSetId.FirstOrDefault(e => e.ORG_ID_DEPARTMENT == listFMUserNotice[k].Nav_Department.PARENT_ID);
                                                            if (planSetDepByApprove != null)
                                                                isAdd = true;
                                                        }
                                                        break;
                                                    // A zone user's parent department is fetched, or
                                                    // taken from the cache, and kept only if it exists
                                                    // and its ID is linked to the plan.
                                                    case (int)PFDepartmentTypeEnum.Zone:
                                                        if (listFMUserNotice[k].Nav_Department.PARENT_ID != null)
                                                        {
                                                            depCheck = listFMDepartmentCheck.FirstOrDefault(e => e.ID == listFMUserNotice[k].Nav_Department.PARENT_ID);
                                                            if (depCheck == null)
                                                            {
                                                                depCheck = GetEntity<T_FM_DEPARTMENT>(listFMUserNotice[k].Nav_Department.PARENT_ID.Value);
                                                                listFMDepartmentCheck.Add(depCheck);
                                                            }
                                                            if (depCheck != null)
                                                            {
                                                                planSetDepByApprove = listPlanSetDepByPlanSetId.FirstOrDefault(e => e.ORG_ID_DEPARTMENT == depCheck.ID);
                                                                if (planSetDepByApprove != null)
                                                                    isAdd = true;
                                                            }
                                                        }
                                                        break;
                                                    // Users in class-level departments are always kept,
                                                    // whatever the plan's links.
                                                    case (int)PFDepartmentTypeEnum.Class:
                                                        isAdd = true;
                                                        break;
                                                }
                                                if (isAdd)
                                                {
                                                }
                                                else
                                                {
                                                    // After a removal, the next user shifts down into
                                                    // index k. Stepping k back makes sure that user is
                                                    // examined. For example, removing index 2 of 5 sets
                                                    // k to 1, and the loop then checks the user formerly
                                                    // at index 3.
                                                    listFMUserNotice.Remove(listFMUserNotice[k]);
                                                    k = k - 1;
                                                }
                                            }
                                        }
                                     
                                        //给部门用
                                        for (int k = 0; k < listFMUserNotice.Count; k++)
                                        {
                                            // listFMDepartment is filled in the same order as
                                            // listFMUserNotice. Index k refers to the same user's
                                            // department when meetings are built.
                                            listFMDepartment.Add(listFMUserNotice[k].Nav_Department);
                                        }
                                    } 
                                }
                                else
                                { 
                                }

                                // Without any remaining user, the plan produces nothing and
                                // nothing is saved for it.
                                if (listFMUserNotice.Count < 1)
                                    continue;
                                // SC028 is the form code for safe-check and fire-check meetings,
                                // and SC032 is used for every other type. It is passed to the
                                // notification service.
                                formCode = (listPlanSetRund[i].MEETINGTYPE == SCMEETINGTYPE.SafeCheck || listPlanSetRund[i].MEETINGTYPE == SCMEETINGTYPE.FireCheck ? "SC028" : "SC032");
                                //是否增加会议
                                for (int k = 0; k < listFMUserNotice.Count; k++)
                                {
                                    // Every notified user gets a separate meeting, with that user
                                    // as creator and originator.
                                    var model = new T_SC_MT_MEETING();
                                    model.ID = Guid.NewGuid();
                                    model.ORG_ID = filter.GetOrgId();
                                    model.NAME = listPlanSetRund[i]?.Nav_ContentName?.NAME;
                                    // The code is "HY", then the reference time down to the hour,
                                    // then the plan index and the user index. For plan 0 and user
                                    // 3 the suffix is "03".
                                    model.CODE = $"HY{dt.ToString("yyyyMMddHH")}{i.ToString()}{k.ToString()}";
                                    model.CREATER_ID = listFMUserNotice[k].ID;
                                    model.MEETINGTYPE = listPlanSetRund[i].MEETINGTYPE;
                                    model.PLANSET_ID = listPlanSetRund[i].ID;
                                    model.CREACTTYPE = CREACTTYPEEnum.Manual;
                                    model.STATUS = PFStandardStatus.Modify;
                                    model.USER_ID_ORIGINATOR = listFMUserNotice[k].ID;
                                    // The level comes from the user's department type, but a
                                    // fire-check meeting always uses the class level.
                                    model.LEVELVALUE = listFMDepartment[k].DEPARTMENT_TYPE;
                                    if (model.MEETINGTYPE == SCMEETINGTYPE.FireCheck)
                                    {
                                        model.LEVELVALUE = (int)PFDepartmentTypeEnum.Class;
                                    }
                                    model.DEPARTMENT_ID = listFMDepartment[k].ID;
                                    // The meeting is stamped with the reference time rather than
                                    // the save time. This keeps it inside the duplicate window
                                    // that a later run for the same day checks.
                                    model.CREATE_TIME = dt;
                                    if (listPlanSetRund[i].CONTENTNAME_ID != null)
                                    {
                                        // A content row is added only when the plan has a content
                                        // name, and it points to the new meeting.
                                        listcont.Add(new T_SC_MT_MEETING_CONTENT()
                                        {
                                            ID = Guid.NewGuid(),
                                            ORG_ID = model.ORG_ID,
                                            MEETING_ID = model.ID,
                                            CONTENTNAME_ID = listPlanSetRund[i].CONTENTNAME_ID.Value
                                        });
                                    }
                                    listSafeCheckAdd.Add(model);
                                    // listId, listUserId and listUserName grow together, so
                                    // position k in each describes the same meeting and user for
                                    // the notification call.
                                    listId.Add(model.ID);
                                    listUserId.Add(listFMUserNotice[k].ID);
                                    listUserName.Add(listFMUserNotice[k].NAME);
                                    if (model.MEETINGTYPE == SCMEETINGTYPE.FireCheck ||
                                        model.MEETINGTYPE == SCMEETINGTYPE.SafeCheck)
                                    {
                                        listTitle.Add($"请召开{model.MEETINGTYPE.GetDescription()}");
                                    }
                                    else
                                    {
                                        // Every title within one plan is built from the plan's
                                        // meeting type and content name, so all of them are
                                        // identical.
                                        listTitle.Add($"请召开{ model.MEETINGTYPE.GetDescription()}-{listPlanSetRund[i]?.Nav_ContentName?.NAME }会议");
                                        //潜在紧急 --设置为紧急任务
                                        if (listPlanSetRund[i]?.Nav_ContentName?.NAME == "潜在紧急事件讨论")
                                        {
                                            model.CREACTTYPE = CREACTTYPEEnum.AutomaticEmergency;
                                        }
                                    }
                                }

                                //3、消息推送
                                if (listTitle.Count > 0)
                                {
                                    // Because the titles within a plan are the same, the first
                                    // title is used for all of this plan's tasks. The plan's
                                    // frequency is passed as an int.
                                    listTask = NotificationTaskService.InsertUserNoticeTaskModels(listTitle[0],
                                        listId, filter.OrgId, listUserId, listUserName, DateTime.Now, 0, formCode, FMTASKTYPE.SCSafeCheckMeetingTaskRun, (int)listPlanSetRund[i].PLANCHECKFREQUENCY);
                                    //保存
                                    UnifiedCommit(() =>
                                    {
                                        // The meetings, contents, tasks and sync task for this
                                        // plan are saved in one UnifiedCommit call. A failure for
                                        // one plan therefore does not hold back the saves of plans
                                        // that were already committed.
                                        BantchSaveEntityNoCommit(listSafeCheckAdd);
                                        BantchSaveEntityNoCommit(listcont);
                                        BantchSaveEntityNoCommit(listTask);
                                        if (task != null)
                                            UpdateEntityNoCommit(task);
                                    });
                                    //获取记录的
                                    sum = (listSafeCheckAdd == null || !listSafeCheckAdd.Any() ? 0 : listSafeCheckAdd.Count)
                                        + (listcont == null || !listcont.Any() ? 0 : listcont.Count) + (listTask == null || !listTask.Any() ? 0 : listTask.Count);
                                    // Each plan gets its own log entry with its row count. The
                                    // fixed text set earlier in Parameter1 goes into the log.
                                    SyncLogDetailService.InsertSyncLogDetail(HttpContext.Items, HttpContext.TraceIdentifier, filter.OrgId, sum, filter.Parameter1, SyncLogType.Manually);

                                }
                            }
                        }
                    }
                }
                #endregion
                // The result is true whether or not any meeting was created.
                return true;
            });
        }
    }
}
