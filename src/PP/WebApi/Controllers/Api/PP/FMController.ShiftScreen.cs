/*
 * Two anonymous POST endpoints build counts for a screen. The first loads four record sets
 * (current class records, change-shift records, team activities and pre-shift meetings) for a
 * requested date range. It groups each set by team and counts all, passed, not passed, and passed
 * rows split by two OVERTIME values. It then merges the four sets into one dynamic list with one
 * entry per team id and one block per record set. The second counts today's risk evaluation rows
 * by level and by type name. Both return Error with the exception message when anything throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORNEZA.MS.Domain.Enums;
using System.Linq.Expressions;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.PP.Services.Facade;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Authorization;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.PP.DtoModels.IndexParamModel;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        #region 获取页面数据
        /// <summary>
        /// 获取各班组交接班、班组活动及班前会次数统计
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost("GetShitScreenDataPostShiftMeeting")]
        public AjaxResult GetShitScreenDataPostShiftMeeting(DateRangeIndexModel prm)
        {
            // Everything runs inside this try, so a database error or a run-time binding error
            // from the dynamic merge below comes back as Error(ex.Message), not as an unhandled
            // exception.
            try
            {
                // A record counts only if it starts on or after StartDate and ends on or before
                // EndDate. A class that crosses either boundary is left out. ToList loads the
                // rows, so the grouping below runs in memory.
                var currentClassRecord = FMFacade.CurrentClassRecordFacade.JoinQueryable().Where(i => !i.IS_DELETED && i.CLASS_START_TIME >= prm.StartDate && i.CLASS_END_TIME <= prm.EndDate)
                    .ToList();
                // The key holds the team id, the team name and the department id, so one team id
                // can give several groups when its rows differ in name or department. The merge
                // loops add such groups together. Success and fail together always equal all. Over
                // and notover count only passed rows that match one of two OVERTIME values. For
                // example, 5 rows with 3 passed (1 overtime, 2 not) give all 5, success 3, fail 2,
                // over 1, notover 2.
                var currentClassRecordStatistics = currentClassRecord.GroupBy(m => new { m.CLASS_TEAM_ID, m.Nav_Team.NAME, m.DEPARTMENT_ID }).Select(it =>
                    new
                    {
                        it.Key,
                        Count = it.Count(),
                        SuccessCount = it.Where(i => i.SHIFT_STATUS == (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED).Count(),
                        FailCount = it.Where(i => (i.SHIFT_STATUS != (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED)).Count(),
                        OverSuccessCount = it.Where(i => i.SHIFT_STATUS == (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED && i.OVERTIME == FOISOVERTIME.OVERTIME).Count(),
                        NotOverSuccessCount = it.Where(i => i.SHIFT_STATUS == (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED && i.OVERTIME == FOISOVERTIME.NOTOVERTIME).Count()
                    }).ToList();


                // Change-shift records are filtered on CREATE_TIME with both ends included, not on
                // a start and end pair like the class records above.
                var changeShiftRecord = FMFacade.ChangeShiftRecordFacade.JoinQueryable().Where(i => !i.IS_DELETED && i.CREATE_TIME >= prm.StartDate && i.CREATE_TIME <= prm.EndDate)
                    .ToList();
                // The counts follow the same scheme as the class statistics, using Count with a
                // predicate and the STATUS2_PASSED value of this record's own status enum.
                var changeShiftRecordStatistics = changeShiftRecord.GroupBy(m => new { m.TEAM_ID, m.Nav_Team.NAME, m.DEPARTMENT_ID }).Select(it =>
                         new
                         {
                             it.Key,
                             Count = it.Count(),
                             SuccessCount = it.Count(i => i.SHIFT_STATUS == (int)FOShiftStatusEnum.STATUS2_PASSED),
                             FailCount = it.Count(i => i.SHIFT_STATUS != (int)FOShiftStatusEnum.STATUS2_PASSED),
                             OverSuccessCount = it.Count(i => i.SHIFT_STATUS == (int)FOShiftStatusEnum.STATUS2_PASSED && i.OVERTIME == FOISOVERTIME.OVERTIME),
                             NotOverSuccessCount = it.Count(i => i.SHIFT_STATUS == (int)FOShiftStatusEnum.STATUS2_PASSED && i.OVERTIME == FOISOVERTIME.NOTOVERTIME)
                         }).ToList();

                // Only creation time is filtered here, with both ends included. There is no
                // IS_DELETED condition.
                var teamActivity = FMFacade.TeamActivityFacade.JoinQueryable().Where(i => i.CREATE_TIME >= prm.StartDate && i.CREATE_TIME <= prm.EndDate)
                    .ToList();
                // The team name and the department id both come from the Nav_Taem navigation, not
                // from a column on the activity row. Rows are read in memory, so a row whose
                // navigation is not loaded throws when NAME is read, and the catch returns Error.
                var teamActivityStatistics = teamActivity.GroupBy(m => new { m.TEAM_ID, m.Nav_Taem.NAME, m.Nav_Taem.DEPARTMENT_ID })
                    .Select(it =>
                        new
                        {
                            it.Key,
                            Count = it.Count(),
                            SuccessCount = it.Count(i => i.TA_STATUS == (int)TAStatusEnum.STATUS2_PASSED),
                            FailCount = it.Count(i => i.TA_STATUS != (int)TAStatusEnum.STATUS2_PASSED),
                            OverSuccessCount = it.Count(i => i.TA_STATUS == (int)TAStatusEnum.STATUS2_PASSED && i.OVERTIME == FOISOVERTIME.OVERTIME),
                            NotOverSuccessCount = it.Count(i => i.TA_STATUS == (int)TAStatusEnum.STATUS2_PASSED && i.OVERTIME == FOISOVERTIME.NOTOVERTIME)
                        })
                    .ToList();





                // Pre-shift meetings are filtered on MEETING_START_TIME alone, with both ends
                // included. A meeting that starts inside the range counts even if it ends after
                // EndDate.
                var preShiftMeetingRecord = FMFacade.PreShiftMeetingRecordFacade.JoinQueryable().Where(i => !i.IS_DELETED && i.MEETING_START_TIME >= prm.StartDate && i.MEETING_START_TIME <= prm.EndDate)
                    .ToList();
                // PRE_MEETING_STATUS is compared with the enum value directly. The other three
                // statuses are compared as ints.
                var preShiftMeetingRecordStatistics = preShiftMeetingRecord.GroupBy(m => new { m.TEAM_ID, m.Nav_Team.NAME, m.DEPARTMENT_ID })
                    .Select(it =>
                        new
                        {
                            it.Key,
                            Count = it.Count(),
                            SuccessCount = it.Count(i => i.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.PASS),
                            FailCount = it.Count(i => i.PRE_MEETING_STATUS != FOPreMeetingStatusEnum.PASS),
                            OverSuccessCount = it.Count(i => i.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.PASS && i.OVERTIME == FOISOVERTIME.OVERTIME),
                            NotOverSuccessCount = it.Count(i => i.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.PASS && i.OVERTIME == FOISOVERTIME.NOTOVERTIME)
                        }).ToList();



                // Each entry has group {NAME, id, DEPARTMENT_ID}, a count that stays 0 in this
                // method, and four blocks: AccessCount, WorkRemain, TeamActivity and
                // PreShiftMeeting. Each block has all, success, fail and overtimeSuccess {over,
                // notover}. The list is typed dynamic because every entry is an anonymous object
                // that is rebuilt in place.
                List<dynamic> result = new List<dynamic>();

                // This first loop fills only AccessCount, from the class-record statistics. The
                // other three blocks start at zero and are filled by the loops that follow.
                foreach (var group in currentClassRecordStatistics)
                {
                    // The lookup matches on team id alone, using a linear scan. When a team has
                    // several groups, the entry keeps the NAME and DEPARTMENT_ID of the first
                    // group seen. For example, groups (T, D1) with 3 rows and (T, D2) with 2 rows
                    // give one entry with all 5 and DEPARTMENT_ID D1.
                    var m = result.FirstOrDefault(i => i.group.id == group.Key.CLASS_TEAM_ID);
                    // A null result means this team id has no entry yet, so a full entry is
                    // created with zeroed blocks for the other three record sets.
                    if (m == null)
                    {
                        // The member order and names here must match the rebuild in the else
                        // branch and the entries built in the later loops. The later loops read
                        // these members by name through dynamic binding.
                        result.Add(new
                        {
                            group = new { NAME = group.Key.NAME, id = group.Key.CLASS_TEAM_ID, DEPARTMENT_ID = group.Key.DEPARTMENT_ID },
                            count = 0,
                            AccessCount = new
                            {
                                all = group.Count,
                                success = group.SuccessCount,
                                fail = group.FailCount,
                                overtimeSuccess = new
                                {
                                    over = group.OverSuccessCount,
                                    notover = group.NotOverSuccessCount,
                                },
                            },
                            WorkRemain = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                            TeamActivity = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                            PreShiftMeeting = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                        });
                    }
                    else
                    {
                        // Shift counts are added to the stored block, so several groups for one
                        // team add up. Anonymous types are read-only, so the entry is rebuilt and
                        // put back at the same index. Every entry must keep the same member names,
                        // because later loops read them through dynamic binding and a missing
                        // member throws at run time.
                        result[result.IndexOf(m)] = new
                        {
                            group = m.group,
                            count = m.count,
                            AccessCount = new
                            {
                                all = m.AccessCount.all + group.Count,
                                success = m.AccessCount.success + group.SuccessCount,
                                fail = m.AccessCount.fail + group.FailCount,
                                overtimeSuccess = new
                                {
                                    over = m.AccessCount.overtimeSuccess.over + group.OverSuccessCount,
                                    notover = m.AccessCount.overtimeSuccess.notover + group.NotOverSuccessCount,
                                },
                            },
                            WorkRemain = m.WorkRemain,
                            TeamActivity = m.TeamActivity,
                            PreShiftMeeting = m.PreShiftMeeting,
                        };
                    }
                }
                // The second loop fills WorkRemain from the change-shift statistics. Its team id
                // is matched against ids already stored from the class records.
                foreach (var group in changeShiftRecordStatistics)
                {
                    // For a team already created by the first loop, the match is found here, and
                    // its change-shift counts go into that same entry.
                    var m = result.FirstOrDefault(i => i.group.id == group.Key.TEAM_ID);
                    // A team with change-shift records but no class records in the range gets a
                    // new entry whose AccessCount is all zeros.
                    if (m == null)
                    {
                        // The new entry is added at the end of the list. The list order is
                        // therefore the order in which teams are first seen across the four loops,
                        // not sorted.
                        result.Add(new
                        {
                            group = new { NAME = group.Key.NAME, id = group.Key.TEAM_ID, DEPARTMENT_ID = group.Key.DEPARTMENT_ID },
                            count = 0,
                            AccessCount = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                            WorkRemain = new
                            {
                                all = group.Count,
                                success = group.SuccessCount,
                                fail = group.FailCount,
                                overtimeSuccess = new
                                {
                                    over = group.OverSuccessCount,
                                    notover = group.NotOverSuccessCount,
                                },
                            },
                            TeamActivity = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                            PreShiftMeeting = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                        });
                    }
                    else
                    {
                        // Only WorkRemain is rebuilt with summed values. The group, count and the
                        // other three blocks are carried over from the stored entry unchanged.
                        result[result.IndexOf(m)] = new
                        {
                            group = m.group,
                            count = m.count,
                            AccessCount = m.AccessCount,
                            WorkRemain = new
                            {
                                all = m.WorkRemain.all + group.Count,
                                success = m.WorkRemain.success + group.SuccessCount,
                                fail = m.WorkRemain.fail + group.FailCount,
                                overtimeSuccess = new
                                {
                                    over = m.WorkRemain.overtimeSuccess.over + group.OverSuccessCount,
                                    notover = m.WorkRemain.overtimeSuccess.notover + group.NotOverSuccessCount,
                                },
                            },
                            TeamActivity = m.TeamActivity,
                            PreShiftMeeting = m.PreShiftMeeting,
                        };
                    }
                }
                // The third loop fills TeamActivity from the activity statistics, using the same
                // find-or-create pattern keyed by team id.
                foreach (var group in teamActivityStatistics)
                {
                    // Matching by TEAM_ID combines activity counts with the class and change-shift
                    // counts already stored for the same team.
                    var m = result.FirstOrDefault(i => i.group.id == group.Key.TEAM_ID);
                    if (m == null)
                    {
                        // A team that appears only in team activities gets an entry with zeros in
                        // the other three blocks. Its NAME and DEPARTMENT_ID come from the
                        // activity navigation.
                        result.Add(new
                        {
                            group = new { NAME = group.Key.NAME, id = group.Key.TEAM_ID, DEPARTMENT_ID = group.Key.DEPARTMENT_ID },
                            count = 0,
                            AccessCount = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                            WorkRemain = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                            TeamActivity = new
                            {
                                all = group.Count,
                                success = group.SuccessCount,
                                fail = group.FailCount,
                                overtimeSuccess = new
                                {
                                    over = group.OverSuccessCount,
                                    notover = group.NotOverSuccessCount,
                                },
                            },
                            PreShiftMeeting = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                        });
                    }
                    else
                    {
                        // Only TeamActivity is summed. For example, a stored TeamActivity with all
                        // 2 and a group with Count 3 gives all 5.
                        result[result.IndexOf(m)] = new
                        {
                            group = m.group,
                            count = m.count,
                            AccessCount = m.AccessCount,
                            WorkRemain = m.WorkRemain,
                            TeamActivity = new
                            {
                                all = m.TeamActivity.all + group.Count,
                                success = m.TeamActivity.success + group.SuccessCount,
                                fail = m.TeamActivity.fail + group.FailCount,
                                overtimeSuccess = new
                                {
                                    over = m.TeamActivity.overtimeSuccess.over + group.OverSuccessCount,
                                    notover = m.TeamActivity.overtimeSuccess.notover + group.NotOverSuccessCount,
                                },
                            },
                            PreShiftMeeting = m.PreShiftMeeting,
                        };
                    }
                }
                // The last loop fills PreShiftMeeting from the meeting statistics, so after it
                // every entry holds all four blocks for its team.
                foreach (var group in preShiftMeetingRecordStatistics)
                {
                    // This uses the same team-id lookup as the earlier loops. Ids first added by
                    // any earlier loop are found here.
                    var m = result.FirstOrDefault(i => i.group.id == group.Key.TEAM_ID);
                    if (m == null)
                    {
                        // A team seen only in pre-shift meetings gets a new entry with zeroed
                        // AccessCount, WorkRemain and TeamActivity.
                        result.Add(new
                        {
                            group = new { NAME = group.Key.NAME, id = group.Key.TEAM_ID, DEPARTMENT_ID = group.Key.DEPARTMENT_ID },
                            count = 0,
                            AccessCount = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                            WorkRemain = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                            TeamActivity = new
                            {
                                all = 0,
                                success = 0,
                                fail = 0,
                                overtimeSuccess = new
                                {
                                    over = 0,
                                    notover = 0,
                                },
                            },
                            PreShiftMeeting = new
                            {
                                all = group.Count,
                                success = group.SuccessCount,
                                fail = group.FailCount,
                                overtimeSuccess = new
                                {
                                    over = group.OverSuccessCount,
                                    notover = group.NotOverSuccessCount,
                                },
                            }
                        });
                    }
                    else
                    {
                        // Only PreShiftMeeting is summed into the rebuilt entry. The other blocks
                        // are carried over as they are.
                        result[result.IndexOf(m)] = new
                        {
                            group = m.group,
                            count = m.count,
                            AccessCount = m.AccessCount,
                            WorkRemain = m.WorkRemain,
                            TeamActivity = m.TeamActivity,
                            PreShiftMeeting = new
                            {
                                all = m.PreShiftMeeting.all + group.Count,
                                success = m.PreShiftMeeting.success + group.SuccessCount,
                                fail = m.PreShiftMeeting.fail + group.FailCount,
                                overtimeSuccess = new
                                {
                                    over = m.PreShiftMeeting.overtimeSuccess.over + group.OverSuccessCount,
                                    notover = m.PreShiftMeeting.overtimeSuccess.notover + group.NotOverSuccessCount,
                                },
                            },
                        };
                    }
                }

                // The list goes out unsorted, in first-seen order. A team with no records of any
                // kind in the range does not appear at all.
                return Success(result);
            }

            catch (Exception ex)
            {
                // Only the exception message is returned. The stack trace and any inner exception
                // are dropped.
                return Error(ex.Message);
            }
        }
        #endregion

        #region 获取页面数据
        /// <summary>
        /// 获取当日风险等级及风险类型统计
        /// </summary>
        /// <returns></returns>
        [HttpPost("GetPPTestData")]
        [AllowAnonymous]
        public AjaxResult GetPPTestData()
        {
            // Any failure in the query or the grouping is turned into Error(ex.Message) by the
            // catch below.
            try
            {
                // Today's bounds are built as text from the server's local DateTime.Now and
                // converted back with Common.ConvertNullDateTime. WhereIF adds each condition only
                // when its bound is not null. The end bound is 23:59:59, so a row stamped later
                // within that last second falls outside the range.
                var start = Common.ConvertNullDateTime(System.DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
                var end = Common.ConvertNullDateTime(System.DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
                // ToList runs the date-filtered query first, so the projection, the Nav_Type.NAME
                // read and the ordering all run in memory. Sorting by EVALUATE_LEVEL here fixes
                // the order of both groupings below.
                var data = FMFacade.BaseConfigFacade.DbContext.Db.Queryable<T_HM_EVALUATE_RISK>()
                    .WhereIF(start != null, i => i.CREATE_TIME >= start)
                    .WhereIF(end != null, i => i.CREATE_TIME <= end)
                    .ToList()
                    .Select(i => new { i.EVALUATE_LEVEL, i.Nav_Type.NAME })
                    .OrderBy(i => i.EVALUATE_LEVEL)
                    .ToList();

                // Enumerable.GroupBy yields groups in the order their keys first appear. Because
                // data is already sorted by level, the level counts come out in ascending level
                // order.
                var group = data.GroupBy(m => new { m.EVALUATE_LEVEL })
                    .Select(it => new { it.Key.EVALUATE_LEVEL, Count = it.Count() })
                    .ToList();
                // Type names are grouped in the order they first appear in the level-sorted list.
                // Rows with a null name form a group of their own.
                var groupNAME = data.GroupBy(m => m.NAME)
                    .Select(it => new { NAME = it.Key, Count = it.Count() })
                    .ToList();
                // For example, rows with levels 1, 1, 2 and types A, B, A give RiskBaseData
                // [{count 2, level 1}, {count 1, level 2}] and RiskTypeBaseData [{A, 2}, {B, 1}].
                // RiskBaseData is a deferred projection, enumerated when the result is read.
                return Success(new { RiskBaseData = from it in @group select new { count = it.Count, level = it.EVALUATE_LEVEL }, RiskTypeBaseData = groupNAME });
            }
            catch (Exception ex)
            {
                // As in the first endpoint, the caller receives only the exception message.
                return Error(ex.Message);
            }
        }
        #endregion
    }
}
