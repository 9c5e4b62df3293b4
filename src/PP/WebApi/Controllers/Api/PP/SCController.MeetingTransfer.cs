/*
 * Moves the meetings of one batch of plan sets between stages. Each endpoint takes the batch key
 * from filter.PKID and loads the T_SC_MT_PLAN_SET rows whose BATCH_ID matches. It then prepares
 * the related rows in memory and passes them to the shared _serivce, whose result is written to
 * the business log. MeetingEndToOther marks the batch's meeting-end rows as ended.
 * OtherToMeetingBegin first fills in missing organizer or recorder users on the batch's meetings,
 * drawing them at random from department-based pools.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

using System.Linq.Expressions;

using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.SC;
using NORNEZA.MS.Domain.Enums;

using NORNEZA.WebApi.Models;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Infrastructure.Enums;
using NORNEZA.Utility;
using NORNEZA.BaseData.Services.FM;
using NORNEZA.MS.Services.SC;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 启停会
    /// </summary>
    public partial class SCController : AuthorizeApiController<T_SC_MT_PLAN_SET>
    {
        #region 结束会议

        /// <summary>
        /// 会议管理-结束会议
        /// </summary>
        /// <param name="filter">筛选条件</param>
        [HttpPost]
        [Route("MeetingEndToOther")]
        public JsonActionResult<bool> MeetingEndToOther([FromBody] KeywordFilter filter)
        {
            // The whole body runs as the delegate given to SafeExecute. Reaching the final return
            // yields true, and anything thrown before that leaves the outcome to SafeExecute.
            return SafeExecute(() =>
            {
                var dbContext = GetDbContext();

                // These are the batch's plan sets, read without tracking. An unknown batch key
                // gives an empty list, and every later Contains filter then matches nothing.
                var plan_sets = dbContext.GetDbSet<T_SC_MT_PLAN_SET>().AsNoTracking()
                    .Where(e => e.BATCH_ID == filter.PKID)
                    .ToList();


                // The IDs are turned into a list so that EF Core can translate the following
                // Contains call into an IN-style filter.
                var planSetIds = plan_sets.Select(e => e.ID).ToList();



                // Meeting-end rows are matched by their MEETING_ID against plan set IDs, not
                // meeting IDs. Unlike the plan set query, this one has no AsNoTracking.
                var meeting_ends = dbContext.GetDbSet<T_SC_MT_MEETING_END>().Where(e => planSetIds.Contains(e.MEETING_ID)).ToList();

                // This list therefore holds plan set IDs. Only meetings of plan sets that already
                // have a meeting-end row are loaded, so a plan set in the batch without one adds
                // no meetings.
                var meeting_end_ids = meeting_ends.Select(e => e.MEETING_ID).ToList();
                var meetings = dbContext.GetDbSet<T_SC_MT_MEETING>().Where(m => meeting_end_ids.Contains(m.PLAN_SET_ID)).ToList();



                // Each meeting-end row is ended in memory. Its run count goes up by one (a row at
                // 2 becomes 3), ISEND is set, and MODIFY_TIME takes the local server time. The
                // updated objects are what the service receives.
                meeting_ends.ForEach(e =>
                {
                    e.RUN_COUNT++;
                    e.ISEND = true;
                    e.MODIFY_TIME = DateTime.Now;
                });
                // The service gets the updated meeting ends together with the untracked plan sets
                // and the loaded meetings. It returns the BaseDataIDs and MeetingEnds that make up
                // the log entry.
                var businessData = _serivce.MeetingEndToOther(filter, meeting_ends, plan_sets, meetings);

                // 日志信息-业务表数据
                LogInfo.LogBusinessInfo(filter.PKID.ToString(), BusinessName, LogActionDic()[OperateType.FinishMeeting],
                    JsonProvider.Serialize(new
                    {
                        BaseDataIDs = businessData.BaseDataIDs,
                        MeetingEnds = businessData.MeetingEnds?.Select(x =>
                        {
                            // Only the ID, plan set, count and end-state fields of each logged
                            // meeting end are projected. The ?. on MeetingEnds gives null instead
                            // of throwing when the service returns no list, and the lazy Select
                            // runs during serialization.
                            return new
                            {
                                x.ID,
                                x.PLAN_SET_ID,
                                x.RUN_COUNT,
                                x.ISEND,
                                x.TOTAL_COUNT,
                                x.ACT_COUNT
                            };
                        })
                    }));

                // True is returned once the service and log calls return, however many rows were
                // found, so an empty batch also reports success.
                return true;
            }, 0);
        }

        #endregion

        #region 转待召开会议

        /// <summary>
        /// 会议管理-转待召开会议
        /// </summary>
        /// <param name="filter">筛选条件</param>
        [HttpPost]
        [Route("OtherToMeetingBegin")]
        public JsonActionResult<bool> OtherToMeetingBegin([FromBody] KeywordFilter filter)
        {
            // Meetings are loaded first, then their missing users are filled in, and only then are
            // they passed to the service. The service sees the assigned IDs on the same in-memory
            // objects, so this order has to stay.
            return SafeExecute(() =>
            {
                var dbContext = GetDbContext();

                // The plan sets are loaded as in MeetingEndToOther. Here they are only read, to
                // choose a branch, and then passed on unchanged.
                var plan_sets = dbContext.GetDbSet<T_SC_MT_PLAN_SET>().AsNoTracking()
                    .Where(e => e.BATCH_ID == filter.PKID)
                    .ToList();

                // The whole department table is loaded once. It is the candidate source for every
                // branch below except V120100270546, which queries its own pool.
                var departList = dbContext.GetDbSet<T_FM_DEPARTMENT>().ToList();

                // As in MeetingEndToOther, meetings are selected by PLAN_SET_ID among the batch's
                // plan sets. They are read without tracking, so the assignments below change
                // only these in-memory objects, which are then handed to the service.
                var planSetIds = plan_sets.Select(e => e.ID).ToList();
                var meetings = dbContext.GetDbSet<T_SC_MT_MEETING>().AsNoTracking()
                    .Where(e => planSetIds.Contains(e.PLAN_SET_ID))
                    .ToList();

                // For each plan set, its MEETINGTYPE and CREACTTYPE pair selects at most one
                // branch, and a pair not listed leaves the meetings untouched. Two plan sets with
                // the same CREACTTYPE run the same branch twice, but the second pass finds no
                // missing value and changes nothing.
                plan_sets.ForEach(e =>
                {
                    if (e.MEETINGTYPE == SCMEETINGTYPE.安全会)
                    {
                        //--日常安全会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270502)
                        {
                            // Inside this lambda, e is the meeting and shadows the plan set e of
                            // the enclosing ForEach. The selection covers meetings of every plan
                            // set in the batch with this CREACTTYPE, not only this plan set's. It
                            // is lazy, so Any and foreach each enumerate it again.
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270502);
                            // In organizer branches, one meeting without CREATER_ID is enough for
                            // every meeting of that CREACTTYPE to get a newly drawn organizer. The
                            // foreach runs over the whole selection, so organizers already set are
                            // overwritten as well.
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                // The candidate pool is the distinct USER_IDs of departments of
                                // type 1 or 2, or of type 0 with a non-zero DEPARTMENT_STATUS;
                                // departments without a USER_ID are skipped. For example, (user 7,
                                // type 1), (user 7, type 2), (user 9, type 0, status 0) and (user
                                // 12, type 0, status 1) give [7, 12], with Count 2.
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                // Nothing checks for an empty pool here. Indexing an empty list
                                // throws ArgumentOutOfRangeException, which leaves the lambda
                                // before the service is called.
                                foreach (var _entity in repairBuilder)
                                {
                                    // Each meeting draws on its own, so several meetings can get
                                    // the same user. The value RamdomHelper.Next returns for the
                                    // pool size is used directly as the list index.
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }

                        //--班前会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270504)
                        {
                            // This is the same organizer pattern and pool, for CREACTTYPE
                            // V120100270504.
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270504);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }

                        //-班后会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270506)
                        {
                            // This is the same organizer pattern and pool, for CREACTTYPE
                            // V120100270506.
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270506);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }

                        //500kv日常安全会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270510)
                        {
                            // The four voltage-level variants that follow (V120100270510,
                            // V120100270512, V120100270514, V120100270516) repeat the organizer
                            // pattern with only the CREACTTYPE changed.
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270510);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }
                        //110kv日常安全会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270512)
                        {
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270512);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }
                        //35kv日常安全会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270514)
                        {
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270514);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }
                        //10kv日常安全会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270516)
                        {
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270516);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }


                    }

                    // Recorder branches differ from organizer branches in two ways. Cancelled
                    // (ISCANCEL) and deleted (IS_DELETED) meetings are left out of the selection,
                    // and only meetings still lacking USER_ID_RECORDER are assigned, so recorders
                    // already set are kept.
                    if (e.MEETINGTYPE == SCMEETINGTYPE.值班会)
                    {
                        //--日常值班会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270518)
                        {
                            // As in the organizer branches, e here is the meeting, not the plan
                            // set.
                            var repairBuilder = meetings.Where(e => !e.ISCANCEL && !e.IS_DELETED && e.CREACTTYPE == CREACTTYPEEnum.V120100270518);
                            // The check runs on the filtered selection. Missing recorders on
                            // cancelled or deleted meetings alone do not start this branch.
                            if (repairBuilder.Any(x => !x.USER_ID_RECORDER.HasValue))
                            {
                                // The pool is the same as in the organizer branches. It is built
                                // only when at least one active meeting lacks a recorder.
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();

                                // Assigning USER_ID_RECORDER changes a property, not the meetings
                                // list, so the lazy Where can keep enumerating while each item it
                                // yields is updated.
                                foreach (var _entity in repairBuilder.Where(m => !m.USER_ID_RECORDER.HasValue))
                                {
                                    // Each recorder is drawn on its own from the pool, so two
                                    // meetings can share a recorder.
                                    _entity.USER_ID_RECORDER = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }
                        //--500kv日常值班会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270520)
                        {
                            // The voltage-level variants that follow repeat this filtered recorder
                            // pattern with only the CREACTTYPE changed.
                            var repairBuilder = meetings.Where(e => !e.ISCANCEL && !e.IS_DELETED && e.CREACTTYPE == CREACTTYPEEnum.V120100270520);
                            if (repairBuilder.Any(x => !x.USER_ID_RECORDER.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();

                                foreach (var _entity in repairBuilder.Where(m => !m.USER_ID_RECORDER.HasValue))
                                {
                                    _entity.USER_ID_RECORDER = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }
                        //110kv日常值班会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270522)
                        {
                            var repairBuilder = meetings.Where(e => !e.ISCANCEL && !e.IS_DELETED && e.CREACTTYPE == CREACTTYPEEnum.V120100270522);
                            if (repairBuilder.Any(x => !x.USER_ID_RECORDER.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();

                                foreach (var _entity in repairBuilder.Where(m => !m.USER_ID_RECORDER.HasValue))
                                {
                                    _entity.USER_ID_RECORDER = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }
                        //35kv日常值班会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270524)
                        {
                            var repairBuilder = meetings.Where(e => !e.ISCANCEL && !e.IS_DELETED && e.CREACTTYPE == CREACTTYPEEnum.V120100270524);
                            if (repairBuilder.Any(x => !x.USER_ID_RECORDER.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();

                                foreach (var _entity in repairBuilder.Where(m => !m.USER_ID_RECORDER.HasValue))
                                {
                                    _entity.USER_ID_RECORDER = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }
                        //10kv日常值班会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270526)
                        {
                            var repairBuilder = meetings.Where(e => !e.ISCANCEL && !e.IS_DELETED && e.CREACTTYPE == CREACTTYPEEnum.V120100270526);
                            if (repairBuilder.Any(x => !x.USER_ID_RECORDER.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();

                                foreach (var _entity in repairBuilder.Where(m => !m.USER_ID_RECORDER.HasValue))
                                {
                                    _entity.USER_ID_RECORDER = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }

                    }

                    // This meeting type uses both patterns. V120100270536 replaces organizers on
                    // all of its meetings, while V120100270544 and V120100270542 fill only missing
                    // recorders on meetings that are neither cancelled nor deleted.
                    if (e.MEETINGTYPE == SCMEETINGTYPE.送变电工地会)
                    {
                        //--送变电工地例会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270536)
                        {
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270536);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }

                        //--送变电工地（负责人）例会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270544)
                        {
                            // This is the recorder pattern, for CREACTTYPE V120100270544.
                            var repairBuilder = meetings.Where(e => !e.ISCANCEL && !e.IS_DELETED && e.CREACTTYPE == CREACTTYPEEnum.V120100270544);
                            if (repairBuilder.Any(x => !x.USER_ID_RECORDER.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();

                                foreach (var _entity in repairBuilder.Where(m => !m.USER_ID_RECORDER.HasValue))
                                {
                                    _entity.USER_ID_RECORDER = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }
                        //--送变电工地（安全员）例会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270542)
                        {
                            // This is the recorder pattern, for CREACTTYPE V120100270542.
                            var repairBuilder = meetings.Where(e => !e.ISCANCEL && !e.IS_DELETED && e.CREACTTYPE == CREACTTYPEEnum.V120100270542);
                            if (repairBuilder.Any(x => !x.USER_ID_RECORDER.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();

                                foreach (var _entity in repairBuilder.Where(m => !m.USER_ID_RECORDER.HasValue))
                                {
                                    _entity.USER_ID_RECORDER = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }


                    }

                    // All three location types here use the organizer pattern with the departList
                    // pool.
                    if (e.MEETINGTYPE == SCMEETINGTYPE.会议地点)
                    {
                        //--地点
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270530)
                        {
                            // Every meeting of this CREACTTYPE gets an organizer once any one of
                            // them lacks one.
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270530);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }
                        //--地点
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270532)
                        {
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270532);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }
                        //--地点
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270534)
                        {
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270534);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }



                    }

                    // Only V120100270546 builds its own pool. V120100270550 and V120100270552 use
                    // departList like the earlier organizer branches.
                    if (e.MEETINGTYPE == SCMEETINGTYPE.其他会议)
                    {
                        //--生产例会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270546)
                        {
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270546);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                // This candidate pool is queried live instead of taken from
                                // departList. It holds the heads of type 3 departments linked to
                                // production units. There is no Distinct here, so a head linked to
                                // two units appears twice and is twice as likely to be picked. When
                                // the pool is empty, the organizers are left as they are.
                                var departIds = dbContext.GetDbSet<T_FM_DEPARTMENT_PRODUCTION_UNIT>()
                                    .Include(e => e.Nav_Department)
                                    .Where(e => e.Nav_Department.DEPARTMENT_TYPE == 3 && e.Nav_Department.USER_ID != null)
                                    .Select(e => e.Nav_Department.USER_ID!.Value)
                                    .ToList();


                                // With a non-empty pool, every meeting of this type gets a new
                                // organizer, overwriting any already set, as in the other
                                // organizer branches.
                                foreach (var _entity in departIds.Any() ? repairBuilder : [])
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }

                        //--日常消缺例会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270550)
                        {
                            // This is the organizer pattern with the departList pool, for
                            // CREACTTYPE V120100270550.
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270550);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }

                        //--缺陷处理会
                        if (e.CREACTTYPE == CREACTTYPEEnum.V120100270552)
                        {
                            // This is the organizer pattern with the departList pool, for
                            // CREACTTYPE V120100270552.
                            var repairBuilder = meetings.Where(e => e.CREACTTYPE == CREACTTYPEEnum.V120100270552);
                            if (repairBuilder.Any(x => !x.CREATER_ID.HasValue))
                            {
                                var departIds = departList.Where(x => x.USER_ID.HasValue && (x.DEPARTMENT_TYPE == 1 || x.DEPARTMENT_TYPE == 2 || (x.DEPARTMENT_TYPE == 0 && x.DEPARTMENT_STATUS != 0)))
                                        .Select(x => x.USER_ID!.Value)
                                        .Distinct()
                                        .ToList();


                                foreach (var _entity in repairBuilder)
                                {
                                    _entity.CREATER_ID = departIds[RamdomHelper.Next(departIds.Count())];
                                }
                            }
                        }

                    }
                });

                // The plan sets go to the service untracked, and the meetings carry the users
                // assigned above. The result supplies BaseDataIDs and MeetingBegins for the log.
                var businessData = _serivce.OtherToMeetingBegin(filter, plan_sets, meetings);

                // 日志信息-业务表数据
                LogInfo.LogBusinessInfo(filter.PKID.ToString(), BusinessName, LogActionDic()[OperateType.WaitingMeetingM],
                    JsonProvider.Serialize(new
                    {
                        BaseDataIDs = businessData.BaseDataIDs,
                        MeetingBegins = businessData.MeetingBegins?.Select(x =>
                        {
                            // The logged projection keeps the type, attendance, end state, reason,
                            // recorder, organizer and time fields of each begin record. The ?. on
                            // MeetingBegins gives null rather than throwing when the service
                            // returns no list.
                            return new
                            {
                                x.ID,
                                x.PLAN_SET_ID,
                                x.TYPE,
                                x.IS_REAL_ATTEND,
                                x.IS_YXKQ,
                                x.ISEND,
                                x.UNATTEND_REASON,
                                x.USER_ID_RECORDER,
                                x.CREATER_ID,
                                x.CREATE_TIME,
                                x.MODIFY_TIME
                            };
                        })
                    }));

                // Success is reported once the service and log calls return, including for a batch
                // with no plan sets, where no branch runs.
                return true;
            }, 0);
        }
        #endregion
    }
}
