/*
 * Three POST endpoints compute statistics and send reminders, each scoped to the organisation from
 * filter.GetOrgId() and run inside SafeExecute. updateSafeTaskData first sets the OVERTIME flag of
 * finished records of four FO record types, using notification tasks that finished late. It then
 * counts each team's records over six time windows and replaces the organisation's
 * T_BI_SAFETASK_FINISH rows with the new counts. updateUserLogin reads three days of login records
 * and stores two T_BI_ACTIVE_USER_RECORD rows for the day before the reference date.
 * regularSendSMS runs only between 07:00 and 23:00; it sends SMS for unfinished notification tasks
 * and saves SENDTIME after each accepted send.
 */
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Utility;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using System.Threading.Channels;
using TencentCloud.Sms.V20210111;
using TencentCloud.Sms.V20210111.Models;

using TencentCloud.Common;
using Console = System.Console;
using BIEnums = NORNEZA.MS.Domain.Enums.BI.BIEnums;
using BaseFilter = NORNEZA.Infrastructure.Core.BaseFilter;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Entities;
namespace NORNEZA.SC.WebApi.Controllers.Api.BI
{
    /// <summary>
    /// 执行看护
    /// </summary>
    [Route("api/PP/BIController")]
    [TypeFilter(typeof(CustomActionFilterAttribute))]
    public class BIController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        [HttpPost]
        [Route("updateSafeTaskData")]
        public JsonActionResult<bool> updateSafeTaskData([FromBody] Infrastructure.Core.KeywordFilter filter)
        {

            return SafeExecute(() =>
            {
                T_FM_SYNC_TASK param = GetEntity<T_FM_SYNC_TASK>(t => t.CODE == "BI001");
                // The cut-off is stored as a short date string and parsed back for the
                // notification query, so the time of day is dropped. For example, a run at 15 May
                // 10:40 stores 15 Feb, and notifications created after 15 Feb 00:00 count.
                param.SYNC_PARAM = DateTime.Now.AddMonths(-3).ToShortDateString();
                UpdateEntity(param);
                // Each filter loads only the columns this pass needs: ID for the FO records and
                // SOURCE_DATA_ID for the notifications.
                BaseFilter baseFilter = new BaseFilter(filter.GetOrgId());
                baseFilter.SelectField = new string[] { "ID" };
                BaseFilter baseFilter1 =new BaseFilter(filter.GetOrgId());
                baseFilter1.SelectField = new string[] { "SOURCE_DATA_ID" };
                // Only notifications with status 超期办理完成 are kept. Their SOURCE_DATA_ID is matched
                // against FO record IDs in the loops below.
                var notifications = GetEntities<T_FM_NOTIFICATION_TASK>(t =>( t.NOTICE_STATUS == (int)NoticeStatusEnum.超期办理完成) && t.CREATE_TIME> DateTime.Parse(param.SYNC_PARAM),baseFilter1);
                List<T_FO_PRE_SHIFT_MEETING_RECORD> fo01s = new List<T_FO_PRE_SHIFT_MEETING_RECORD>();
                List<T_FO_CURRENT_CLASS_RECORD> fo02s = new List<T_FO_CURRENT_CLASS_RECORD>();
                List<T_FO_CHANGE_SHIFT_RECORD> fo03s = new List<T_FO_CHANGE_SHIFT_RECORD>();
                List<T_FO_TEAM_ACTIVITY> fo04s = new List<T_FO_TEAM_ACTIVITY>();
                // Only finished records whose OVERTIME is still NO are taken. Each one leaves this
                // pass as YES or NOTYET, so a record is classified once and later runs skip it.
                var finishedFo01 = GetEntities<T_FO_PRE_SHIFT_MEETING_RECORD>(t => t.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.FINISH &&t.OVERTIME == FOISOVERTIME.NO,baseFilter);
                foreach(var item in finishedFo01)
                {
                    // The notifications are scanned again for each record, so the cost grows with
                    // records times notifications.
                    var getNotice = notifications.Where(t => t.SOURCE_DATA_ID == item.ID);
                    if (getNotice.Any())
                    {
                        // A late-finished notification points at this record, so the record counts
                        // as overtime.
                        item.OVERTIME = FOISOVERTIME.YES;
                    }
                    else
                    {
                        item.OVERTIME = FOISOVERTIME.NOTYET;
                }
                    
                    fo01s.Add(item);
                }
                // Only the OVERTIME column is written for the collected records.
                BantchUpdateEntity(fo01s,new string[] { nameof(T_FO_PRE_SHIFT_MEETING_RECORD.OVERTIME)});

                // The same classification is applied to current-class records, whose status is
                // compared as an int.
                var finishedFo02 = GetEntities<T_FO_CURRENT_CLASS_RECORD>(t => t.SHIFT_STATUS == (int)ClassStatusEnum.FINISH &&t.OVERTIME == FOISOVERTIME.NO, baseFilter);
                foreach(var item in finishedFo02)
                {
                     var getNotice = notifications.Where(t => t.SOURCE_DATA_ID == item.ID);
                    if (getNotice.Any())
                    {
                        item.OVERTIME = FOISOVERTIME.YES;
                    }
                    else
                    {
                        item.OVERTIME = FOISOVERTIME.NOTYET;
                }
                    fo02s.Add(item);
                }
                // nameof yields just "OVERTIME", so naming the property through the pre-shift type
                // still selects this entity's OVERTIME column.
                BantchUpdateEntity(fo02s, new string[] { nameof(T_FO_PRE_SHIFT_MEETING_RECORD.OVERTIME) });

                // The same classification is applied to change-shift records.
                var finishedFo03 = GetEntities<T_FO_CHANGE_SHIFT_RECORD>(t => t.SHIFT_STATUS == (int)ChangeShiftStatusEnum.FINISH &&t.OVERTIME == FOISOVERTIME.NO, baseFilter);
                foreach(var item in finishedFo03)
                {
                     var getNotice = notifications.Where(t => t.SOURCE_DATA_ID == item.ID);
                    if (getNotice.Any())
                    {
                        item.OVERTIME = FOISOVERTIME.YES;
                    }
                    else
                    {
                        item.OVERTIME = FOISOVERTIME.NOTYET;
                }
                    fo03s.Add(item);
                }
                BantchUpdateEntity(fo03s, new string[] { nameof(T_FO_PRE_SHIFT_MEETING_RECORD.OVERTIME) });

                // The same classification is applied to team activities.
                var finishedFo04 = GetEntities<T_FO_TEAM_ACTIVITY>(t => t.TA_STATUS == (int)TeamActivityStatusEnum.FINISH && t.OVERTIME == FOISOVERTIME.NO, baseFilter);
                foreach(var item in finishedFo04)
                {
                     var getNotice = notifications.Where(t => t.SOURCE_DATA_ID == item.ID);
                    if (getNotice.Any())
                    {
                        item.OVERTIME = FOISOVERTIME.YES;
                    }
                    else
                    {
                        item.OVERTIME = FOISOVERTIME.NOTYET;
                }
                    fo04s.Add(item);
                }
                BantchUpdateEntity(fo04s, new string[] { nameof(T_FO_PRE_SHIFT_MEETING_RECORD.OVERTIME) });

                BaseFilter teamFilter = new BaseFilter(filter.GetOrgId());
                // The includes load the charge person and the department two levels up, because
                // every statistics row reads both names.
                teamFilter.Include = new string[] { "Nav_Department.Nav_Parent.Nav_Parent", "Nav_ChargePerson" };
                // Only teams that are not deleted, have ENABLE_STATUS 0 and have a charge person
                // get statistics.
                var teams = GetEntities<T_FM_TEAM>(t => t.IS_DELETED == false && t.ENABLE_STATUS == 0 && t.CHARGE_PERSON_ID != null, teamFilter);
               
                List<T_BI_SAFETASK_FINISH> biSafeFinishs = new List<T_BI_SAFETASK_FINISH>();
                // This filter is shared by all the per-team queries. Its SelectField is reset
                // before each query so that only the columns counted there are loaded.
                BaseFilter filter1 = new BaseFilter(filter.GetOrgId());
                foreach (var team in teams)
                {
                    // The six window starts are computed again from DateTime.Now for each team.
                    // The last start, ten years back, stands for the ALLTIME window. A run on 15
                    // May gives 8 May, 15 Apr, 15 Feb, 15 Nov, 15 May of the previous year and 15
                    // May ten years earlier.
                    DateTime[] filterTime = new DateTime[6];
                    filterTime[0] = DateTime.Now.AddDays(-7);
                    filterTime[1] = DateTime.Now.AddMonths(-1);
                    filterTime[2] = DateTime.Now.AddMonths(-3);
                    filterTime[3] = DateTime.Now.AddMonths(-6);
                    filterTime[4] = DateTime.Now.AddMonths(-12);
                    filterTime[5] = DateTime.Now.AddYears(-10);
                    // One row is built per team and window, so n qualifying teams give 6n rows.
                    for (int i = 0; i < filterTime.Length; i++)
                    {
                        var biSafeFinish = new T_BI_SAFETASK_FINISH();
                        biSafeFinish.ORG_ID = filter.GetOrgId();
                        biSafeFinish.TEAM_ID = team.ID;
                        biSafeFinish.TEAM_NAME = team.NAME;
                        biSafeFinish.TEAM_CHARGE_USER = team.Nav_ChargePerson.NAME;
                        // DEPARTMENT_NAME comes from the department two parents above the team's
                        // own department.
                        biSafeFinish.DEPARTMENT_NAME = team.Nav_Department.Nav_Parent.Nav_Parent.NAME;


                        filter1.SelectField = new string[] { "ID", nameof(T_FO_PRE_SHIFT_MEETING_RECORD.PRE_MEETING_STATUS), nameof(T_FO_PRE_SHIFT_MEETING_RECORD.OVERTIME) };
                        // Records count when their MEETING_TIME is strictly after the window
                        // start.
                        var fo01 = GetEntities<T_FO_PRE_SHIFT_MEETING_RECORD>(t => t.TEAM_ID == team.ID && t.MEETING_TIME > filterTime[i], filter1);
                        biSafeFinish.FO01_TOTAL = fo01.Count();
                        // A finished record counts as finished unless it is flagged YES, so both
                        // NO and NOTYET count here. Example: 10 records, 7 of them FINISH with 2
                        // flagged YES, and 3 below FINISH give TOTAL 10, FINISH 5, UNFINISH 3 and
                        // OVERTIME 2.
                        biSafeFinish.FO01_FINISH = fo01.Count(t => t.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.FINISH && t.OVERTIME != FOISOVERTIME.YES);
                        // UNFINISH relies on the enum order: any status below FINISH is open.
                        // Statuses above FINISH fall in neither count.
                        biSafeFinish.FO01_UNFINISH = fo01.Count(t => t.PRE_MEETING_STATUS < FOPreMeetingStatusEnum.FINISH);
                        biSafeFinish.FO01_OVERTIME = fo01.Count(t => t.OVERTIME == FOISOVERTIME.YES);

                        
                        filter1.SelectField = new string[] { "ID", nameof(T_FO_CURRENT_CLASS_RECORD.SHIFT_STATUS), nameof(T_FO_CURRENT_CLASS_RECORD.OVERTIME) };
                        // Current-class records are matched on CLASS_TEAM_ID and RECORD_DATE.
                        var fo02 = GetEntities<T_FO_CURRENT_CLASS_RECORD>(t => t.CLASS_TEAM_ID == team.ID && t.RECORD_DATE > filterTime[i], filter1);
                        biSafeFinish.FO02_TOTAL = fo02.Count();
                        biSafeFinish.FO02_FINISH = fo02.Count(t => t.SHIFT_STATUS == (int)ClassStatusEnum.FINISH && t.OVERTIME != FOISOVERTIME.YES);
                        biSafeFinish.FO02_UNFINISH = fo02.Count(t => t.SHIFT_STATUS < (int)ClassStatusEnum.FINISH);
                        biSafeFinish.FO02_OVERTIME = fo02.Count(t => t.OVERTIME == FOISOVERTIME.YES);
                        

                        filter1.SelectField = new string[] { "ID", nameof(T_FO_CHANGE_SHIFT_RECORD.SHIFT_STATUS), nameof(T_FO_CHANGE_SHIFT_RECORD.OVERTIME) };
                        // Change-shift records are matched on CHANGE_SHIFT_TIME.
                        var fo03 = GetEntities<T_FO_CHANGE_SHIFT_RECORD>(t => t.TEAM_ID == team.ID && t.CHANGE_SHIFT_TIME > filterTime[i], filter1);
                        biSafeFinish.FO03_TOTAL = fo03.Count();
                        biSafeFinish.FO03_FINISH = fo03.Count(t => t.SHIFT_STATUS == (int)ChangeShiftStatusEnum.FINISH && t.OVERTIME != FOISOVERTIME.YES);
                        biSafeFinish.FO03_UNFINISH = fo03.Count(t => t.SHIFT_STATUS < (int)ChangeShiftStatusEnum.FINISH);
                        biSafeFinish.FO03_OVERTIME = fo03.Count(t => t.OVERTIME == FOISOVERTIME.YES);


                        filter1.SelectField = new string[] { "ID", nameof(T_FO_TEAM_ACTIVITY.TA_STATUS), nameof(T_FO_TEAM_ACTIVITY.OVERTIME) };
                        // Team activities are matched on ACTIVITY_TIME.
                        var fo04 = GetEntities<T_FO_TEAM_ACTIVITY>(t => t.TEAM_ID == team.ID && t.ACTIVITY_TIME > filterTime[i], filter1);
                        biSafeFinish.FO04_TOTAL = fo04.Count();
                        biSafeFinish.FO04_FINISH = fo04.Count(t => t.TA_STATUS == (int)TeamActivityStatusEnum.FINISH && t.OVERTIME != FOISOVERTIME.YES);
                        biSafeFinish.FO04_UNFINISH = fo04.Count(t => t.TA_STATUS < (int)TeamActivityStatusEnum.FINISH);
                        biSafeFinish.FO04_OVERTIME = fo04.Count(t => t.OVERTIME == FOISOVERTIME.YES);

                        biSafeFinish.ENDTIME = DateTime.Now;
                        // STARTTIME keeps the window start and ENDTIME keeps the time of the run.
                        biSafeFinish.STARTTIME = filterTime[i];
                        // The index maps to FilterTimeType in the same order the starts were
                        // filled. i runs from 0 to 5, so every row gets a type.
                        if (i == 0)
                        {
                            biSafeFinish.FILTER_TIME = BIEnums.FilterTimeType.WEEK;
                        }
                        else if (i == 1)
                        {
                            biSafeFinish.FILTER_TIME = BIEnums.FilterTimeType.MONTH;
                        }
                        else if (i == 2)
                        {
                            biSafeFinish.FILTER_TIME = BIEnums.FilterTimeType.THREEMONTH;
                        }
                        else if (i == 3)
                        {
                            biSafeFinish.FILTER_TIME = BIEnums.FilterTimeType.SIXMONTH;
                        }
                        else if (i == 4)
                        {
                            biSafeFinish.FILTER_TIME = BIEnums.FilterTimeType.YEAR;
                        }
                        else if (i == 5)
                        {
                            biSafeFinish.FILTER_TIME = BIEnums.FilterTimeType.ALLTIME;
                        }
                        biSafeFinishs.Add(biSafeFinish);
                    }
                }
                // The organisation's rows of the previous run are replaced in one commit, so the
                // table holds only its latest run. Nothing is added when there are no qualifying
                // teams.
                UnifiedCommit(() =>
                {
                    DeleteEntityNoCommit<T_BI_SAFETASK_FINISH>(t => t.ORG_ID == filter.GetOrgId());
                    if (biSafeFinishs.Any())
                        BantchAddEntityNoCommit(biSafeFinishs);
                });

                return true;
            });
        }

