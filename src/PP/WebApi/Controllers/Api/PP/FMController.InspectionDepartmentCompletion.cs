/*
 * Rebuilds the stored monthly completion statistics for one organisation from four
 * field-management form types: pre-shift meetings, current-class records, shift handovers and team
 * safety activities. It first loads the organisation's departments and teams and the four record
 * sets since the start of the window, then walks month by month, filtering each record set to that
 * month, grouping by team and counting finished, waiting, on-time and overtime records. Each group
 * becomes one T_FM_DEPARTMENT_COMPLETION row, placed in the department hierarchy through the
 * team's own department. All rows are collected in memory and written in one UnifiedCommit that
 * replaces the organisation's existing rows. One BaseFilter is shared by every query, and its
 * SelectField is reassigned just before each query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        #region 结构性变更版本
        /// <summary>
        /// 现场管理领域-完成情况图表加载
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("InspectiondepartmentCompletion")]
        public bool InspectiondepartmentCompletion(BaseFilter filter)
        {
            // Rebuilds the organisation's T_FM_DEPARTMENT_COMPLETION rows from four form types over
            // the window from the first day of the month eleven months back up to the end of today.
            // Any exception is rethrown as a plain Exception carrying its message, with the
            // original exception inside, or the request path and message when no stack trace
            // exists.
            try
            {
                // Collects every row for every month and all four forms; nothing is written until
                // the loop over all months has finished.
                List<T_FM_DEPARTMENT_COMPLETION> completions = new List<T_FM_DEPARTMENT_COMPLETION>();
                // Holds only the organisation id; its SelectField is overwritten before each
                // GetEntities call below, so each projection must be set directly before the query
                // that uses it.
                var baseFilter = new BaseFilter(filter.GetOrgId());
                DateTime oldtime = DateTime.Now;
                oldtime = oldtime.AddMonths(-11);
                // Rebuilds the date as the first day of that month at midnight. If the current
                // month is month 5, AddMonths(-11) lands in month 6 of the previous year, so the
                // window covers twelve calendar months including the current one.
                DateTime startTime = Convert.ToDateTime(oldtime.Year + "-" + oldtime.Month + "-01 00:00:00");
                // Only bounds the month loop; the record queries below filter on startTime alone,
                // and each month's own window does the rest of the date filtering.
                DateTime endTime = Convert.ToDateTime(DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + " 23:59:59");

                // Nav_Parent.Nav_Parent is loaded so the Workshop branch can read the
                // grandparent's NAME without another query.
                baseFilter.SelectField = new[] { "ID", "NAME", "DEPARTMENT_TYPE", "Nav_Parent.NAME", "Nav_Parent.Nav_Parent", "PARENT_ID" };
                var departments = GetEntities<T_FM_DEPARTMENT>(t => !t.IS_DELETED, baseFilter);
                // Teams are needed only to map a team id to its DEPARTMENT_ID, which then selects
                // the department used for placement.
                baseFilter.SelectField = new[] { "ID", "DEPARTMENT_ID" };
                var teams = GetEntities<T_FM_TEAM>(t => !t.IS_DELETED, baseFilter);

                // Each record set keeps only undeleted rows whose team is set and undeleted and
                // whose department is set; a record without a department id is never counted.
                baseFilter.SelectField = new[] { "TEAM_ID", "Nav_Team.NAME", "PRE_MEETING_STATUS", "DEPARTMENT_ID", "OVERTIME", "CREATE_TIME" };
                var preMeetingRecords = GetEntities<T_FO_PRE_SHIFT_MEETING_RECORD>(i => i.CREATE_TIME >= startTime && i.TEAM_ID != null && i.Nav_Team.IS_DELETED == false && i.IS_DELETED == false && i.DEPARTMENT_ID != null, baseFilter).ToList();
                baseFilter.SelectField = new[] { "CLASS_TEAM_ID", "Nav_Team.NAME", "SHIFT_STATUS", "DEPARTMENT_ID", "OVERTIME", "CREATE_TIME" };
                var currentClassRecords = GetEntities<T_FO_CURRENT_CLASS_RECORD>(i => i.CREATE_TIME >= startTime && i.Nav_Team.IS_DELETED == false && i.CLASS_TEAM_ID != null && i.IS_DELETED == false && i.DEPARTMENT_ID != null, baseFilter).ToList();
                baseFilter.SelectField = new[] { "TEAM_ID", "Nav_Team.NAME", "SHIFT_STATUS", "DEPARTMENT_ID", "OVERTIME", "CREATE_TIME" };
                var changeShiftRecord = GetEntities<T_FO_CHANGE_SHIFT_RECORD>(i => i.CREATE_TIME >= startTime && i.TEAM_ID != null && i.Nav_Team.IS_DELETED == false && i.IS_DELETED == false && i.DEPARTMENT_ID != null, baseFilter).ToList();
                // Team activities reach their department through the team navigation, so both the
                // projection and the filter read DEPARTMENT_ID from Nav_Taem instead of from the
                // record.
                baseFilter.SelectField = new[] { "TEAM_ID", "Nav_Taem.NAME", "TA_STATUS", "Nav_Taem.DEPARTMENT_ID", "OVERTIME", "CREATE_TIME" };
                var teamActivity = GetEntities<T_FO_TEAM_ACTIVITY>(i => i.CREATE_TIME >= startTime && i.TEAM_ID != null && i.Nav_Taem.IS_DELETED == false && i.IS_DELETED == false && i.Nav_Taem.DEPARTMENT_ID != null, baseFilter).ToList();



                // dt.Month - dt.Month is always 0, so the step is AddMonths(1), and since dt is
                // always day 1, AddDays(1 - dt.Day) adds nothing. Starting from day 1 of month 6
                // of the previous year this yields twelve iterations; the first day of the next
                // month is past endTime and stops it.
                for (DateTime dt = startTime; dt <= endTime; dt = dt.AddMonths(dt.Month - dt.Month + 1).AddDays(1 - dt.Day))
                {
                    // monthEnd is the last day of dt's month at 23:59:59.
                    DateTime monthEnd = dt.AddMonths(dt.Month - dt.Month + 1).AddDays(1 - dt.Day - 1).Date.Add(new TimeSpan(23, 59, 59));

                    //班前会议
                    var preShiift = preMeetingRecords.Where(t => t.CREATE_TIME >= dt && t.CREATE_TIME <= monthEnd).ToList();
                    // The key holds team id, team name and department id, so records of one team
                    // carrying different DEPARTMENT_ID values produce separate rows. waitingCount
                    // is always totalCount minus finishCount; a finished record whose OVERTIME is
                    // neither No nor Yes counts in neither timing column. For five records with
                    // three ended (two No, one Yes): total 5, finish 3, waiting 2, on time 2,
                    // overtime 1.
                    var preResult = preShiift.GroupBy(m => new { m.TEAM_ID, TeamName = m.Nav_Team.NAME, m.DEPARTMENT_ID }).Select(group => new
                    {
                        Key = group.Key,
                        totalCount = group.Count(),
                        finishCount = group.Count(t => t.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.End),
                        waitingCount = group.Count(t => t.PRE_MEETING_STATUS != FOPreMeetingStatusEnum.End),
                        onTimeCount = group.Count(t => t.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.End && t.OVERTIME == FOISOVERTIME.No),
                        overTimeCount = group.Count(t => t.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.End && t.OVERTIME == FOISOVERTIME.Yes),
                    }).ToList();
                    foreach (var item in preResult)
                    {
                        // Placement uses the team table's DEPARTMENT_ID rather than the grouped
                        // record's DEPARTMENT_ID. If the team is not among the loaded teams,
                        // deparId is null, no department matches and the row is kept with counts
                        // only.
                        var deparId = teams.FirstOrDefault(t => t.ID == item.Key.TEAM_ID)?.DEPARTMENT_ID;
                        var department = departments.FirstOrDefault(t => t.ID == deparId);
                        var tem = new T_FM_DEPARTMENT_COMPLETION
                        {
                            MONTH = dt,
                            MONTHStr = dt.Year + "年" + dt.Month + "月",
                            TOTAL_COUNT = item.totalCount,
                            WAITTING_COUNT = item.waitingCount,
                            FINISH_COUNT = item.finishCount,
                            ONTIME_COUNT = item.onTimeCount,
                            OVERTIME_COUNT = item.overTimeCount,
                            FORM_NAME = "班前会议",
                            ORG_ID = filter.GetOrgId(),
                            START_TIME = dt,
                            END_TIME = monthEnd
                        };
                        // The row's hierarchy fields depend on the type of the team's department;
                        // a department of any other type leaves DEPARTMENT, SHOP_DEPARTMENT and
                        // TEAM fields all unset.
                        if (department != null)
                        {
                            // For Group the team itself is written as the department, with no shop
                            // or team fields.
                            if (department.DEPARTMENT_TYPE == (int)DEPARTMENTTYPEMEnum.Group)
                            {
                                tem.DEPARTMENT_ID = item.Key.TEAM_ID;
                                tem.DEPARTMENT_NAME = item.Key.TeamName;
                            }

                            // For ShiftTeam the department's parent becomes the department and the
                            // team fills the shop level.
                            if (department.DEPARTMENT_TYPE == (int)DEPARTMENTTYPEMEnum.ShiftTeam)
                            {
                                tem.DEPARTMENT_ID = department?.PARENT_ID;
                                tem.DEPARTMENT_NAME = department?.Nav_Parent?.NAME;
                                tem.SHOP_DEPARTMENT_ID = item.Key.TEAM_ID;
                                tem.SHOP_DEPARTMENT_NAME = item.Key.TeamName;

                            }
                            // For Workshop the grandparent becomes the department, the parent the
                            // shop, and the team the team level, filling all three levels.
                            if (department.DEPARTMENT_TYPE == (int)DEPARTMENTTYPEMEnum.Workshop)
                            {
                                tem.DEPARTMENT_ID = department?.Nav_Parent?.PARENT_ID;
                                tem.DEPARTMENT_NAME = department?.Nav_Parent?.Nav_Parent?.NAME;
                                tem.SHOP_DEPARTMENT_ID = department?.PARENT_ID;
                                tem.SHOP_DEPARTMENT_NAME = department?.Nav_Parent?.NAME;
                                tem.TEAM_ID = item.Key.TEAM_ID;
                                tem.TEAM_NAME = item.Key.TeamName;
                            }
                        }

                        // Added whether or not a department was found, so every group with records
                        // in the month yields one row.
                        completions.Add(tem);
                    }


                    //上岗前准备记录
                    var currenClass = currentClassRecords.Where(t => t.CREATE_TIME >= dt && t.CREATE_TIME <= monthEnd).ToList();
                    // Same counting as the pre-shift meetings, keyed on CLASS_TEAM_ID, with
                    // STATUS1_PASSED as the finished state. The query is not materialised and runs
                    // when the foreach enumerates it.
                    var currentResult = currenClass.GroupBy(m => new { m.CLASS_TEAM_ID, TeamName = m.Nav_Team.NAME, m.DEPARTMENT_ID }).Select(group => new
                    {
                        Key = group.Key,
                        totalCount = group.Count(),
                        finishCount = group.Count(t => t.SHIFT_STATUS == (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED),
                        waitingCount = group.Count(t => t.SHIFT_STATUS != (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED),
                        onTimeCount = group.Count(t => t.SHIFT_STATUS == (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED && t.OVERTIME == FOISOVERTIME.No),
                        overTimeCount = group.Count(t => t.SHIFT_STATUS == (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED && t.OVERTIME == FOISOVERTIME.Yes),
                    });
                    foreach (var item in currentResult)
                    {
                        // The team lookup uses CLASS_TEAM_ID, the field these records use for
                        // their team.
                        var deparId = teams.FirstOrDefault(t => t.ID == item.Key.CLASS_TEAM_ID)?.DEPARTMENT_ID;
                        var department = departments.FirstOrDefault(t => t.ID == deparId);
                        var tem = new T_FM_DEPARTMENT_COMPLETION
                        {
                            MONTH = dt,
                            MONTHStr = dt.Year + "年" + dt.Month + "月",
                            TOTAL_COUNT = item.totalCount,
                            WAITTING_COUNT = item.waitingCount,
                            FINISH_COUNT = item.finishCount,
                            ONTIME_COUNT = item.onTimeCount,
                            OVERTIME_COUNT = item.overTimeCount,
                            FORM_NAME = "岗位当班",
                            ORG_ID = filter.GetOrgId(),
                            START_TIME = dt,
                            END_TIME = monthEnd
                        };
                        if (department != null)
                        {
                            if (department.DEPARTMENT_TYPE == (int)DEPARTMENTTYPEMEnum.Group)
                            {
                                tem.DEPARTMENT_ID = item.Key.CLASS_TEAM_ID;
                                tem.DEPARTMENT_NAME = item.Key.TeamName;
                            }

                            if (department.DEPARTMENT_TYPE == (int)DEPARTMENTTYPEMEnum.ShiftTeam)
                            {
                                tem.DEPARTMENT_ID = department?.PARENT_ID;
                                tem.DEPARTMENT_NAME = department?.Nav_Parent?.NAME;
                                tem.SHOP_DEPARTMENT_ID = item.Key.CLASS_TEAM_ID;
                                tem.SHOP_DEPARTMENT_NAME = item.Key.TeamName;

                            }
                            if (department.DEPARTMENT_TYPE == (int)DEPARTMENTTYPEMEnum.Workshop)
                            {
                                tem.DEPARTMENT_ID = department?.Nav_Parent?.PARENT_ID;
                                tem.DEPARTMENT_NAME = department?.Nav_Parent?.Nav_Parent?.NAME;
                                tem.SHOP_DEPARTMENT_ID = department?.PARENT_ID;
                                tem.SHOP_DEPARTMENT_NAME = department?.Nav_Parent?.NAME;
                                tem.TEAM_ID = item.Key.CLASS_TEAM_ID;
                                tem.TEAM_NAME = item.Key.TeamName;
                            }
                        }

                        completions.Add(tem);
                    }



                    //岗位交接班
                    var handovers = changeShiftRecord.Where(t => t.CREATE_TIME >= dt && t.CREATE_TIME <= monthEnd).ToList();
                    // Same pattern for shift handovers, where STATUS2_PASSED counts as finished.
                    var handoversResult = handovers.GroupBy(m => new { m.TEAM_ID, TeamName = m.Nav_Team.NAME, m.DEPARTMENT_ID }).Select(group => new
                    {
                        Key = group.Key,
                        totalCount = group.Count(),
                        finishCount = group.Count(t => t.SHIFT_STATUS == (int)FOShiftStatusEnum.STATUS2_PASSED),
                        waitingCount = group.Count(t => t.SHIFT_STATUS != (int)FOShiftStatusEnum.STATUS2_PASSED),
                        onTimeCount = group.Count(t => t.SHIFT_STATUS == (int)FOShiftStatusEnum.STATUS2_PASSED && t.OVERTIME == FOISOVERTIME.No),
                        overTimeCount = group.Count(t => t.SHIFT_STATUS == (int)FOShiftStatusEnum.STATUS2_PASSED && t.OVERTIME == FOISOVERTIME.Yes),
                    });
                    foreach (var item in handoversResult)
                    {
                        var deparId = teams.FirstOrDefault(t => t.ID == item.Key.TEAM_ID)?.DEPARTMENT_ID;
                        var department = departments.FirstOrDefault(t => t.ID == deparId);
                        var tem = new T_FM_DEPARTMENT_COMPLETION
                        {
                            MONTH = dt,
                            MONTHStr = dt.Year + "年" + dt.Month + "月",
                            TOTAL_COUNT = item.totalCount,
                            WAITTING_COUNT = item.waitingCount,
                            FINISH_COUNT = item.finishCount,
                            ONTIME_COUNT = item.onTimeCount,
                            OVERTIME_COUNT = item.overTimeCount,
                            FORM_NAME = "岗位交接班",
                            ORG_ID = filter.GetOrgId(),
                            START_TIME = dt,
                            END_TIME = monthEnd
                        };
                        if (department != null)
                        {
                            if (department.DEPARTMENT_TYPE == (int)DEPARTMENTTYPEMEnum.Group)
                            {
                                tem.DEPARTMENT_ID = item.Key.TEAM_ID;
                                tem.DEPARTMENT_NAME = item.Key.TeamName;
                            }

                            if (department.DEPARTMENT_TYPE == (int)DEPARTMENTTYPEMEnum.ShiftTeam)
                            {
                                tem.DEPARTMENT_ID = department?.PARENT_ID;
                                tem.DEPARTMENT_NAME = department?.Nav_Parent?.NAME;
                                tem.SHOP_DEPARTMENT_ID = item.Key.TEAM_ID;
                                tem.SHOP_DEPARTMENT_NAME = item.Key.TeamName;

                            }
                            if (department.DEPARTMENT_TYPE == (int)DEPARTMENTTYPEMEnum.Workshop)
                            {
                                tem.DEPARTMENT_ID = department?.Nav_Parent?.PARENT_ID;
                                tem.DEPARTMENT_NAME = department?.Nav_Parent?.Nav_Parent?.NAME;
                                tem.SHOP_DEPARTMENT_ID = department?.PARENT_ID;
                                tem.SHOP_DEPARTMENT_NAME = department?.Nav_Parent?.NAME;
                                tem.TEAM_ID = item.Key.TEAM_ID;
                                tem.TEAM_NAME = item.Key.TeamName;
                            }
                        }

                        completions.Add(tem);
                    }


                    //班组安全活动记录
                    var activities = teamActivity.Where(t => t.CREATE_TIME >= dt && t.CREATE_TIME <= monthEnd).ToList();
                    // The department id in the key comes from the team record, not from the
                    // activity, so all activities of one team in a month fall into one group.
                    var activitiesResult = activities.GroupBy(m => new { m.TEAM_ID, TeamName = m.Nav_Taem.NAME, m.Nav_Taem.DEPARTMENT_ID }).Select(group => new
                    {
                        Key = group.Key,
                        totalCount = group.Count(),
                        finishCount = group.Count(t => t.TA_STATUS == (int)TeamActivityStatusEnum.End),
                        waitingCount = group.Count(t => t.TA_STATUS != (int)TeamActivityStatusEnum.End),
                        onTimeCount = group.Count(t => t.TA_STATUS == (int)TeamActivityStatusEnum.End && t.OVERTIME == FOISOVERTIME.No),
                        overTimeCount = group.Count(t => t.TA_STATUS == (int)TeamActivityStatusEnum.End && t.OVERTIME == FOISOVERTIME.Yes),
                    });
                    foreach (var item in activitiesResult)
                    {
                        var deparId = teams.FirstOrDefault(t => t.ID == item.Key.TEAM_ID)?.DEPARTMENT_ID;
                        var department = departments.FirstOrDefault(t => t.ID == deparId);
                        // Unlike the other three forms, activity rows always take the
                        // workshop-style placement (grandparent, parent, team) whatever the
                        // department type; with no department found the department and shop fields
                        // are null while the team fields are still set.
                        var tem = new T_FM_DEPARTMENT_COMPLETION
                        {
                            DEPARTMENT_ID = department?.Nav_Parent?.PARENT_ID,
                            DEPARTMENT_NAME = department?.Nav_Parent?.Nav_Parent?.NAME,
                            SHOP_DEPARTMENT_ID = department?.PARENT_ID,
                            SHOP_DEPARTMENT_NAME = department?.Nav_Parent?.NAME,
                            MONTH = dt,
                            MONTHStr = dt.Year + "年" + dt.Month + "月",
                            TEAM_ID = item.Key.TEAM_ID,
                            TEAM_NAME = item.Key.TeamName,
                            TOTAL_COUNT = item.totalCount,
                            WAITTING_COUNT = item.waitingCount,
                            FINISH_COUNT = item.finishCount,
                            ONTIME_COUNT = item.onTimeCount,
                            OVERTIME_COUNT = item.overTimeCount,
                            FORM_NAME = "班组安全活动记录",
                            ORG_ID = filter.GetOrgId(),
                            START_TIME = dt,
                            END_TIME = monthEnd
                        };
                        completions.Add(tem);
                    }


                }
                //插入统计集合前先删除原有的
                UnifiedCommit(() =>
                {
                    // Both checks test the same thing. When no month produced any row, nothing is
                    // deleted, so the organisation's earlier statistics stay in place.
                    if (completions.Any() && completions.Count > 0)
                    {
                        // Deletes this organisation's completion rows before the batch insert.
                        // Both run inside one UnifiedCommit, so its rows are replaced as a single
                        // unit.
                        DeleteEntityNoCommit<T_FM_DEPARTMENT_COMPLETION>(t => t.ORG_ID == filter.GetOrgId());
                        // Inserts the rows for all twelve months and four forms together; the
                        // stored set for the organisation therefore always comes from a single
                        // run.
                        BantchAddEntityNoCommit<T_FM_DEPARTMENT_COMPLETION>(completions);
                    }
                });

            }
            catch (Exception e)
            {
                // With a stack trace the original exception is kept as the inner exception, so
                // callers still see where the failure happened.
                if (!string.IsNullOrEmpty(e.StackTrace))
                    throw new Exception("错误日志：[Message]" + e.Message, e);

                // Without a stack trace the request path is put in the message instead and the
                // original exception is not attached.
                throw new Exception("【" + HttpContext.Request.Path + "】" + "错误日志：[Message]" + e.Message);
            }
            // Success is signalled only by true; every failure leaves the method by throwing, so
            // false is never returned.
            return true;
        }
        #endregion
    }
}
