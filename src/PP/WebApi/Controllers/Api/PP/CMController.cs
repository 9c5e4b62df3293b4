/*
 * Exposes two POST endpoints that scheduled jobs call for the emergency-management module.
 * DailyRun reads the organisation's T_CM_CONFIG row and compares its month-day trigger dates with
 * the run date. On a matching day it builds notices and records for a potential emergency event,
 * the equipment demand survey, the survey evaluation master and the yearly drill plan, then writes
 * them with the config's LASTRUNDATE inside one UnifiedCommit. DrillPlanDetailWarm finds drill
 * plan details triggered on the run date that have no drill record yet, and creates two
 * notification tasks and one T_CM_DRILL_RECORD for each. Both actions take the run date from
 * Parameter1 when it parses, stamp the T_FM_SYNC_TASK found by Keyword when they save, and log the
 * number of rows produced.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Api;

using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using NORNEZA.MS.Domain.Entities.CM;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// Every action passes through CustomActionFilterAttribute; TypeFilter builds that filter
    /// through the dependency injection container, so the filter can take constructor dependencies.
    /// GetEntity, GetEntities and the NoCommit helpers used below come from the base controller and
    /// are called with types other than T_CM_DRILL_PLAN as well.
    /// </summary>
    [Route("api/PP/CM")]
    [TypeFilter(typeof(CustomActionFilterAttribute))]
    public class CMController : AuthorizeApiController<T_CM_DRILL_PLAN>
    {
        /// <summary>
        /// 通知任务服务
        /// </summary>
        private IFMNotificationTaskService NotificationTaskService { get; set; }

        /// <summary>
        /// 人员基础服务
        /// </summary>
        private IFMUserService UserService { get; set; }

        /// <summary>
        /// 日志明细
        /// </summary>
        private IFMSyncLogDetailService SyncLogDetailService { get; set; }

        /// <summary>
        /// 系统日志服务
        /// </summary>
        private IPFSysLogService SysLogService { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public CMController(IFMNotificationTaskService notificationTaskService, IPFSysLogService sysLogService, IFMUserService userService, IFMSyncLogDetailService syncLogDetailService)
        {
            // The four services are injected once per controller instance and are only read after
            // this point, because their setters are private.
            this.NotificationTaskService = notificationTaskService;
            this.SysLogService = sysLogService;
            this.UserService = userService;
            this.SyncLogDetailService = syncLogDetailService;
        }

        /// <summary>
        /// 应急系统的定时任务接口_演练
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("DailyRun")]
        public JsonActionResult<bool> DailyRun([FromBody] KeywordFilter filter)
        {
            // SafeExecute runs the lambda and wraps its bool in the JSON result. Every path in the
            // lambda returns true, including the path where no trigger matches.
            return SafeExecute(() =>
            {
                // Each of these holds the output of one branch below. It stays null unless its
                // branch runs, and the single commit at the end writes only the non-null ones.
                T_FM_NOTIFICATION_TASK TaskEvent = null;
                List<T_CM_EQUIPMENT_DEMAND_SURVEY> listDemandSurvey = null;
                List<T_FM_NOTIFICATION_TASK> listTaskDemandSurvey = null;
                T_FM_NOTIFICATION_TASK taskSurveyMaster = null;
                List<T_FM_NOTIFICATION_TASK> listTask = null;
                T_CM_EQUIPMENT_DEMAND_SURVEY_MASTER modelSurveyMaster = null;
                List<T_CM_EQUIPMENT_DEMAND_SURVEY_DETAIL> listSurveyDetail = null;
                T_FM_NOTIFICATION_TASK taskPlan = null;
                T_CM_DRILL_PLAN modelDrillPlan = null;
                T_FM_SYNC_TASK task = null;


                // Parameter1 lets the caller replay a chosen day. A string naming March 1 of some
                // year makes every trigger comparison below behave as on March 1. A string that
                // fails to parse falls back to the current time.
                DateTime dtNow = DateTime.Now;
                if (!string.IsNullOrEmpty(filter.Parameter1))
                {
                    try
                    {
                        dtNow = Convert.ToDateTime(filter.Parameter1);
                    }
                    catch (Exception ex)
                    {
                        dtNow = DateTime.Now;
                    }
                }
                // The raw Parameter1 string, not the parsed date, is what the sync log receives.
                string syncParam = filter.Parameter1;


                // When the organisation has no config row, a new one is built in memory with a
                // fresh ID. It reaches storage only through the UpdateEntityNoCommit call in the
                // final commit.
                var configDate = GetEntity<T_CM_CONFIG>(e => e.ORG_ID == filter.OrgId);
                if (configDate == null)
                {
                    configDate = new T_CM_CONFIG()
                    {
                        ID = Guid.NewGuid(),
                        ORG_ID = filter.OrgId,
                    };
                }
                #region 处理 潜在紧急事件
                // A missing trigger date gets a default. The default is written back with the
                // config when the final commit runs, so later runs read the stored value.
                bool bolUrgentEvent = false;
                if (!configDate.URGENT_EVENT_TRIGGER_TIME.HasValue)
                    configDate.URGENT_EVENT_TRIGGER_TIME = Convert.ToDateTime(dtNow.Year.ToString() + "-03-01");
                // Only month and day are compared, so a trigger stored with any year fires every
                // year. Example: a trigger of 03-01 gives "03-01"; that equals the run date's
                // "03-01" on March 1 and does not equal "03-02" on March 2.
                if (configDate.URGENT_EVENT_TRIGGER_TIME.Value.ToString("MM-dd") == dtNow.ToString("MM-dd"))
                    bolUrgentEvent = true;
                #endregion

                #region 处理 应急装备需求调查
                bool bolBeginDemandSurvey = false;
                bool bolEndDemandSurvey = false;
                //配置应急装备需求调查的开始时间
                if (!configDate.DEMAND_SURVEY_START_TIME.HasValue)
                    configDate.DEMAND_SURVEY_START_TIME = Convert.ToDateTime(DateTime.Now.Year.ToString() + "-03-01");
                //配置应急装备需求调查的截止时间
                if (!configDate.DEMAND_SURVEY_END_TIME.HasValue)
                    configDate.DEMAND_SURVEY_END_TIME = Convert.ToDateTime(DateTime.Now.Year.ToString() + "-03-15");

                //开始时间和当前时间对比是否执行，修改状态；截止时间对比当前时间
                if (configDate.DEMAND_SURVEY_START_TIME.Value.ToString("MM-dd") == dtNow.ToString("MM-dd"))
                    bolBeginDemandSurvey = true;
                // The configured end keeps its time of day and is moved into the run year. An end
                // of 03-15 00:00:00 becomes midnight at the start of March 15 of the run year.
                DateTime demandSureyEndTime = Convert.ToDateTime(dtNow.Year.ToString() + "-" + configDate.DEMAND_SURVEY_END_TIME.Value.ToString("MM-dd HH:mm:ss"));
                // This is true on every run from that end moment to the end of the year. The
                // evaluation below is kept to one per year by the check for an existing master row.
                if (demandSureyEndTime <= dtNow)
                    bolEndDemandSurvey = true;
                #endregion


                #region 处理 编制年度应急演练计划表
                // The drill plan trigger defaults to 01-01. It is matched on month and day only,
                // like the other triggers.
                bool bolDrillPlan = false;
                //配置编制年度应急演练计划表的触发时间
                if (!configDate.DRILL_PLAN_TRIGGER_TIME.HasValue)
                    configDate.DRILL_PLAN_TRIGGER_TIME = Convert.ToDateTime(DateTime.Now.Year.ToString() + "-01-01");
                //触发时间和当前时间对比是否执行
                if (configDate.DRILL_PLAN_TRIGGER_TIME.Value.ToString("MM-dd") == dtNow.ToString("MM-dd"))
                    bolDrillPlan = true;
                #endregion




                // The work runs only when at least one flag is set and the config has not already
                // run on this calendar day. LASTRUNDATE is set inside this block, so a second call
                // on March 1 skips straight to returning true. Days without a trigger leave
                // LASTRUNDATE unchanged.
                if ((bolUrgentEvent || bolDrillPlan || bolBeginDemandSurvey || bolEndDemandSurvey) && configDate.LASTRUNDATE.Date != dtNow.Date)//有一个处理 并且不为同一天
                {
                    #region 获取安环部

                    // The responsible user is looked up at most once per run. The urgent-event,
                    // evaluation and drill-plan branches share that user, and each branch looks
                    // the user up only if it is still null. msgUser receives the message from the
                    // lookup and is reused in the log entry.
                    string msgUser = string.Empty;
                    T_FM_USER user = null;
                    if (bolUrgentEvent)
                    {
                        if (user == null)
                        {
                            // A department and a post set in the config win over the role lookup;
                            // both must be non-null and non-empty. The first user returned for
                            // that post is taken. Otherwise the holder of the role "安环部负责人" is
                            // used.
                            if (configDate.DEPARTMENT_ID != null && configDate.POST_ID != null && configDate.DEPARTMENT_ID != Guid.Empty && configDate.POST_ID != Guid.Empty)
                            {
                                var users = this.UserService.GetDepPostUser(ref msgUser, (Guid)configDate.DEPARTMENT_ID, (Guid)configDate.POST_ID, true);
                                if (users != null && users.Any())
                                    user = users[0];
                            }
                            else
                            {
                                user = this.UserService.GetRoleUser(ref msgUser, "安环部负责人");
                            }
                        }
                        if (user == null)
                        {
                            // With no responsible user, only a system log entry is written, and no
                            // potential-event notice is created.
                            this.SysLogService.AddLog(filter.OrgId.Value, NORNEZA.Infrastructure.Api.AppContext.CurrentSession.UserID ?? Guid.Empty, "系统缺少【安环部负责人】", msgUser + "  体检计划接口【PP/CM/DailyRun】");
                        }
                        else
                        {
                            // The notice has an empty source ID and form code CM018, and runs from
                            // now to one day later. The service returns the task model, and the
                            // final commit writes it with UpdateEntityNoCommit.
                            TaskEvent = NotificationTaskService.InsertUserNoticeTaskModel("潜在紧急事件", Guid.Empty, filter.OrgId, user.ID, user.NAME, System.DateTime.Now, System.DateTime.Now.AddDays(1), 0, "CM018");
                        }
                    }
                    #endregion


                    #region 处理 应急装备需求调查
                    if (bolBeginDemandSurvey)
                    {
                        // The survey is created at most once per year. Any non-deleted survey for
                        // the run year, whatever its status, stops this branch.
                        var listDemandSurvey1 = GetEntities<T_CM_EQUIPMENT_DEMAND_SURVEY>(e => e.YEAR == dtNow.Year && !e.IS_DELETED);
                        if (listDemandSurvey1 == null || !listDemandSurvey1.Any())
                        {
                            // The role is matched by name containing "部门安全员". Only the single role
                            // returned by GetEntity is used; without it no surveys are created.
                            T_PF_APPROVAL_ROLE approveRole = GetEntity<T_PF_APPROVAL_ROLE>(e => e.NAME.Contains("部门安全员"));
                            if (approveRole != null)
                            {
                                List<T_FM_USER> listUser = new List<T_FM_USER>();
                                List<Guid> listDeptID = new List<Guid>();
                                var listRoleLeader1 = GetEntities<T_FM_USER>(e => e.APPROVE_ROLE_ID.HasValue && e.APPROVE_ROLE_ID == approveRole.ID && !e.IS_DELETED, include: new string[] { "Nav_Department" });
                                if (listRoleLeader1 != null && listRoleLeader1.Any())
                                {


                                    foreach (var roleUser in listRoleLeader1)
                                    {

                                        // Only holders whose department has DEPARTMENT_TYPE 0
                                        // qualify, and only the first holder met in each
                                        // department is kept. Example: three holders in two such
                                        // departments give two surveys. Holders without a
                                        // department are skipped.
                                        if (roleUser.Nav_Department?.DEPARTMENT_TYPE == 0)//班组级
                                        {
                                            if (roleUser.DEPARTMENT_ID.HasValue && !listDeptID.Contains(roleUser.DEPARTMENT_ID.Value))
                                            {
                                                listDeptID.Add(roleUser.DEPARTMENT_ID.Value);
                                                listUser.Add(roleUser);
                                            }
                                        }
                                    }

                                    // These lists run in parallel: index i in each list describes
                                    // the same notice task, so each survey adds to all of them
                                    // together.
                                    List<Guid> listKeyID = new List<Guid>();
                                    List<Guid> listUserID = new List<Guid>();
                                    List<string> listUserName = new List<string>();
                                    List<string> listTitle = new List<string>();
                                    listDemandSurvey = new List<T_CM_EQUIPMENT_DEMAND_SURVEY>();
                                    // The survey window runs from the start day at 00:00:00 to the
                                    // end day at 23:59:59 in the run year. With the defaults this
                                    // is 03-01 00:00:00 to 03-15 23:59:59.
                                    DateTime dtStart = Convert.ToDateTime(dtNow.Year.ToString() + configDate.DEMAND_SURVEY_START_TIME.Value.ToString("-MM-dd 00:00:00"));
                                    DateTime dtEnd = Convert.ToDateTime(dtNow.Year.ToString() + configDate.DEMAND_SURVEY_END_TIME.Value.ToString("-MM-dd 23:59:59"));
                                    T_CM_EQUIPMENT_DEMAND_SURVEY demandSurvey = null;
                                    foreach (var deptUser in listUser)
                                    {
                                        // Each survey belongs to one department and its safety
                                        // user. It takes the organisation from that user rather
                                        // than from the filter, and it starts in UnderReview.
                                        demandSurvey = new T_CM_EQUIPMENT_DEMAND_SURVEY()
                                        {
                                            ID = Guid.NewGuid(),
                                            START_TIME = dtStart,
                                            END_TIME = dtEnd,
                                            DEPARTMENT_ID = deptUser.DEPARTMENT_ID,
                                            USER_ID = deptUser.ID,
                                            YEAR = dtNow.Year,
                                            STATUS = PFStandardStatus.UnderReview,
                                            IS_DELETED = false,
                                            ORG_ID = deptUser.ORG_ID,
                                            CREATE_TIME = dtNow,
                                            MODIFY_TIME = dtNow,

                                        };
                                        listDemandSurvey.Add(demandSurvey);
                                        listKeyID.Add(demandSurvey.ID);
                                        listUserID.Add(deptUser.ID);
                                        listUserName.Add(deptUser.NAME);
                                        listTitle.Add("应急装备需求调查");
                                    }

                                    // One CM030 task is built per survey and keyed by the survey's
                                    // ID, with the survey window as its span. When no department
                                    // qualifies, every list is empty and the final commit skips
                                    // both additions.
                                    listTaskDemandSurvey = NotificationTaskService.InsertUserNoticeTaskModels(listTitle, listKeyID, filter.OrgId.Value, listUserID, listUserName, dtStart, dtEnd, 1, "CM030");


                                }
                            }
                        }
                    }
                    #endregion

                    #region 处理 应急装备需求评估


                    if (bolEndDemandSurvey)
                    {
                        // An existing master for the run year means the evaluation has already
                        // been set up, so nothing below is repeated.
                        var modelSurveyMaster1 = GetEntity<T_CM_EQUIPMENT_DEMAND_SURVEY_MASTER>(e => e.YEAR == dtNow.Year && !e.IS_DELETED);
                        if (modelSurveyMaster1 == null)
                        {

                            if (user == null)
                            {
                                if (configDate.DEPARTMENT_ID != null && configDate.POST_ID != null && configDate.DEPARTMENT_ID != Guid.Empty && configDate.POST_ID != Guid.Empty)
                                {
                                    var users = this.UserService.GetDepPostUser(ref msgUser, (Guid)configDate.DEPARTMENT_ID, (Guid)configDate.POST_ID, true);
                                    if (users != null && users.Any())
                                        user = users[0];
                                }
                                else
                                {
                                    user = this.UserService.GetRoleUser(ref msgUser, "安环部负责人");
                                }
                            }
                            // Without a responsible user, no master is created. The flag stays
                            // true and no master exists, so the next day's run tries again.
                            if (user != null)
                            {
                                // The evaluation master runs from the run time to one day later
                                // and is assigned to the responsible user.
                                modelSurveyMaster = new T_CM_EQUIPMENT_DEMAND_SURVEY_MASTER()
                                {
                                    ID = Guid.NewGuid(),
                                    START_TIME = dtNow,
                                    END_TIME = dtNow.AddDays(1),
                                    USER_ID = user.ID,
                                    YEAR = dtNow.Year,
                                    STATUS = PFStandardStatus.UnderReview,
                                    IS_DELETED = false,
                                    ORG_ID = filter.OrgId,
                                    CREATE_TIME = dtNow,
                                    MODIFY_TIME = dtNow,
                                };

                                // Only approved surveys of the run year contribute detail rows.
                                // Their details are pointed at the new master and saved back with
                                // BantchSaveEntityNoCommit. Surveys in any other status are left
                                // out of the evaluation.
                                var listDemandSurvey1 = GetEntities<T_CM_EQUIPMENT_DEMAND_SURVEY>(e => e.YEAR == dtNow.Year && e.STATUS == PFStandardStatus.APPROVED && !e.IS_DELETED, include: new string[] { "Nav_ListDetail" });
                                if (listDemandSurvey1 != null && listDemandSurvey1.Any())
                                {
                                    listSurveyDetail = new List<T_CM_EQUIPMENT_DEMAND_SURVEY_DETAIL>();
                                    foreach (var item in listDemandSurvey1)
                                    {
                                        listSurveyDetail.AddRange(item.Nav_ListDetail);
                                    }
                                    foreach (var item in listSurveyDetail)
                                    {
                                        item.SURVEY_MASTER_ID = modelSurveyMaster.ID;
                                    }
                                }

                                // The CM032 evaluation task is keyed by the master's ID, so it
                                // links to the master written in the same commit.
                                taskSurveyMaster = NotificationTaskService.InsertUserNoticeTaskModel("应急装备需求评估", modelSurveyMaster.ID, modelSurveyMaster.ORG_ID, modelSurveyMaster.USER_ID.Value, user.NAME, dtNow, dtNow.AddDays(1), 0, "CM032");

                                // Every CM030 survey task still in status NO is moved to YC when
                                // the evaluation starts. The changed tasks are saved in the final
                                // commit.
                                var listTask1 = GetEntities<T_FM_NOTIFICATION_TASK>(e => e.NOTICE_STATUS == (int)FMNOTICESTATUS.NO && e.SOURCE_FORMCODE == "CM030");
                                if (listTask1 != null && listTask1.Any())
                                {
                                    listTask = new List<T_FM_NOTIFICATION_TASK>();
                                    foreach (var item in listTask1)
                                    {
                                        item.NOTICE_STATUS = (int)FMNOTICESTATUS.YC;
                                        listTask.Add(item);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region 处理 编制年度应急演练计划表
                    if (bolDrillPlan)
                    {
                        if (user == null)
                        {
                            if (configDate.DEPARTMENT_ID != null && configDate.POST_ID != null && configDate.DEPARTMENT_ID != Guid.Empty && configDate.POST_ID != Guid.Empty)
                            {
                                var users = this.UserService.GetDepPostUser(ref msgUser, (Guid)configDate.DEPARTMENT_ID, (Guid)configDate.POST_ID, true);
                                if (users != null && users.Any())
                                    user = users[0];
                            }
                            else
                            {
                                user = this.UserService.GetRoleUser(ref msgUser, "安环部负责人");
                            }
                        }
                        if (user != null)
                        {
                            // A non-deleted drill plan for the run year stops a second one. A new
                            // plan takes its department and organisation from the responsible user
                            // and starts in UnderReview.
                            var drillPlan = GetEntity<T_CM_DRILL_PLAN>(e => e.YEAR == dtNow.Year && !e.IS_DELETED);
                            if (drillPlan == null)
                            {
                                modelDrillPlan = new T_CM_DRILL_PLAN()
                                {
                                    ID = Guid.NewGuid(),
                                    YEAR = dtNow.Year,
                                    DEPARTMENT_ID = user.DEPARTMENT_ID,
                                    STATUS = PFStandardStatus.UnderReview,
                                    IS_DELETED = false,
                                    ORG_ID = user.ORG_ID,
                                    CREATE_TIME = dtNow,
                                    MODIFY_TIME = dtNow,
                                };

                                // The CM002 task is keyed by the new plan's ID, and the plan
                                // itself is written in the same commit.
                                taskPlan = NotificationTaskService.InsertUserNoticeTaskModel("年度应急演练计划表", modelDrillPlan.ID, modelDrillPlan.ORG_ID, user.ID, user.NAME, dtNow, dtNow.AddDays(1), 1, "CM002");

                            }

                        }
                    }
                    #endregion

                    // The sync task row for this job is found through Keyword. Its success time is
                    // stamped and its parameter cleared; a missing row is skipped.
                    task = GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                    if (task != null)
                    {
                        task.UPDATE_SUCCES_TIME = System.DateTime.Now;
                        task.SYNC_PARAM = "";
                    }


                    // LASTRUNDATE is set before the commit, so the same-day guard is stored
                    // together with the records it protects.
                    configDate.LASTRUNDATE = DateTime.Now.Date;
                    // Every write in this run is queued through a NoCommit call inside one
                    // UnifiedCommit. Each call is guarded, so only the branches that produced
                    // output contribute. New surveys and their tasks go through
                    // BantchAddEntityNoCommit, and changed lists go through
                    // BantchSaveEntityNoCommit.
                    this.UnifiedCommit(() =>
                    {
                        if (task != null)
                            this.UpdateEntityNoCommit(task);

                        if (configDate != null)
                            this.UpdateEntityNoCommit(configDate);

                        if (TaskEvent != null)
                            this.UpdateEntityNoCommit(TaskEvent);

                        if (listDemandSurvey != null && listDemandSurvey.Any())
                            this.BantchAddEntityNoCommit(listDemandSurvey);

                        if (listTaskDemandSurvey != null && listTaskDemandSurvey.Any())
                            this.BantchAddEntityNoCommit(listTaskDemandSurvey);

                        if (taskSurveyMaster != null)
                            this.UpdateEntityNoCommit(taskSurveyMaster);

                        if (listTask != null && listTask.Any())
                            this.BantchSaveEntityNoCommit(listTask);

                        if (modelSurveyMaster != null)
                            this.UpdateEntityNoCommit(modelSurveyMaster);

                        if (listSurveyDetail != null && listSurveyDetail.Any())
                            this.BantchSaveEntityNoCommit(listSurveyDetail);

                        if (taskPlan != null)
                            this.UpdateEntityNoCommit(taskPlan);

                        if (modelDrillPlan != null)
                            this.UpdateEntityNoCommit(modelDrillPlan);

                    });

                    // The logged count adds surveys, survey tasks, closed CM030 tasks and
                    // re-pointed details; the single notices and models are not counted. Example:
                    // 2 surveys, 2 tasks, 5 closed tasks and 10 details give 19.
                    int count = (listDemandSurvey == null || !listDemandSurvey.Any() ? 0 : listDemandSurvey.Count) + (listTaskDemandSurvey == null || !listTaskDemandSurvey.Any() ? 0 : listTaskDemandSurvey.Count) + (listTask == null || !listTask.Any() ? 0 : listTask.Count) + (listSurveyDetail == null || !listSurveyDetail.Any() ? 0 : listSurveyDetail.Count);
                    this.SyncLogDetailService.InsertSyncLogDetail(this.HttpContext.Items, this.HttpContext.TraceIdentifier, filter.OrgId, count, syncParam, SyncLogType.AddTask);

                    // The result is true whether or not any branch produced rows.
                    return true;
                }
                return true;
            });
        }


        /// <summary>
        /// 应急系统的定时任务接口_演练
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("DrillPlanDetailWarm")]
        public JsonActionResult<bool> DrillPlanDetailWarm([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // The run date is parsed from Parameter1 the same way as in DailyRun, and it falls
                // back to the current time on failure.
                DateTime dtNow = DateTime.Now;
                if (!string.IsNullOrEmpty(filter.Parameter1))
                {
                    try
                    {
                        dtNow = Convert.ToDateTime(filter.Parameter1);
                    }
                    catch (Exception ex)
                    {
                        dtNow = DateTime.Now;
                    }
                }

                T_FM_SYNC_TASK task = null;

                // The sync task is stamped with the run date. It is written only when the commit
                // below runs, so a run with nothing to do leaves the row unchanged.
                task = GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                if (task != null)
                {
                    task.UPDATE_SUCCES_TIME = dtNow;
                    task.SYNC_PARAM = "";
                }


                #region 处理 演练
                // This query collects the plan detail IDs that already have a DrillPlan record.
                // Records match when the day of month of their CREATE_TIME equals the run date's
                // day, so a repeated run on the same day does not create duplicates.
                var listPlanDetailID = this.GetEntities<T_CM_DRILL_RECORD>(e => e.CREATE_TIME.Value.Day == dtNow.Day && e.CREACTTYPE == CREACTTYPEEnum.DrillPlan).Select(e => e.PLAN_DETAIL_ID);
                // A detail qualifies when it is not deleted and its trigger time falls on the run
                // date, whatever the hour.
                Expression<Func<T_CM_DRILL_PLAN_DETAIL, bool>> expr = e => e.IS_DELETED == false && e.TRIGGER_TIME.HasValue && e.TRIGGER_TIME.Value.Date == dtNow.Date;
                if (listPlanDetailID != null && listPlanDetailID.Any())
                {
                    // The exclusion is added with And only when some records exist, which keeps
                    // the base filter unchanged on a day with no records.
                    expr = expr.And(e => !listPlanDetailID.Contains(e.ID));
                }
                var drillDetailLists = this.GetEntities<T_CM_DRILL_PLAN_DETAIL>(expr);
                if (drillDetailLists != null && drillDetailLists.Any())
                {
                    string taskTitle = string.Empty;
                    List<Guid> listDetailID = drillDetailLists.Select(e => e.ID).ToList();
                    // A second query keeps only details whose plan is not deleted, is Archived and
                    // belongs to the run year. It loads Nav_PLAN and Nav_User so that user names
                    // are available for the tasks.
                    var drillDetailListAll = this.GetEntities<T_CM_DRILL_PLAN_DETAIL>(e =>
                    listDetailID.Contains(e.ID)
                    && e.Nav_PLAN.IS_DELETED == false && e.Nav_PLAN.STATUS == PFStandardStatus.Archived && e.Nav_PLAN.YEAR == dtNow.Year
                    , include: new string[] { "Nav_PLAN", "Nav_User" });

                    #region 发送通知 ，生成演练方案


                    List<T_FM_NOTIFICATION_TASK> listTaskRead = null;
                    List<T_CM_DRILL_RECORD> listDrillRecord = null;
                    T_CM_DRILL_RECORD drillRecord = null;

                    if (drillDetailListAll != null && drillDetailListAll.Any())
                    {
                        listTaskRead = new List<T_FM_NOTIFICATION_TASK>();
                        listDrillRecord = new List<T_CM_DRILL_RECORD>();

                        // iCount numbers the records within this run, so CODE is "YJ" plus the run
                        // minute plus the counter. A run at 09:30 gives codes ending in 09301,
                        // 09302 and so on.
                        int iCount = 0;
                        foreach (var plan in drillDetailListAll)
                        {
                            // The first task asks the detail's user to write the drill scheme. It
                            // has no source ID and no form code, and it needs USER_ID and Nav_User
                            // to be set on the detail.
                            listTaskRead.Add(NotificationTaskService.InsertUserNoticeTaskModel("请编制应急演练方案并召开应急演练方案讨论会", Guid.Empty, plan.ORG_ID, plan.USER_ID.Value, plan.Nav_User.NAME, dtNow, dtNow.AddDays(1), 2, ""));
                            iCount++;
                            drillRecord = new T_CM_DRILL_RECORD()
                            {
                                ID = Guid.NewGuid(),
                                ORG_ID = plan.ORG_ID,
                                CREATER_ID = plan.USER_ID,
                                PLAN_DETAIL_ID = plan.ID,
                                NAME_ID = plan.NAME_ID,
                                CODE = "YJ" + dtNow.ToString("yyyyMMddHHmm") + iCount.ToString(),
                                STATUS = PFStandardStatus.UnderReview,
                                CREACTTYPE = CREACTTYPEEnum.DrillPlan,
                                CREATE_TIME = dtNow,
                            };
                            listDrillRecord.Add(drillRecord);

                            // The second task is keyed by the new record's ID with form code
                            // CM034. Its title is built from the drill date's year and month plus
                            // the detail name, and the drill date is also passed to the service.
                            taskTitle = plan.DRLL_DATE.Value.ToString("yyyy-MM") + plan.NAME + "-演练记录";
                            listTaskRead.Add(NotificationTaskService.InsertUserNoticeTaskModel(taskTitle, drillRecord.ID, plan.ORG_ID, plan.USER_ID.Value, plan.Nav_User.NAME, dtNow, 1, "CM034", FMTASKTYPE.INSERT, null, plan.DRLL_DATE, null));

                        }

                        // Each detail adds two tasks, so this holds exactly when at least one
                        // detail passed the plan filter. When it does not, nothing is written, not
                        // even the sync task.
                        if (listTaskRead != null && listTaskRead.Any())
                        {
                            this.UnifiedCommit(() =>
                            {
                                if (task != null)
                                    this.UpdateEntityNoCommit(task);
                                this.BantchAddEntityNoCommit(listTaskRead);
                                if (listDrillRecord != null && listDrillRecord.Any())
                                    this.BantchAddEntityNoCommit(listDrillRecord);
                            });
                            // Each detail gives two tasks and one record, so three details log a
                            // count of 9.
                            int count = (listTaskRead == null || !listTaskRead.Any() ? 0 : listTaskRead.Count) + (listDrillRecord == null || !listDrillRecord.Any() ? 0 : listDrillRecord.Count);
                            this.SyncLogDetailService.InsertSyncLogDetail(this.HttpContext.Items, this.HttpContext.TraceIdentifier, filter.OrgId, count, filter.Parameter1, SyncLogType.AddTask);
                        }

                    }

                    #endregion


                }
                #endregion


                // The result is true even when no detail triggered and nothing was written.
                return true;
            });
        }
    }
}
