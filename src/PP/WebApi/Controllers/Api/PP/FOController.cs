/*
 * Exposes POST endpoints that generate shift work records and notification tasks for the
 * organisation given in the request filter. CreatePreShiftMeeting and CreateCurrentClassRecord
 * scan department schedules in a window just after a reference time, and flag each schedule they
 * pick up so that later calls skip it. CreateTeamActivity creates team safety activities for the
 * month, gated by a six-day timestamp held in a sync task row. CreateDailyJobs turns started
 * pre-shift meetings into daily job records or crucial license jobs for each post. ExecuteJob and
 * ExecuteJobActivity rebuild checklist rows from operation link templates. Apart from an early
 * batch update of notices in CreatePreShiftMeeting, each endpoint collects its entities in local
 * lists and writes them at the end, through either a notification-service callback or
 * UnifiedCommit.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// Every action below is a POST under this route prefix and passes through the custom action
    /// filter named on the next line.
    /// </summary>
    [Route("api/PP/FOController")]
    [TypeFilter(typeof(NORNEZA.WebApi.Models.CustomActionFilterAttribute))]
    public class FOController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        /// <summary>
        /// 通知任务服务
        /// </summary>
        private IFMNotificationTaskService NotificationTaskService { get; set; }
        /// <summary>
        /// 编码规则
        /// </summary>
        private IPFCodeRuleService CodeRuleService { get; set; }
        /// <summary>
        /// Both services come in through the constructor. NotificationTaskService builds and sends
        /// the notice tasks. CodeRuleService returns serial codes as a single string, which the
        /// callers split on commas.
        /// </summary>
        public FOController(IFMNotificationTaskService notificationTaskService, IPFCodeRuleService codeRuleService)
        {
            this.NotificationTaskService = notificationTaskService;
            this.CodeRuleService = codeRuleService;
        }

        /// <summary>
        /// 创建班前会议
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("CreatePreShiftMeeting")]
        public JsonActionResult<bool> CreatePreShiftMeeting([FromBody] KeywordFilter filter)
        {
            // The body runs inside SafeExecute and returns true once it reaches the end. That
            // includes a call where no schedule falls in the window.
            return SafeExecute<bool>(() =>
            {
                var opFilter = new BaseFilter(filter.GetOrgId());
                // First, team-activity notices are closed out. This loads pending (未执行) tasks with
                // source form FO010 that were created within the last month. FO010 is the form
                // code CreateTeamActivity uses for its notices.
                var noReadTasks = GetEntities<T_FM_NOTIFICATION_TASK>(t => t.NOTICE_STATUS == (int)EntityStatusEnum.未执行 && t.SOURCE_FORMCODE == "FO010" && t.CREATE_TIME > DateTime.Now.AddMonths(-1), opFilter);
                var noFinishTeamActivityIDs = noReadTasks.Select(t => t.SOURCE_DATA_ID);
                // Only activities whose status is 已完成 count. Their IDs pick out which of the
                // pending notices get marked as executed.
                var finishedTeamActivityies = GetEntities<T_FO_TEAM_ACTIVITY>(t => noFinishTeamActivityIDs.Contains(t.ID) && t.TA_STATUS == (int)TeamActivityStatusEnum.已完成, opFilter);
                var finishedTeamActivityIDs = finishedTeamActivityies.Select(t => t.ID);
                // SOURCE_DATA_ID is read with .Value, so every FO010 task is expected to carry a
                // source ID. A null one would throw.
                var sendTasks = noReadTasks.Where(t => finishedTeamActivityIDs.Contains(t.SOURCE_DATA_ID.Value));
                foreach (var item in sendTasks)
                {
                    item.NOTICE_STATUS = (int)EntityStatusEnum.已执行;
                }
                // This update is written at once. The meeting records built below are written
                // later, from the notification callback.
                BantchUpdateEntity(sendTasks);
                List<T_FO_PRE_SHIFT_MEETING_RECORD> listRecord = new List<T_FO_PRE_SHIFT_MEETING_RECORD>();
                List<T_FO_PRE_SHIFT_MEETING_RECORD_USER> listUser = new List<T_FO_PRE_SHIFT_MEETING_RECORD_USER>();
                var now = DateTime.Now;//以当前时间为基准进行匹配
                // When Parameter1 is given, it replaces the clock as the reference time and must
                // parse as a DateTime. This lets a caller run the window for another moment.
                if (filter.Parameter1 != null)
                {
                    now = DateTime.Parse(filter.Parameter1);//传入时间进行匹配
                }
                // The window is (now, now + 60 minutes]. START_TIME must be strictly after now and
                // at most an hour later. For example, with now at 07:10, a shift starting at 07:10
                // is skipped, one at 08:10 is taken, and one at 08:11 is not.
                var minTime = now.AddMinutes(0);
                var maxTime = now.AddMinutes(60);
                var shiftFilter = new BaseFilter(filter.GetOrgId());
                shiftFilter.Include = new string[]
                {
                    "Nav_Team.Nav_ChargePerson.Nav_User",
                    "Nav_DepartmentSchedulingDetail.Nav_Person.Nav_User"
                };
                // RUN_STATUS == false keeps out schedules that were already handled. START_TIME !=
                // END_TIME drops zero-length entries. The includes load the team charge person's
                // user and each detail person's user, which the loop dereferences.
                var shiftClassList = GetEntities<T_FM_DEPARTMENT_SCHEDULING>(
                    s => s.START_TIME > minTime && s.START_TIME <= maxTime && s.RUN_STATUS == false && s.START_TIME != s.END_TIME, shiftFilter).ToList();
                var departmentScheduIDList = shiftClassList.Select(t => t.ID).Distinct().ToList();
                var opFilterRecord = new BaseFilter(filter.GetOrgId());
                var listUsersID = new List<Guid>();
                var taskNames = new List<string>();
                var userNames = new List<string>();
                var recordIds = new List<Guid>();
                if (shiftClassList.Count > 0)
                {
                    foreach (var shift in shiftClassList)
                    {
                        // Every selected schedule is flagged, even one with no detail persons and
                        // so no meeting. The whole list is then written back with RUN_STATUS true,
                        // so none of them is selected again.
                        shift.RUN_STATUS = true;
                        var team = shift.Nav_Team;
                        var classPer = shift.Nav_DepartmentSchedulingDetail;
                        if (classPer.Count() > 0)//先判断是否有班组人员
                        {
                            var record = new T_FO_PRE_SHIFT_MEETING_RECORD();
                            record.ID = Guid.NewGuid();
                            record.ORG_ID = filter.GetOrgId();
                            record.CLASS_ID = shift.CLASS_ID;
                            record.DEPARTMENT_ID = shift.DEPARTMENT_ID;
                            record.TEAM_ID = shift.TEAM_ID;
                            // The team charge person's user owns the meeting and is the only
                            // person notified about it. The include chain above must load this
                            // navigation path.
                            record.USER_ID = team.Nav_ChargePerson.Nav_User.ID;
                            record.START_TIME = shift.START_TIME;
                            record.END_TIME = shift.END_TIME;
                            // The name is the reference date as yyyyMMdd, then the team name, then
                            // the meeting suffix. The same string is reused as the notice title
                            // below.
                            record.NAME = now.Date.ToString("yyyyMMdd") + team.NAME + "-班前会议";
                            record.DEPARTMENT_SCHEDULING_ID = shift.ID;
                            foreach (var rs in classPer)
                            {
                                // Only detail persons with a linked user whose ENABLE_STATUS is 0
                                // become attendees. Others are skipped, so a meeting can be saved
                                // with no attendee rows.
                                if (rs.Nav_Person.Nav_User != null && rs.Nav_Person.Nav_User.ENABLE_STATUS == 0)
                                {
                                    var user = new T_FO_PRE_SHIFT_MEETING_RECORD_USER();
                                    user.ORG_ID = filter.OrgId;
                                    user.PRE_SHIFT_MEETING_RECORD_ID = record.ID;
                                    user.USER_ID = rs.Nav_Person.Nav_User.ID;
                                    listUser.Add(user);
                                }
                            }
                            listRecord.Add(record);
                            // taskNames, recordIds, listUsersID and userNames are filled
                            // together, one entry per meeting. The notification service pairs them
                            // by position.
                            taskNames.Add(now.Date.ToString("yyyyMMdd") + team.NAME + "-班前会议");
                            recordIds.Add(record.ID);
                            listUsersID.Add(team.Nav_ChargePerson.Nav_User.ID);
                            userNames.Add(team.Nav_ChargePerson.Nav_User.NAME);
                        }
                    }
                    // One call sends one notice per meeting to its charge person, with form code
                    // FO003. Every notice shares a window taken from the first schedule in the
                    // list, as the query returned it: start minus one hour to start plus one hour.
                    // For example, a first shift at 08:00 gives 07:00 to 09:00 for all notices.
                    // The record inserts and the flag update are passed in as the callback rather
                    // than run here.
                    NotificationTaskService.SendNotificationTask(taskNames, recordIds, filter.GetOrgId(), listUsersID, userNames,
                        shiftClassList[0].START_TIME.AddHours(-1), shiftClassList[0].START_TIME.AddHours(1), 0, "FO003", () =>
                       {
                           //先保存个班前会议记录
                           if (listRecord.Any()) BantchAddEntityNoCommit(listRecord);
                           // Attendee rows point at their meeting through
                           // PRE_SHIFT_MEETING_RECORD_ID. That ID was assigned explicitly when
                           // each record was built.
                           if (listUser.Any()) BantchAddEntityNoCommit(listUser);
                           // Only the RUN_STATUS field name is passed for the schedule update, so
                           // that flag is the one change intended for those rows.
                           if (shiftClassList.Any()) BantchUpdateEntityNoCommit(shiftClassList, "RUN_STATUS");
                       });

                }
                return true;
            });
        }

        /// <summary>
        /// 创建班组活动
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("CreateTeamActivity")]
        public JsonActionResult<bool> CreateTeamActivity([FromBody] KeywordFilter filter)
        {
            return SafeExecute<bool>(() =>
            {
                //判断是否进入6天时间检查并发布活动
                var sync = GetEntity<T_FM_SYNC_TASK>(t => t.INTERFACE_ADDRESS == "PP/FOController/CreateTeamActivity");
                if (sync != null)
                {
                    var time = sync.UPDATE_SUCCES_TIME ?? DateTime.MinValue;
                    var day = time.AddDays(6);
                    // Example: a last success at 09:00 on day D gives a limit of day D+6 at 09:00.
                    // A call at 08:59 that day returns true and does nothing, while a call at
                    // 09:01 goes ahead.
                    if (sync.UPDATE_SUCCES_TIME == null || DateTime.Now > day)
                    {
                        // The new time is only set in memory here. UpdateEntityNoCommit writes it
                        // inside the notification callback, so if the call stops before then, the
                        // old time stays and the next call passes the gate again.
                        sync.UPDATE_SUCCES_TIME = DateTime.Now;
                    }
                    else
                    {
                        return true;
                    }
                }
                var opFilter = new BaseFilter(filter.GetOrgId());
                opFilter.SelectField = new string[]
                {
                    "NAME",
                    "Nav_ChargePerson.Nav_User"
                };
                // SelectField limits the load to the team name and the charge person's user. The
                // CHARGE_PERSON_ID check ensures each team has a charge person, whose user the
                // loop reads for the note taker and the notice data.
                var listTeam = GetEntities<T_FM_TEAM>(t => t.ENABLE_STATUS == 0 && t.CHARGE_PERSON_ID != null, opFilter).ToList();
                // These are the activities in the server clock's current calendar month, across
                // all teams. They feed the per-team cap of four below.
                var monthActivities = GetEntities<T_FO_TEAM_ACTIVITY>(t => t.ACTIVITY_TIME.Year == DateTime.Now.Year && t.ACTIVITY_TIME.Month == DateTime.Now.Month, new BaseFilter(filter.GetOrgId()));
                // When no team qualifies, nothing is created and the callback never runs. The sync
                // time set above is then not saved.
                if (listTeam.Count > 0)
                {
                    var codeFilter = new SystemCodeFilter();
                    codeFilter.CodeType = 6;//班组活动
                    // One serial is requested per team, even though some teams may be skipped by
                    // the cap. Because i advances only for teams that get an activity, codes left
                    // over at the end go unused. For example, 5 teams with 2 capped yields 5
                    // codes, of which the first 3 are used.
                    codeFilter.Count = listTeam.Count;
                    codeFilter.OrgId = filter.GetOrgId();
                    var code = CodeRuleService.NewGenSerial(codeFilter);
                    var newCode = code.Split(',');
                    var i = 0;
                    List<string> task = new List<string>();
                    List<Guid> teamPostUser = new List<Guid>();
                    List<Guid> recordId = new List<Guid>();
                    List<string> values = new List<string>();
                    List<T_FO_TEAM_ACTIVITY> records = new List<T_FO_TEAM_ACTIVITY>();
                    List<T_FO_TEAM_ACTIVITY_USER> listUser = new List<T_FO_TEAM_ACTIVITY_USER>();
                    foreach (var rs in listTeam)
                    {
                        var teamActivities = monthActivities.Where(t => t.TEAM_ID == rs.ID);
                        // A team that already has four or more activities this month gets no new
                        // one. With 3 existing, a fourth is created; with 4, nothing is.
                        if (teamActivities.Count() >= 4)
                        {
                            continue;
                        }
                        var record = new T_FO_TEAM_ACTIVITY();
                        record.ID = Guid.NewGuid();
                        record.ORG_ID = filter.GetOrgId();
                        record.CODE = newCode[i];
                        record.TITLE = rs.NAME + "-班组安全活动";
                        record.ADDRESS = "";
                        // The charge person's user is the note taker and, further down, the notice
                        // recipient for this activity.
                        record.NOTE_AKER_ID = rs.Nav_ChargePerson.Nav_User.ID;
                        record.TEAM_ID = rs.ID;
                        record.ACTIVITY_CONTENT = "";
                        record.DURATION = "";
                        // New activities start as 等待中. CreatePreShiftMeeting closes their FO010
                        // notices only after the status becomes 已完成.
                        record.TA_STATUS = (int)TeamActivityStatusEnum.等待中;
                        i++;
                        var opMemberFilter = new BaseFilter(filter.GetOrgId());
                        opMemberFilter.Include = new string[]
                        {
                            "Nav_Person.Nav_User"
                        };
                        // Members are loaded one team at a time. Every member with a user is
                        // added with on-time attendance and an unsigned status, to be edited later.
                        var listTeamPer = GetEntities<T_FM_TEAM_PERSON>(t => t.TEAM_ID == rs.ID, opMemberFilter).ToList();
                        if (listTeamPer.Count() > 0)
                        {
                            foreach (var teamPer in listTeamPer)
                            {
                                // Team persons without a linked user are skipped. Unlike the
                                // meeting and shift-record code, this loop does not check the
                                // user's ENABLE_STATUS.
                                if (teamPer.Nav_Person.Nav_User == null) continue;
                                var user = new T_FO_TEAM_ACTIVITY_USER();
                                user.ID = Guid.NewGuid();
                                user.ORG_ID = filter.OrgId;
                                user.TEAM_ACTIVITY_ID = record.ID;
                                user.USER_ID = teamPer.Nav_Person.Nav_User.ID;
                                user.ATTEND_STATUS = (int)AttendStatusEnum.准时出席;
                                user.SIGN_IN_STATUS = (int)SignInStatusEnum.未签字;
                                listUser.Add(user);
                            }
                        }
                        // task, teamPostUser, values and recordId grow together with records, one
                        // entry per created activity, so the same index refers to the same team in
                        // each list. values holds the charge person's user code and name,
                        // separated by a space.
                        task.Add(rs.NAME + " 班组安全活动记录表");
                        teamPostUser.Add(rs.Nav_ChargePerson.Nav_User.ID);
                        values.Add(rs.Nav_ChargePerson.Nav_User.CODE + " " + rs.Nav_ChargePerson.Nav_User.NAME);
                        recordId.Add(record.ID);
                        records.Add(record);
                    }
                    // These notices use form code FO010, which CreatePreShiftMeeting later
                    // matches. The window runs from 08:00 today to 23:59:59 six days later, built
                    // by parsing short date strings. For example, a call at 10:00 on day D gives a
                    // window from day D 08:00 to day D+6 23:59:59.
                    NotificationTaskService.SendNotificationTask(task, recordId, filter.GetOrgId(), teamPostUser, values,
                        DateTime.Parse(DateTime.Now.ToShortDateString() + " 08:00:00"), DateTime.Parse(DateTime.Now.AddDays(6).ToShortDateString() + " 23:59:59"), 0, "FO010", () =>
                        {
                            BantchAddEntityNoCommit(records);
                            BantchAddEntityNoCommit(listUser);
                            // Saving the sync row in the same callback as the inserts keeps the
                            // new success time together with the activities it stands for.
                            if (sync != null) UpdateEntityNoCommit(sync);
                        });
                }
                return true;
            });
        }

        /// <summary>
        /// 当班工作记录
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("CreateCurrentClassRecord")]
        public JsonActionResult<bool> CreateCurrentClassRecord([FromBody] KeywordFilter filter)
        {
            // The flow loads schedules that end soon and splits each one by post. It builds a work
            // record and member rows for each post, links each record to the next handover shift,
            // and queues one notice per member. Everything is written in a single UnifiedCommit.
            return SafeExecute<bool>(() =>
            {
                List<T_FO_CURRENT_CLASS_RECORD> listRecord = new List<T_FO_CURRENT_CLASS_RECORD>();//当班工作记录
                List<T_FO_CURRENT_CLASS_RECORD_USER> listUser = new List<T_FO_CURRENT_CLASS_RECORD_USER>();//当班工作记录班组成员
                List<T_FM_NOTIFICATION_TASK> sendNotices = new List<T_FM_NOTIFICATION_TASK>();//消息
                DateTime dt = DateTime.Now;
                // Parameter1, when present, replaces the clock as the reference time dt and must
                // parse as a DateTime.
                if (filter.Parameter1 != null)
                {
                    dt = DateTime.Parse(filter.Parameter1);
                }
                // Schedules qualify when they end strictly between dt and dt + 90 minutes. For
                // example, with dt at 16:00, shifts ending from just after 16:00 up to just before
                // 17:30 are taken; those ending at exactly 16:00 or 17:30 are not.
                var minTime = dt.AddMinutes(0);
                var maxTime = dt.AddMinutes(90);
                //获取当天时间
                var currentDay = dt.ToShortDateString();
                var today = Convert.ToDateTime(currentDay + " 00:00:00");
                var longToday = today.AddDays(2);
                BaseFilter opFilter = new BaseFilter(filter.GetOrgId());
                BaseFilter opFilter1 = new BaseFilter(filter.GetOrgId());
                // opFilter1 sorts by START_TIME and is used by both schedule queries. In the
                // handover lookup, FirstOrDefault therefore returns the earliest matching later
                // shift.
                opFilter1.Orders = new List<DataOrder>() { new DataOrder() { Field = "START_TIME" } };
                // SHIFT_CLASS_RUN_STATUS == false is the processed marker for this endpoint. It is
                // separate from the RUN_STATUS flag that CreatePreShiftMeeting uses, so one
                // schedule can feed both endpoints once each.
                var shiftClassList = GetEntities<T_FM_DEPARTMENT_SCHEDULING>(t => t.END_TIME > minTime && t.END_TIME < maxTime && t.SHIFT_CLASS_RUN_STATUS == false && t.START_TIME != t.END_TIME, opFilter1, "Nav_Class", "Nav_DepartMent", "Nav_DepartmentCalendarConfig", "Nav_Team.Nav_ChargePerson.Nav_User", "Nav_DepartmentSchedulingDetail.Nav_Person.Nav_User", "Nav_DepartmentSchedulingDetail.Nav_Person.Nav_Post").ToList();
                try
                {
                    if (shiftClassList != null && shiftClassList.Count > 0)
                    {
                        foreach (var s in shiftClassList)
                        {
                            // Every selected schedule is flagged before records are built. A
                            // schedule that produces no record is still marked as processed when
                            // the commit runs.
                            s.SHIFT_CLASS_RUN_STATUS = true;
                        }
                        // These are the candidate next shifts: not zero-length, starting no
                        // earlier than dt, and dated before longToday.
                        var departClass = GetOrderEntities<T_FM_DEPARTMENT_SCHEDULING>(t => t.START_TIME >= dt && t.DATE_TIME < longToday && t.START_TIME != t.END_TIME, opFilter1, "Nav_DepartmentCalendarConfig", "Nav_DepartmentCalendarConfig").ToList();
                        //产生班组数据
                        foreach (var shiftClass in shiftClassList)
                        {
                            // Guid.Empty stays in place as "no next shift" when this shift's
                            // calendar config has handover off or no later shift matches.
                            Guid nextClassId = Guid.Empty;
                            var classPer = shiftClass.Nav_DepartmentSchedulingDetail;
                            // teamPosts is the distinct set of post IDs among the shift's detail
                            // persons. One record is created per post, not per person, and persons
                            // without a post appear in no record.
                            var teamPosts = classPer.Where(i => i.Nav_Person.POST_ID != null).Select(i => i.Nav_Person.Nav_Post.ID).Distinct().ToList();
                            //拿到当班人员所拥有的岗位集合
                            var userPosts = classPer.Where(i => i.Nav_Person.POST_ID != null).Select(i => i.Nav_Person.Nav_Post).ToList();
                            // Handover is resolved only when this shift's calendar config allows
                            // it. The next shift must be in the same department, use the same
                            // calendar, also allow handover, and start at or after this shift
                            // ends.
                            if (shiftClass.Nav_DepartmentCalendarConfig.IS_HANDOVER == true)
                            {
                                var nextClass = departClass.FirstOrDefault(t => t.DEPARTMENT_ID == shiftClass.DEPARTMENT_ID &&
                               t.START_TIME >= shiftClass.END_TIME && t.Nav_DepartmentCalendarConfig.IS_HANDOVER == true && t.Nav_DepartmentCalendarConfig.CALENDAR_ID == shiftClass.Nav_DepartmentCalendarConfig.CALENDAR_ID);
                                if (nextClass != null)//获取下一个班次的班组
                                {
                                    nextClassId = nextClass.ID;
                                }
                            }
                            if (teamPosts != null && teamPosts.Count() > 0)//保证岗位中有值
                            {
                                foreach (var teamPost in teamPosts)
                                {
                                    //筛选当班相同岗位的人员集合
                                    var postUsers = classPer.Where(i => i.Nav_Person.POST_ID == teamPost).ToList();
                                    var id = Guid.NewGuid();
                                    var record = new T_FO_CURRENT_CLASS_RECORD();
                                    record.ID = id;
                                    record.ORG_ID = filter.GetOrgId();
                                    record.DEPARTMENT_POST_ID = teamPost;
                                    record.DEPARTMENT_ID = shiftClass.DEPARTMENT_ID;
                                    record.CLASS_ID = shiftClass.CLASS_ID;
                                    // RECORD_DATE is the shift's end time. The member notice
                                    // deadline below is measured from it.
                                    record.RECORD_DATE = shiftClass.END_TIME;
                                    var post = userPosts.FirstOrDefault(i => i.ID == teamPost);
                                    record.NAME = DateTime.Now.Date.ToString("yyyyMMdd") + shiftClass.Nav_Team.NAME + "-" + post.NAME + "当班工作记录";
                                    record.CHARGE_USER_ID = shiftClass.Nav_Team.Nav_ChargePerson.Nav_User.ID;
                                    // The stored value is the ID of the next scheduling row found
                                    // above, or Guid.Empty.
                                    record.NEXT_CLASS_TEAM_ID = nextClassId;
                                    record.CLASS_TEAM_ID = shiftClass.TEAM_ID.Value;
                                    record.SUPPLIES_STATUS = 0;
                                    record.SUPPLIES_USED = (int)EntityStatusEnum.已执行;
                                    listRecord.Add(record);
                                    foreach (var t in postUsers)
                                    {
                                        // Only members with a linked user whose ENABLE_STATUS is 0
                                        // are added and notified. A post whose members all fail
                                        // this check still gets a record, but with no member rows.
                                        if (t.Nav_Person.Nav_User != null && t.Nav_Person.Nav_User.ENABLE_STATUS == 0)
                                        {
                                            var user = new T_FO_CURRENT_CLASS_RECORD_USER();
                                            user.ORG_ID = filter.GetOrgId();
                                            user.CURRENT_CLASS_RECORD_ID = record.ID;
                                            user.USER_ID = t.Nav_Person.Nav_User.ID;
                                            listUser.Add(user);
                                            //推送消息
                                            var newNotice = NotificationTaskService.InsertUserNoticeTaskModel(DateTime.Now.Date.ToString("yyyyMMdd") + shiftClass.Nav_Team.NAME + "-" + post.NAME + " 当班工作记录",
                                           record.ID, filter.GetOrgId(), t.Nav_Person.Nav_User.ID, t.Nav_Person.Nav_User.NAME, dt, record.RECORD_DATE.AddHours(1.5), (int)EntityStatusEnum.已执行, "FO005");
                                            sendNotices.Add(newNotice);
                                        }
                                    }
                                }
                            }
                        }
                        // Notices, records, members and the SHIFT_CLASS_RUN_STATUS flags are all
                        // written inside this one UnifiedCommit call. If the code throws before
                        // this point, no flag is saved and the next call picks up the same
                        // schedules.
                        UnifiedCommit(() =>
                        {
                            if (sendNotices.Any()) BantchAddEntityNoCommit(sendNotices);//发送消息
                            if (listRecord.Any()) BantchAddEntityNoCommit(listRecord);//保存当班工作记录
                            if (listUser.Any()) BantchAddEntityNoCommit(listUser);//保存当班工作记录人员
                            if (shiftClassList.Any()) BantchUpdateEntityNoCommit(shiftClassList, "SHIFT_CLASS_RUN_STATUS");//更新当班排班
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Any failure inside the try is rethrown as a plain Exception carrying only
                    // the original message.
                    throw new Exception(ex.Message);
                }
                return true;
            });
        }

        /// <summary>
        /// 创建每日作业
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("CreateDailyJobs")]
        public JsonActionResult<bool> CreateDailyJobs([FromBody] KeywordFilter filter)
        {
            // Started pre-shift meetings are matched to posts, posts to daily operation links, and
            // links to operation steps. Each step then yields either a crucial license job or a
            // job event record, with checklist rows copied from the link and one notice per post
            // member. All of it is saved at the end.
            return SafeExecute<bool>(() =>
            {
                List<T_FO_CRUCIAL_LICENSE_JOB> jobs = new List<T_FO_CRUCIAL_LICENSE_JOB>();//关键作业票
                List<T_FO_JOB_EVENT_RECORD> records = new List<T_FO_JOB_EVENT_RECORD>();//作业记录
                List<T_FM_NOTIFICATION_TASK> notices = new List<T_FM_NOTIFICATION_TASK>();//消息
                List<T_FO_JOB_EVENT_PERSON> persons = new List<T_FO_JOB_EVENT_PERSON>();//作业命令人
                List<T_FO_JOB_EVENT_DETAIL> details = new List<T_FO_JOB_EVENT_DETAIL>();
                List<T_FO_JOB_EVENT_FLOW> flows = new List<T_FO_JOB_EVENT_FLOW>();
                List<T_FO_JOB_EVENT_MEASURE> measures = new List<T_FO_JOB_EVENT_MEASURE>();
                List<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM> jobDetails = new List<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM>();
                List<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE> jobFlows = new List<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE>();
                List<T_FO_CRUCIAL_LICENSE_DEAL_MEASURE> jobMeasures = new List<T_FO_CRUCIAL_LICENSE_DEAL_MEASURE>();
                DateTime dt = DateTime.Now;
                //班前会议生成每日作业
                BaseFilter opFilter = new BaseFilter(filter.OrgId);
                // Meetings qualify when they are dated today, started earlier today, are not yet
                // run (IS_RUN is 禁用), and are not marked absent. Nav_Users is included to get the
                // attendees.
                var preShiftMeetings = GetEntities<T_FO_PRE_SHIFT_MEETING_RECORD>(t => t.MEETING_TIME.Date == dt.Date && t.START_TIME.TimeOfDay < dt.TimeOfDay && t.IS_RUN == WFDisableStatusEnum.禁用 && t.PRE_MEETING_STATUS != (FOPreMeetingStatusEnum)PreMeetingEnum.缺席, new BaseFilter(filter.OrgId), "Nav_Users");
                if (preShiftMeetings != null && preShiftMeetings.Any())
                {
                    preShiftMeetings.ForEach(t =>
                    {
                        // Switching IS_RUN to 启用 marks the meeting as processed. This is saved in
                        // the final commit even when no job is created, so the meeting is not
                        // picked up again.
                        t.IS_RUN = WFDisableStatusEnum.启用;
                    });
                    //获取班前会议人员，人员的岗位，然后对应相应作业的生成的作业票给相应提醒
                    var allUserIds = preShiftMeetings.SelectMany(t => t.Nav_Users).Select(m => m.USER_ID).Distinct().ToList();
                    List<Guid> userTempIds;
                    opFilter.SelectField = new List<string>() { "ID", "NAME", "Nav_Person" };
                    // Only enabled users are kept, together with their person record. Disabled
                    // attendees therefore add no post and receive no job or notice.
                    var userList = GetEntities<T_FM_USER>(t => allUserIds.Contains(t.ID) && t.ENABLE_STATUS == 0, opFilter); //人员
                    //获取岗位个数
                    var allPostIds = userList.Where(t => t.Nav_Person != null).Select(m => m.Nav_Person.POST_ID).Distinct().ToList();
                    opFilter.SelectField = new List<string>() { "POST_ID", "OPERATION_LINK_ID" };
                    // Mappings from post to operation link are loaded for every post present in
                    // any of the meetings.
                    var opLinkPostList = GetEntities<T_HM_OPERATION_LINK_POST>(t => allPostIds.Contains(t.POST_ID), opFilter);
                    var opLinkIds = opLinkPostList.Select(t => t.OPERATION_LINK_ID).Distinct().ToList();
                    opFilter.SelectField = new List<string>() { "ID", "OPERATION_STEP_ID", "IS_IMPORTANT", "AUDIT_LEVEL", "Nav_OperationStep", "Nav_WorkPermitType",
                    "Nav_SafeConfirms","Nav_SafeMeasures","Nav_DealMeasures"};
                    // Only links whose cycle is 每日 are kept. The selected fields include the step,
                    // the permit type and the three checklist template lists that are copied
                    // below.
                    var opLinkList = GetEntities<T_HM_OPERATION_LINK>(t => opLinkIds.Contains(t.ID) && t.CYCLE_TYPE == CycleEnum.每日, opFilter);
                    foreach (var s in preShiftMeetings)
                    {
                        //班前会议人员
                        userTempIds = s.Nav_Users.Select(t => t.USER_ID).Distinct().ToList();
                        //班前会议人员对应岗位
                        var posIds = userList.Where(t => userTempIds.Contains(t.ID) && t.Nav_Person != null).Select(m => m.Nav_Person.POST_ID).Distinct().ToList();
                        if (posIds != null && posIds.Any())
                        {
                            foreach (var item in posIds)
                            {
                                //相应岗位可以安排作业
                                var opLinkTempIds = opLinkPostList.Where(t => t.POST_ID == item).Select(m => m.OPERATION_LINK_ID).Distinct().ToList();
                                //获取操作步骤Id
                                var stepIds = opLinkList.Where(t => opLinkTempIds.Contains(t.ID)).Select(m => m.OPERATION_STEP_ID).Distinct().ToList();
                                //获取岗位人员
                                var postMenbers = userList.Where(t => t.Nav_Person != null && userTempIds.Contains(t.ID) && t.Nav_Person.POST_ID == item).Select(m => m.ID).Distinct().ToList();
                                // userNames is filled in the same order as postMenbers. The notice
                                // service receives both lists, and they line up by position.
                                List<string> userNames = new List<string>();
                                foreach (var user in postMenbers)
                                {
                                    var userTemp = userList.FirstOrDefault(t => t.ID == user);
                                    userNames.Add(userTemp.NAME);
                                }
                                if (stepIds != null && stepIds.Any())
                                {
                                    foreach (var step in stepIds)
                                    {
                                        // When several of the post's links share a step, the first
                                        // one found is the only one used for that step.
                                        var link = opLinkList.FirstOrDefault(t => opLinkTempIds.Contains(t.ID) && t.OPERATION_STEP_ID == step);
                                        // A crucial license job is created when the link has a
                                        // permit type not named 无, or a 无 permit type with
                                        // IS_IMPORTANT set to 1.
                                        if ((link != null && link.Nav_WorkPermitType != null && link.Nav_WorkPermitType.NAME != "无")//非无作业票，将操作步骤绑定的作业票添加关键作业票，并通知
                                            || (link != null && link.Nav_WorkPermitType != null && link.Nav_WorkPermitType.NAME == "无" && link.IS_IMPORTANT == 1))//无作业票，但属于关键步骤
                                        {
                                            //生成作业票编号
                                            var jobFilter = new SystemCodeFilter();
                                            jobFilter.CodeType = (int)CodeMenuEnum.关键作业许可票;
                                            jobFilter.Count = 1;
                                            jobFilter.OrgId = link.ORG_ID;
                                            // One serial is requested for each job, under the
                                            // link's organisation. The first comma-separated part
                                            // becomes the job code.
                                            var jobCode = CodeRuleService.NewGenSerial(jobFilter);
                                            var jobCodes = jobCode.Split(',');
                                            //添加关键作业票，默认取第一个人员
                                            T_FO_CRUCIAL_LICENSE_JOB job = new T_FO_CRUCIAL_LICENSE_JOB();
                                            job.CODE = jobCodes[0];
                                            job.ORG_ID = link.ORG_ID;
                                            // The applicant is the first member of the post. With
                                            // no members, FirstOrDefault gives Guid.Empty.
                                            job.APPLY_USER_ID = postMenbers.FirstOrDefault(); //申请人员
                                            job.IS_AUTO = (int)EntityStatusEnum.已执行;//是否自动生成
                                            job.OPERATION_STEP_ID = link.OPERATION_STEP_ID;
                                            job.AUDIT_LEVEL = link.AUDIT_LEVEL;
                                            jobs.Add(job);
                                            // Safe confirms, safe measures and deal measures are
                                            // copied from the link's templates, keeping NAME and
                                            // NUM. Each copy points to the new job through job.ID.
                                            if (link != null && link.Nav_SafeConfirms != null && link.Nav_SafeConfirms.Any())
                                            {
                                                //添加安全确认清单
                                                link.Nav_SafeConfirms.ForEach(t =>
                                                {
                                                    T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM confirm = new T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM();
                                                    confirm.CRUCIAL_LICENSE_JOB_ID = job.ID;
                                                    confirm.NAME = t.NAME;
                                                    confirm.ORG_ID = t.ORG_ID;
                                                    confirm.NUM = t.NUM;
                                                    jobDetails.Add(confirm);
                                                });
                                            }
                                            if (link != null && link.Nav_SafeMeasures != null && link.Nav_SafeMeasures.Any())
                                            {
                                                //添加安全措施
                                                link.Nav_SafeMeasures.ForEach(t =>
                                                {
                                                    T_FO_CRUCIAL_LICENSE_SAFE_MEASURE flow = new T_FO_CRUCIAL_LICENSE_SAFE_MEASURE();
                                                    flow.CRUCIAL_LICENSE_JOB_ID = job.ID;
                                                    flow.NAME = t.NAME;
                                                    flow.ORG_ID = t.ORG_ID;
                                                    flow.NUM = t.NUM;
                                                    jobFlows.Add(flow);
                                                });
                                            }
                                            if (link != null && link.Nav_DealMeasures != null && link.Nav_DealMeasures.Any())
                                            {
                                                //添加处理措施
                                                link.Nav_DealMeasures.ForEach(t =>
                                                {
                                                    T_FO_CRUCIAL_LICENSE_DEAL_MEASURE measure = new T_FO_CRUCIAL_LICENSE_DEAL_MEASURE();
                                                    measure.CRUCIAL_LICENSE_JOB_ID = job.ID;
                                                    measure.NAME = t.NAME;
                                                    measure.ORG_ID = t.ORG_ID;
                                                    measure.NUM = t.NUM;
                                                    jobMeasures.Add(measure);
                                                });
                                            }
                                            //通知任务
                                            var newNotice = NotificationTaskService.InsertUserNoticeTaskModels("关键许可作业票 - " + link?.Nav_OperationStep?.NAME + "(" + dt.Date.ToString("yyyyMMdd") + ")",
                                          job.ID, link.ORG_ID, postMenbers, userNames, DateTime.Now, DateTime.Now.AddHours(24), 0, "FO017");
                                            notices.AddRange(newNotice);
                                        }
                                        //根据相应的操作步骤

                                        if (link != null && (link.Nav_WorkPermitType == null || (link.Nav_WorkPermitType != null && link.Nav_WorkPermitType.NAME == "无")) && link.IS_IMPORTANT == 0)
                                        {
                                            var recordFilter = new SystemCodeFilter();
                                            recordFilter.CodeType = (int)CodeMenuEnum.每日作业活动记录表;
                                            recordFilter.Count = 1;//据数量确定生成个数
                                            recordFilter.OrgId = link.ORG_ID;
                                            var recordCode = CodeRuleService.NewGenSerial(recordFilter);//生成编码
                                            var recordCodes = recordCode.Split(',');
                                            T_FO_JOB_EVENT_RECORD record = new T_FO_JOB_EVENT_RECORD();
                                            record.CODE = recordCodes[0];
                                            record.ORG_ID = link.ORG_ID;
                                            record.OPERATION_STEP_ID = link.OPERATION_STEP_ID;
                                            // JOB_DATE stores today's date at midnight, converted
                                            // to text with the server's culture settings.
                                            record.JOB_DATE = DateTime.Now.Date.ToString();
                                            records.Add(record);
                                            //获取本岗位人员并生成每日作业人员
                                            if (postMenbers != null && postMenbers.Any())
                                            {
                                                // Every member of the post becomes a person on the
                                                // job event record.
                                                postMenbers.ForEach(t =>
                                                {
                                                    persons.Add(new T_FO_JOB_EVENT_PERSON()
                                                    {
                                                        USER_ID = t,
                                                        JOB_EVENT_RECORD_ID = record.ID,
                                                        ORG_ID = link.ORG_ID
                                                    });
                                                });
                                            }
                                            // The template lists are copied into detail, flow and
                                            // measure rows, each starting with IS_CONFIRM false so
                                            // that members confirm them later.
                                            if (link != null && link.Nav_SafeConfirms != null && link.Nav_SafeConfirms.Any())
                                            {
                                                link.Nav_SafeConfirms.ForEach(t =>
                                                {
                                                    T_FO_JOB_EVENT_DETAIL detail = new T_FO_JOB_EVENT_DETAIL();
                                                    detail.JOB_EVENT_RECORD_ID = record.ID;
                                                    detail.SafeConfirmsStr = t.NAME;
                                                    detail.IS_CONFIRM = false;
                                                    detail.ORG_ID = t.ORG_ID;
                                                    detail.NUM = t.NUM;
                                                    details.Add(detail);
                                                });
                                            }
                                            if (link != null && link.Nav_SafeMeasures != null && link.Nav_SafeMeasures.Any())
                                            {
                                                link.Nav_SafeMeasures.ForEach(t =>
                                                {
                                                    T_FO_JOB_EVENT_FLOW flow = new T_FO_JOB_EVENT_FLOW();
                                                    flow.JOB_EVENT_RECORD_ID = record.ID;
                                                    flow.SafeMeasuresStr = t.NAME;
                                                    flow.IS_CONFIRM = false;
                                                    flow.ORG_ID = t.ORG_ID;
                                                    flow.NUM = t.NUM;
                                                    flows.Add(flow);
                                                });
                                            }
                                            if (link != null && link.Nav_DealMeasures != null && link.Nav_DealMeasures.Any())
                                            {
                                                link.Nav_DealMeasures.ForEach(t =>
                                                {
                                                    T_FO_JOB_EVENT_MEASURE measure = new T_FO_JOB_EVENT_MEASURE();
                                                    measure.JOB_EVENT_RECORD_ID = record.ID;
                                                    measure.DealMeasuresStr = t.NAME;
                                                    measure.IS_CONFIRM = false;
                                                    measure.ORG_ID = t.ORG_ID;
                                                    measure.NUM = t.NUM;
                                                    measures.Add(measure);
                                                });
                                            }
                                            //通知任务
                                            var newNotice = NotificationTaskService.InsertUserNoticeTaskModels("作业活动记录表(一般作业)-" + link?.Nav_OperationStep?.NAME + "(" + dt.Date.ToString("yyyyMMdd") + ")",
                                           record.ID, link.ORG_ID, postMenbers, userNames, DateTime.Now, DateTime.Now.AddHours(24), 0, "FO015");
                                            notices.AddRange(newNotice);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // All collected lists are saved in one UnifiedCommit call. The meetings come
                // first, so their IS_RUN change is included even when the other lists are empty.
                UnifiedCommit(() =>
                {
                    if (preShiftMeetings != null && preShiftMeetings.Any()) BantchSaveEntityNoCommit(preShiftMeetings);
                    if (records != null && records.Any()) BantchSaveEntityNoCommit(records);
                    if (jobs != null && jobs.Any()) BantchSaveEntityNoCommit(jobs);
                    if (notices != null && notices.Any()) BantchSaveEntityNoCommit(notices);
                    if (persons != null && persons.Any()) BantchSaveEntityNoCommit(persons);
                    if (details != null && details.Any()) BantchSaveEntityNoCommit(details);
                    if (flows != null && flows.Any()) BantchSaveEntityNoCommit(flows);
                    if (measures != null && measures.Any()) BantchSaveEntityNoCommit(measures);
                    if (jobDetails != null && jobDetails.Any()) BantchSaveEntityNoCommit(jobDetails);
                    if (jobFlows != null && jobFlows.Any()) BantchSaveEntityNoCommit(jobFlows);
                    if (jobMeasures != null && jobMeasures.Any()) BantchSaveEntityNoCommit(jobMeasures);
                });
                return true;
            });
        }

        /// <summary>
        /// 每日关键作业许可票执行
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("ExecuteJob")]
        public JsonActionResult<bool> ExecuteJob([FromBody] KeywordFilter filter)
        {
            return SafeExecute<bool>(() =>
            {
                //补全关键作业票缺失的安全确认清单、安全措施及处理措施
                DateTime now = DateTime.Now.Date;
                DateTime endDay = now.AddDays(3);
                DateTime startDay = endDay.AddDays(-8).Date;
                // Parameter1 overrides the window as "start|end". Text with no '|', or with
                // nothing after the first '|', is rejected with the message below.
                if (!string.IsNullOrEmpty(filter.Parameter1))
                {
                    if (!filter.Parameter1.Contains("|"))
                        throw new Exception("必须传入开始日期和结束日期，以|符号分隔");
                    var datas = filter.Parameter1.Split("|");
                    if (datas[1].Length == 0)
                        throw new Exception("必须传入开始日期和结束日期，以|符号分隔");
                    startDay = DateTime.Parse(datas[0]);
                    endDay = DateTime.Parse(datas[1]);
                }
                List<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM> confirmList = new List<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM>();
                List<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE> measureList = new List<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE>();
                List<T_FO_CRUCIAL_LICENSE_DEAL_MEASURE> dealList = new List<T_FO_CRUCIAL_LICENSE_DEAL_MEASURE>();
                List<Guid> deleteId1s = new List<Guid>();
                List<Guid> deleteId2s = new List<Guid>();
                List<Guid> deleteId3s = new List<Guid>();
                BaseFilter opFilter = new BaseFilter(filter.GetOrgId());
                opFilter.IgnoreDataRule = true;
                // Each job is loaded with its code, its step and its three checklist lists, which
                // are tested below.
                opFilter.SelectField = new List<string>() { "CODE", "OPERATION_STEP_ID", "Nav_SafeConfirms", "Nav_SafeMeasures", "Nav_DealMeasures" };
                // Only published jobs are handled (IS_PUBLISH is not 未发布). They must have been
                // created between startDay and the midnight that begins endDay.
                var jobs = GetEntities<T_FO_CRUCIAL_LICENSE_JOB>(t => t.IS_PUBLISH != (int)PublishEnum.未发布 && t.CREATE_TIME >= startDay.Date && t.CREATE_TIME <= endDay.Date, opFilter);
                if (jobs != null && jobs.Any())
                {
                    var stepIds = jobs.Select(t => t.OPERATION_STEP_ID).Distinct().ToList();
                    // Template links are loaded for every step used by the jobs, together with
                    // their three template lists.
                    var linkJobs = GetEntities<T_HM_OPERATION_LINK>(t => stepIds.Contains(t.OPERATION_STEP_ID), new BaseFilter(filter.OrgId), "Nav_SafeConfirms", "Nav_SafeMeasures", "Nav_DealMeasures");
                    foreach (var item in jobs)
                    {
                        //安全确认清单
                        if (item.Nav_SafeConfirms == null || !item.Nav_SafeConfirms.Any() || String.IsNullOrEmpty(item.Nav_SafeConfirms.FirstOrDefault().NAME))
                        {
                            // The existing rows are queued for deletion, so a rebuilt list
                            // replaces the old rows instead of adding to them.
                            if (item.Nav_SafeConfirms != null && item.Nav_SafeConfirms.Any())
                                deleteId1s.AddRange(item.Nav_SafeConfirms.Select(t => t.ID));
                            // The first link with the job's step supplies the template. When no
                            // link matches, the old rows are still deleted and nothing replaces
                            // them.
                            var linkTemp = linkJobs.FirstOrDefault(t => t.OPERATION_STEP_ID == item.OPERATION_STEP_ID);
                            if (linkTemp != null && linkTemp.Nav_SafeConfirms != null && linkTemp.Nav_SafeConfirms.Any())
                            {
                                foreach (var a in linkTemp.Nav_SafeConfirms)
                                {
                                    T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM confirm = new T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM();
                                    confirm.ORG_ID = a.ORG_ID;
                                    confirm.CODE = a.CODE;
                                    confirm.NUM = a.NUM;
                                    confirm.NAME = a.NAME;
                                    confirm.CRUCIAL_LICENSE_JOB_ID = item.ID;
                                    confirmList.Add(confirm);
                                }
                            }
                        }
                        //安全措施
                        if (item.Nav_SafeMeasures == null || !item.Nav_SafeMeasures.Any() || String.IsNullOrEmpty(item.Nav_SafeMeasures.FirstOrDefault().NAME))
                        {
                            if (item.Nav_SafeMeasures != null && item.Nav_SafeMeasures.Any())
                                deleteId2s.AddRange(item.Nav_SafeMeasures.Select(t => t.ID));
                            var linkTemp = linkJobs.FirstOrDefault(t => t.OPERATION_STEP_ID == item.OPERATION_STEP_ID);
                            if (linkTemp != null && linkTemp.Nav_SafeMeasures != null && linkTemp.Nav_SafeMeasures.Any())
                            {
                                foreach (var a in linkTemp.Nav_SafeMeasures)
                                {
                                    T_FO_CRUCIAL_LICENSE_SAFE_MEASURE flow = new T_FO_CRUCIAL_LICENSE_SAFE_MEASURE();
                                    flow.ORG_ID = a.ORG_ID;
                                    flow.CODE = a.CODE;
                                    flow.NUM = a.NUM;
                                    flow.NAME = a.NAME;
                                    flow.CRUCIAL_LICENSE_JOB_ID = item.ID;
                                    measureList.Add(flow);
                                }
                            }
                        }
                        //处理措施
                        if (item.Nav_DealMeasures == null || !item.Nav_DealMeasures.Any() || String.IsNullOrEmpty(item.Nav_DealMeasures.FirstOrDefault().NAME))
                        {
                            if (item.Nav_DealMeasures != null && item.Nav_DealMeasures.Any())
                                deleteId3s.AddRange(item.Nav_DealMeasures.Select(t => t.ID));
                            var linkTemp = linkJobs.FirstOrDefault(t => t.OPERATION_STEP_ID == item.OPERATION_STEP_ID);
                            if (linkTemp != null && linkTemp.Nav_DealMeasures != null && linkTemp.Nav_DealMeasures.Any())
                            {
                                foreach (var a in linkTemp.Nav_DealMeasures)
                                {
                                    T_FO_CRUCIAL_LICENSE_DEAL_MEASURE measure = new T_FO_CRUCIAL_LICENSE_DEAL_MEASURE();
                                    measure.ORG_ID = a.ORG_ID;
                                    measure.CODE = a.CODE;
                                    measure.NUM = a.NUM;
                                    measure.NAME = a.NAME;
                                    measure.CRUCIAL_LICENSE_JOB_ID = item.ID;
                                    dealList.Add(measure);
                                }
                            }
                        }
                    }
                }
                // New rows are saved and old rows are deleted inside one UnifiedCommit call, with
                // the saves listed first in this endpoint.
                UnifiedCommit(() =>
                {
                    if (confirmList != null && confirmList.Any()) BantchSaveEntityNoCommit(confirmList);
                    if (measureList != null && measureList.Any()) BantchSaveEntityNoCommit(measureList);
                    if (dealList != null && dealList.Any()) BantchSaveEntityNoCommit(dealList);
                    if (deleteId1s != null && deleteId1s.Any()) BantchDeleteEntityNoCommit<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM>(deleteId1s);
                    if (deleteId2s != null && deleteId2s.Any()) BantchDeleteEntityNoCommit<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE>(deleteId2s);
                    if (deleteId3s != null && deleteId3s.Any()) BantchDeleteEntityNoCommit<T_FO_CRUCIAL_LICENSE_DEAL_MEASURE>(deleteId3s);
                });
                return true;
            });
        }

        /// <summary>
        /// 每日关键作业活动执行
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("ExecuteJobActivity")]
        public JsonActionResult<bool> ExecuteJobActivity([FromBody] KeywordFilter filter)
        {
            return SafeExecute<bool>(() =>
            {
                //补全作业活动记录缺失的安全确认清单、安全措施及处理措施
                DateTime now = DateTime.Now.Date;
                DateTime endDay = now.AddDays(1);
                DateTime startDay = endDay.AddDays(-2).Date;
                // The Parameter1 override follows the same "start|end" format and checks as
                // ExecuteJob.
                if (!string.IsNullOrEmpty(filter.Parameter1))
                {
                    if (!filter.Parameter1.Contains("|"))
                        throw new Exception("必须传入开始日期和结束日期，以|符号分隔");
                    var datas = filter.Parameter1.Split("|");
                    if (datas[1].Length == 0)
                        throw new Exception("必须传入开始日期和结束日期，以|符号分隔");
                    startDay = DateTime.Parse(datas[0]);
                    endDay = DateTime.Parse(datas[1]);
                }
                List<T_FO_JOB_ACTIVITY_DETAIL> confirmList = new List<T_FO_JOB_ACTIVITY_DETAIL>();
                List<T_FO_JOB_ACTIVITY_FLOW> measureList = new List<T_FO_JOB_ACTIVITY_FLOW>();
                List<T_FO_JOB_ACTIVITY_MEASURE> dealList = new List<T_FO_JOB_ACTIVITY_MEASURE>();
                List<Guid> deleteId1s = new List<Guid>();
                List<Guid> deleteId2s = new List<Guid>();
                List<Guid> deleteId3s = new List<Guid>();
                BaseFilter opFilter = new BaseFilter(filter.GetOrgId());
                opFilter.IgnoreDataRule = true;
                opFilter.SelectField = new List<string>() { "OPERATION_STEP_ID", "Nav_Details", "Nav_Flow", "Nav_Measure" };
                // Unlike ExecuteJob, there is no publish filter here. Every activity record
                // created in the window is checked.
                var jobs = GetEntities<T_FO_JOB_ACTIVITY_RECORD>(t => t.CREATE_TIME >= startDay.Date && t.CREATE_TIME <= endDay.Date, opFilter);
                if (jobs != null && jobs.Any())
                {
                    var stepIds = jobs.Select(t => t.OPERATION_STEP_ID).Distinct().ToList();
                    var linkJobs = GetEntities<T_HM_OPERATION_LINK>(t => stepIds.Contains(t.OPERATION_STEP_ID), new BaseFilter(filter.OrgId), "Nav_SafeConfirms", "Nav_SafeMeasures", "Nav_DealMeasures");
                    foreach (var item in jobs)
                    {
                        //安全确认清单
                        if (item.Nav_Details == null || !item.Nav_Details.Any() || String.IsNullOrEmpty(item.Nav_Details.FirstOrDefault().SafeConfirmsStr))
                        {
                            if (item.Nav_Details != null && item.Nav_Details.Any())
                                deleteId1s.AddRange(item.Nav_Details.Select(t => t.ID));
                            // Template rows go into the activity's own text fields, so the link's
                            // NAME becomes the ...Str value of each copy.
                            var linkTemp = linkJobs.FirstOrDefault(t => t.OPERATION_STEP_ID == item.OPERATION_STEP_ID);
                            if (linkTemp != null && linkTemp.Nav_SafeConfirms != null && linkTemp.Nav_SafeConfirms.Any())
                            {
                                foreach (var a in linkTemp.Nav_SafeConfirms)
                                {
                                    T_FO_JOB_ACTIVITY_DETAIL confirm = new T_FO_JOB_ACTIVITY_DETAIL();
                                    confirm.ORG_ID = a.ORG_ID;
                                    confirm.NUM = a.NUM;
                                    confirm.SafeConfirmsStr = a.NAME;
                                    confirm.JOB_ACTIVITY_RECORD_ID = item.ID;
                                    confirmList.Add(confirm);
                                }
                            }
                        }
                        //安全措施
                        if (item.Nav_Flow == null || !item.Nav_Flow.Any() || String.IsNullOrEmpty(item.Nav_Flow.FirstOrDefault().SafeMeasuresStr))
                        {
                            if (item.Nav_Flow != null && item.Nav_Flow.Any())
                                deleteId2s.AddRange(item.Nav_Flow.Select(t => t.ID));
                            var linkTemp = linkJobs.FirstOrDefault(t => t.OPERATION_STEP_ID == item.OPERATION_STEP_ID);
                            if (linkTemp != null && linkTemp.Nav_SafeMeasures != null && linkTemp.Nav_SafeMeasures.Any())
                            {
                                foreach (var a in linkTemp.Nav_SafeMeasures)
                                {
                                    T_FO_JOB_ACTIVITY_FLOW flow = new T_FO_JOB_ACTIVITY_FLOW();
                                    flow.ORG_ID = a.ORG_ID;
                                    flow.NUM = a.NUM;
                                    flow.SafeMeasuresStr = a.NAME;
                                    flow.JOB_ACTIVITY_RECORD_ID = item.ID;
                                    measureList.Add(flow);
                                }
                            }
                        }
                        //处理措施
                        if (item.Nav_Measure == null || !item.Nav_Measure.Any() || String.IsNullOrEmpty(item.Nav_Measure.FirstOrDefault().DealMeasuresStr))
                        {
                            if (item.Nav_Measure != null && item.Nav_Measure.Any())
                                deleteId3s.AddRange(item.Nav_Measure.Select(t => t.ID));
                            var linkTemp = linkJobs.FirstOrDefault(t => t.OPERATION_STEP_ID == item.OPERATION_STEP_ID);
                            if (linkTemp != null && linkTemp.Nav_DealMeasures != null && linkTemp.Nav_DealMeasures.Any())
                            {
                                foreach (var a in linkTemp.Nav_DealMeasures)
                                {
                                    T_FO_JOB_ACTIVITY_MEASURE measure = new T_FO_JOB_ACTIVITY_MEASURE();
                                    measure.ORG_ID = a.ORG_ID;
                                    measure.NUM = a.NUM;
                                    measure.DealMeasuresStr = a.NAME;
                                    measure.JOB_ACTIVITY_RECORD_ID = item.ID;
                                    dealList.Add(measure);
                                }
                            }
                        }
                    }
                }
                // Here the deletions are listed before the saves, all within a single
                // UnifiedCommit call.
                UnifiedCommit(() =>
                {
                    if (deleteId1s != null && deleteId1s.Any()) BantchDeleteEntityNoCommit<T_FO_JOB_ACTIVITY_DETAIL>(deleteId1s);
                    if (deleteId2s != null && deleteId2s.Any()) BantchDeleteEntityNoCommit<T_FO_JOB_ACTIVITY_FLOW>(deleteId2s);
                    if (deleteId3s != null && deleteId3s.Any()) BantchDeleteEntityNoCommit<T_FO_JOB_ACTIVITY_MEASURE>(deleteId3s);
                    if (confirmList != null && confirmList.Any()) BantchSaveEntityNoCommit(confirmList);
                    if (measureList != null && measureList.Any()) BantchSaveEntityNoCommit(measureList);
                    if (dealList != null && dealList.Any()) BantchSaveEntityNoCommit(dealList);

                });
                return true;
            });
        }
    }
}