        /// <summary> 
        /// 接口,Api
        /// </summary>
        [HttpPost]
        [Route("updateUserLogin")]
        public JsonActionResult<bool> updateUserLogin([FromBody] Infrastructure.Core.KeywordFilter filter)
        {
            return SafeExecute(() =>
             {
                 DateTime time = DateTime.Now;
                 // Parameter1 may set the reference date. It is parsed with DateTime.Parse, so
                 // malformed text throws inside SafeExecute.
                 if (filter.Parameter1 != null)
                 {
                     time = DateTime.Parse(filter.Parameter1);
                 }
                 DateTime maxDate = time.Date; 
                 // The strict bounds keep the three whole days before the reference date. Example:
                 // a reference of 10 May 14:00 gives maxDate 10 May 00:00 and minDate 7 May 00:00.
                 // Logins on 7, 8 and 9 May count, except one at exactly 7 May 00:00:00.
                 DateTime minDate = time.AddDays(-3).Date; 
                 // Each login becomes a user id plus its calendar date, so several logins on one
                 // day are treated as one presence.
                 var day3Users= GetEntities<T_BI_LOGIN_RECORD>(t => t.CREATE_TIME > minDate && t.CREATE_TIME < maxDate, new BaseFilter(filter.GetOrgId()))
                    .Select(t => new {
                        UserId = t.USER_ID,
                        Date = t.CREATE_TIME.Value.Date
                    });

                 // Each user is checked once, however many logins they have.
                 var userIds = day3Users.Select(t => t.UserId).Distinct();
                 int loginCount = 0;
                 foreach (var user in userIds)
                 {
                     // With a reference of 10 May, day1, day2 and day3 are 9, 8 and 7 May.
                     var day1 = day3Users.Where(t => t.UserId == user && t.Date == maxDate.Date.AddDays(-1));
                     var day2 = day3Users.Where(t => t.UserId == user && t.Date == maxDate.Date.AddDays(-2));
                     var day3 = day3Users.Where(t => t.UserId == user && t.Date == maxDate.Date.AddDays(-3));
                     // A user counts only with at least one login on each of the three days.
                     if (day1.Any() && day2.Any() && day3.Any())
                     {
                         loginCount++;
                     }
                 }
                 // type 0 holds the number of users active on all three days, dated to the day
                 // before the reference date.
                 T_BI_ACTIVE_USER_RECORD activeUserCount = new T_BI_ACTIVE_USER_RECORD()
                 {
                     COUNT = loginCount,
                     DATE = maxDate.AddDays(-1),
                     ORG_ID= filter.GetOrgId(),
                     type = 0,
                 };
                 // type 1 counts each user who logged in on that same day once, however many
                 // logins they had.
                 T_BI_ACTIVE_USER_RECORD LoginUserCount = new T_BI_ACTIVE_USER_RECORD()
                 {
                     COUNT = day3Users.Where(t => t.Date == maxDate.AddDays(-1)).Distinct(t=>t.UserId).Count(),
                     DATE = maxDate.AddDays(-1),
                     ORG_ID = filter.GetOrgId(),
                     type = 1,
                 };
                 UnifiedCommit(() =>
                 {
                     // The organisation's rows for D-1 are deleted before adding, so rerunning for
                     // the same day replaces the figures instead of duplicating them.
                     DeleteEntityNoCommit<T_BI_ACTIVE_USER_RECORD>(t => t.DATE == maxDate.AddDays(-1) && t.ORG_ID == filter.GetOrgId());
                     AddEntityNoCommit<T_BI_ACTIVE_USER_RECORD>(activeUserCount);
                     AddEntityNoCommit<T_BI_ACTIVE_USER_RECORD>(LoginUserCount);
                 });
                 return true;

             });
        }

        /// <summary> 
        /// 接口,Api
        /// </summary>
        [HttpPost]
        [Route("regularSendSMS")]
        public JsonActionResult<bool> regularSendSMS([FromBody] Infrastructure.Core.KeywordFilter filter)
        {

            return SafeExecute(() =>
            {

                     // now is read once, so the hour check and every time comparison use the same
                     // instant.
                     DateTime now = DateTime.Now;

                    //人员集合         
                     var allUsers = GetEntities<T_FM_USER>(t => t.ENABLE_STATUS == 0, new BaseFilter(filter.GetOrgId()));

                //人员
                var users = GetEntities<T_FM_USER>(t => t.Nav_Department.DEPARTMENT_TYPE != (int)DepartmentType.DIRECTORATE&&t.ENABLE_STATUS == 0, new BaseFilter(filter.GetOrgId()));
                 IEnumerable<Guid> userIds = users.Select(t => t.ID);

                List<T_FM_NOTIFICATION_TASK> notifications =null;

                //发送短信
                if (now.Hour >= 7 && now.Hour < 23)
                {
                    // Candidates are unfinished tasks created within the last six days whose
                    // SOURCE_FORMCODE does not contain "FO005" and whose SENDTIME is still
                    // DateTime.MinValue. A successful send saves a SENDTIME, so that task no
                    // longer matches in later runs.
                    notifications =GetEntities<T_FM_NOTIFICATION_TASK>(t => (t.NOTICE_STATUS == (int)NoticeStatusEnum.UNFINISHED&&t.CREATE_TIME> now.AddDays(-6))&& !t.SOURCE_FORMCODE.Contains("FO005") && t.SENDTIME == DateTime.MinValue, new BaseFilter(filter.GetOrgId())).ToList();

                    //1小时待办
                    var unfinish = notifications.Where(t => t.TASK_ENDDT < now.AddHours(1) && t.TASK_ENDDT > t.TASK_STARTDT);

                    foreach (var send in unfinish)
                    {
                        List<string> phone = new List<string>();
                        List<string> para = new List<string>();
                        var user = allUsers.FirstOrDefault(t => t.ID == send.USER_ID);
                        // Tasks with no matching enabled user, or a user without a phone, are
                        // skipped and stay eligible.
                        if (user != null && user.PHONE != null)
                        {
                            // SENDTIME is set before sending but written to the database only if
                            // the provider accepts the message.
                            send.SENDTIME=DateTime.Now;
                            phone.Add(user.PHONE);
                            // The two template parameters are the notice title and the deadline
                            // formatted by ToString in the current culture.
                            para.Add(send.NOTICE_TITLE);
                            para.Add(send.TASK_ENDDT.ToString());
                            TencentSendSMS tempsms = new TencentSendSMS();
                            SendSmsResponse resp = tempsms.sendSMS("1747259",phone.ToArray(), para.ToArray());
                            // One phone number is sent per call, so only the first status entry is
                            // checked.
                            if(resp.SendStatusSet[0].Code.Equals("Ok"))
                            {
                                // Each accepted send is committed on its own, so a failure later
                                // in the loop does not undo earlier records.
                                UnifiedCommit(() =>
                                {
                                    UpdateEntityNoCommit(send);
                                });
                            }
                        }
                    }

                    // The second batch takes tasks of non-directorate users created within the
                    // last eight hours.
                    var help = notifications.Where(t => userIds.Contains(t.USER_ID) && t.CREATE_TIME> now.AddHours(-8));
                    foreach (var send in help)
                    {
                        List<string> phone = new List<string>();
                        List<string> para = new List<string>();
                        // Users are looked up in the non-directorate list, matching the filter
                        // above.
                        var user = users.FirstOrDefault(t => t.ID == send.USER_ID);
                        if (user != null && user.PHONE != null)
                        {
                            send.SENDTIME = DateTime.Now;
                            phone.Add(user.PHONE);
                            para.Add(send.NOTICE_TITLE);
                            para.Add(send.TASK_ENDDT.ToString());
                            TencentSendSMS tempsms = new TencentSendSMS();
                            // Same send-and-save steps as above, with a different template id.
                            SendSmsResponse resp = tempsms.sendSMS("1747261", phone.ToArray(), para.ToArray());
                            if (resp.SendStatusSet[0].Code.Equals("Ok"))
                            {
                                UnifiedCommit(() =>
                                {
                                    UpdateEntityNoCommit(send);
                                });
                            }

                        }
                    }

                }

                // The result is true whether or not any message went out, including runs outside
                // the sending hours.
                return true;
            });
        }
    }
}
