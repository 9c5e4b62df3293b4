/*
 * Rebuilds completion statistics for nine work-site forms and saves one T_BI_FORM_RUN_ANALYSIS row
 * per form for the organisation in the request. AddOperationMoudleInfo first loads each form's
 * records through one filter whose SelectField list is changed between queries. It then loads the
 * completed notification tasks that point at records of the last five forms, and the existing
 * analysis rows. Each form's block splits its records into two completed counts and a remainder,
 * turns the counts into two rounded percentage strings, and updates the matching row or creates
 * one. All nine rows are stamped with the current time and batch-saved inside UnifiedCommit, and
 * any exception is rethrown wrapped.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
#pragma warning disable CA1050 // 在命名空间中声明类型
    public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
#pragma warning restore CA1050 // 在命名空间中声明类型
    {
        /// <summary>
        /// 菜单运行情况统计
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("AddOperationMoudleInfo")]
        public JsonActionResult<bool> AddOperationMoudleInfo([FromBody] KeywordFilter filter)
        {
            // The whole computation runs as the lambda given to SafeExecute, with 0 as its second
            // argument. The lambda returns true only after the save step has run, because both
            // catch paths throw.
            return SafeExecute(() =>
            {
                // A null filter fails at the first use of filter.OrgId inside this try, and then
                // leaves through the catch below like any other error.
                try
                {
                    // sourceIds gathers the IDs of forms five to nine only. These are the forms
                    // whose IS_OVERTIME is set from completed notification tasks rather than read
                    // from an OVERTIME column, so the task list is matched against these IDs.
                    List<Guid> sourceIds = new List<Guid>();
                    // formAnalysis receives exactly one row per form, nine in all, because every
                    // if/else block below adds one row whichever branch runs.
                    List<T_BI_FORM_RUN_ANALYSIS> formAnalysis = new List<T_BI_FORM_RUN_ANALYSIS>();
                    // tempFilter is shared by all the form queries and its SelectField is
                    // overwritten between them, so each GetEntities call is given whatever list
                    // was set last. The list set here serves the first two forms, whose blocks
                    // count on SHIFT_STATUS and OVERTIME.
                    var tempFilter = new BaseFilter(filter.OrgId)
                    {
                        SelectField = new List<string>() { "ID", "SHIFT_STATUS", "OVERTIME" }
                    };
                    //岗位当班工作记录
                    var sourceDatas1 = GetEntities<T_FO_CURRENT_CLASS_RECORD>(t => true, tempFilter);
                    //岗位交接班记录
                    var sourceDatas2 = GetEntities<T_FO_CHANGE_SHIFT_RECORD>(t => true, tempFilter);
                    // Must stay before the team-activity query. That form's status column is
                    // TA_STATUS, and without this line the shift-record list set above would still
                    // be in force.
                    tempFilter.SelectField = new List<string>() { "ID", "TA_STATUS", "OVERTIME" };
                    //班组安全活动
                    var sourceDatas3 = GetEntities<T_FO_TEAM_ACTIVITY>(t => true, tempFilter);
                    // Switches to PRE_MEETING_STATUS for the pre-shift meeting query only; the
                    // next assignment replaces it before any other query runs.
                    tempFilter.SelectField = new List<string>() { "ID", "PRE_MEETING_STATUS", "OVERTIME" };
                    //班前会议记录
                    var sourceDatas4 = GetEntities<T_FO_PRE_SHIFT_MEETING_RECORD>(t => true, tempFilter);
                    // Forms five and six both use this list, and it asks for no OVERTIME field.
                    // Their overtime flag comes later from the task lookup, so only ID and
                    // FORM_STATUS are requested.
                    tempFilter.SelectField = new List<string>() { "ID", "FORM_STATUS" };
                    //作业现场管理--作业活动记录（一般作业）
                    var sourceDatas5 = GetEntities<T_FO_JOB_EVENT_RECORD>(t => true, tempFilter);
                    // The IDs are projected right after each load and appended to sourceIds, so
                    // sourceIds ends up holding the IDs of forms five to nine in load order. An ID
                    // present in two forms would simply appear twice.
                    var sourceDatasIds5 = sourceDatas5.Select(t => t.ID).ToList();
                    sourceIds.AddRange(sourceDatasIds5);
                    // Loaded with the same ID/FORM_STATUS list as form five, since nothing changes
                    // tempFilter in between.
                    var sourceDatas6 = GetEntities<T_FO_PRE_OPER_SCH>(t => true, tempFilter);
                    var sourceDatasIds6 = sourceDatas6.Select(t => t.ID).ToList();
                    sourceIds.AddRange(sourceDatasIds6);
                    // The work-ticket form is counted by IS_PUBLISH, not FORM_STATUS, so its query
                    // needs its own list.
                    tempFilter.SelectField = new List<string>() { "ID", "IS_PUBLISH" };
                    // Its IDs join sourceIds like the others, so work-ticket records can also be
                    // marked by completed tasks.
                    var sourceDatas7 = GetEntities<T_FO_CRUCIAL_LICENSE_JOB>(t => true, tempFilter);
                    var sourceDatasIds7 = sourceDatas7.Select(t => t.ID).ToList();
                    sourceIds.AddRange(sourceDatasIds7);
                    // Restores FORM_STATUS for forms eight and nine. Without this reset they would
                    // be queried with the IS_PUBLISH list set for the work-ticket form.
                    tempFilter.SelectField = new List<string>() { "ID", "FORM_STATUS" };
                    //作业现场管理--技术交底表
                    var sourceDatas8 = GetEntities<T_FO_TECH_DISCLOSURE_FROM>(t => true, tempFilter);
                    var sourceDatasIds8 = sourceDatas8.Select(t => t.ID).ToList();
                    sourceIds.AddRange(sourceDatasIds8);
                    //作业现场管理--作业活动记录（关键和许可作业）
                    var sourceDatas9 = GetEntities<T_FO_JOB_ACTIVITY_RECORD>(t => true, tempFilter);
                    var sourceDatasIds9 = sourceDatas9.Select(t => t.ID).ToList();
                    sourceIds.AddRange(sourceDatasIds9);
                    // Only SOURCE_DATA_ID is needed from the tasks, since they are used solely to
                    // see whether a form record has a completed task pointing at it.
                    tempFilter.SelectField = new List<string>() { "SOURCE_DATA_ID" };
                    // The predicate keeps only tasks whose NOTICE_STATUS equals 通知完成. Tasks in any
                    // other state never mark a record.
                    var taskDatas = GetEntities<NORNEZA.BaseData.Domain.Entities.T_FM_NOTIFICATION_TASK>(t => t.NOTICE_STATUS == (int)NORNEZA.BaseData.Domain.Enums.NOTICESTATUSENUM.通知完成, tempFilter);
                    // Completed tasks without a source id, and tasks pointing at forms outside the
                    // five lists, are dropped here, so the per-form lookups below only scan
                    // relevant rows.
                    taskDatas = taskDatas.Where(t => t.SOURCE_DATA_ID.HasValue && sourceIds.Contains(t.SOURCE_DATA_ID.Value)).ToList();
                    // Built with a new BaseFilter rather than tempFilter. This keeps the
                    // SOURCE_DATA_ID-only list set for the task query away from this query of the
                    // analysis rows, which are then updated and saved.
                    var formAnalysisData = GetEntities<T_BI_FORM_RUN_ANALYSIS>(t => true, new BaseFilter(filter.OrgId));
                    //岗位当班工作记录
                    if (sourceDatas1.Any())
                    {
                        // Shift-record block. FINISH_QTY counts confirmed records whose OVERTIME
                        // is 是, and OVER_FINISH_QTY counts confirmed records whose OVERTIME is 否.
                        // Records with any other SHIFT_STATUS land in UNFINISH_QTY, so the three
                        // counts always sum to TOTAL_QTY.
                        var totalQty = sourceDatas1.Count();//总计数量
                        var overTimeQty = sourceDatas1.Count(t => t.OVERTIME == FOISOVERTIME.是 && t.SHIFT_STATUS == (int)FOShiftStatusEnum.确认完成);//超时并超时确认数量
                        var overFinishQty = sourceDatas1.Count(t => t.OVERTIME == FOISOVERTIME.否 && t.SHIFT_STATUS == (int)FOShiftStatusEnum.确认完成);//超时后确认数量
                        // Example: 7 records, of which 3 are confirmed with 是 and 2 confirmed with
                        // 否, give 7 - 3 - 2 = 2 unfinished.
                        var unFinishQty = totalQty - overTimeQty - overFinishQty;//任务未完成数量
                        // Continuing the example, (3 + 2) / 7 * 100 = 71.43, which the "0" format
                        // rounds to "71%". The cast to double keeps the integer division from
                        // truncating to 0.
                        var finishRateValue = totalQty == 0 ? 0 : ((overTimeQty + overFinishQty) / (double)totalQty) * 100;//全部确认完成率
                        // Rates are stored as text with no decimals and a trailing percent sign.
                        // Readers of FINISH_RATE and NORMAL_FINISH_RATE therefore get a string
                        // such as "71%", not a number.
                        var finishRate = $"{finishRateValue.ToString("0")}%";//全部确认完成率
                        // Only the 是 count feeds this rate: 3 / 7 * 100 = 42.86, shown as "43%".
                        var nomalFinishValue = totalQty == 0 ? 0 : ((overTimeQty) / (double)totalQty) * 100;//按时确认完成率
                        var nomalFinishRate = $"{nomalFinishValue.ToString("0")}%";//按时确认完成率
                        // Rows are found by MOUDLE_NAME and FORM_NAME alone. If several rows
                        // match, only the first is updated and the rest keep their old figures.
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "岗位当班工作记录");
                        if (finishRateModel == null)
                        {
                            // A new row gets the fixed NUM 30 and the request's OrgId. An existing
                            // row keeps whatever NUM and ORG_ID it already had.
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "岗位当班工作记录", NUM = 30, ORG_ID = filter.OrgId };
                        }
                        // All six figures are overwritten, so nothing from the previous run
                        // survives on a reused row.
                        finishRateModel.TOTAL_QTY = totalQty;
                        finishRateModel.FINISH_QTY = overTimeQty;
                        finishRateModel.OVER_FINISH_QTY = overFinishQty;
                        finishRateModel.UNFINISH_QTY = unFinishQty;
                        finishRateModel.FINISH_RATE = finishRate;
                        finishRateModel.NORMAL_FINISH_RATE = nomalFinishRate;
                        // The row is added whether it was found or created. Reused rows are the
                        // same instances held in formAnalysisData, so they are saved as updates of
                        // those rows.
                        formAnalysis.Add(finishRateModel);
                    }
                    else
                    {
                        // With no records, the row is still found or created and written with zero
                        // counts and "0%". An earlier non-zero result is replaced rather than left
                        // in place.
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "岗位当班工作记录");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "岗位当班工作记录", NUM = 30, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = 0;
                        finishRateModel.FINISH_QTY = 0;
                        finishRateModel.OVER_FINISH_QTY = 0;
                        finishRateModel.UNFINISH_QTY =0;
                        finishRateModel.FINISH_RATE = $"0%";//全部确认完成率
                        finishRateModel.NORMAL_FINISH_RATE = "0%";//按时确认完成率
                        formAnalysis.Add(finishRateModel);
                    }
                    //岗位交接班记录
                    if (sourceDatas2.Any())
                    {
                        // Same scheme as the shift record, with 已交接班 as the completed status; new
                        // rows get NUM 31.
                        var totalQty = sourceDatas2.Count();//总计数量
                        var overTimeQty = sourceDatas2.Count(t => t.OVERTIME == FOISOVERTIME.是 && t.SHIFT_STATUS == (int)FOShiftStatusEnum.已交接班);//超时并超时确认数量
                        var overFinishQty = sourceDatas2.Count(t => t.OVERTIME == FOISOVERTIME.否 && t.SHIFT_STATUS == (int)FOShiftStatusEnum.已交接班);//超时后确认数量
                        var unFinishQty = totalQty - overTimeQty - overFinishQty;//任务未完成数量
                        var finishRateValue = totalQty == 0 ? 0 : ((overTimeQty + overFinishQty) / (double)totalQty) * 100;//全部确认完成率
                        var finishRate = $"{finishRateValue.ToString("0")}%";//全部确认完成率
                        var nomalFinishValue = totalQty == 0 ? 0 : ((overTimeQty) / (double)totalQty) * 100;//按时确认完成率
                        var nomalFinishRate = $"{nomalFinishValue.ToString("0")}%";//按时确认完成率
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "岗位交接班记录");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "岗位交接班记录", NUM = 31, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = totalQty;
                        finishRateModel.FINISH_QTY = overTimeQty;
                        finishRateModel.OVER_FINISH_QTY = overFinishQty;
                        finishRateModel.UNFINISH_QTY = unFinishQty;
                        finishRateModel.FINISH_RATE = finishRate;
                        finishRateModel.NORMAL_FINISH_RATE = nomalFinishRate;
                        formAnalysis.Add(finishRateModel);
                    }else
                    {
                        // The empty case zeroes the handover row the same way, keeping the count
                        // of rows in formAnalysis at one per form.
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "岗位交接班记录");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "岗位交接班记录", NUM = 31, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = 0;
                        finishRateModel.FINISH_QTY = 0;
                        finishRateModel.OVER_FINISH_QTY = 0;
                        finishRateModel.UNFINISH_QTY = 0;
                        finishRateModel.FINISH_RATE = $"0%";//全部确认完成率
                        finishRateModel.NORMAL_FINISH_RATE = "0%";//按时确认完成率
                        formAnalysis.Add(finishRateModel);
                    }
                    //班组安全活动
                    if (sourceDatas3.Any())
                    {
                        // Team activity counts completion by TA_STATUS equal to 已完成, split by
                        // OVERTIME as above; new rows get NUM 32.
                        var totalQty = sourceDatas3.Count();
                        var overTimeQty = sourceDatas3.Count(t => t.OVERTIME == FOISOVERTIME.是 && t.TA_STATUS == (int)FOTaStatusEnum.已完成);
                        var overFinishQty = sourceDatas3.Count(t => t.OVERTIME == FOISOVERTIME.否 && t.TA_STATUS == (int)FOTaStatusEnum.已完成);
                        var unFinishQty =totalQty - overTimeQty - overFinishQty;
                        var finishRateValue = totalQty == 0 ? 0 : ((overTimeQty + overFinishQty) / (double)totalQty) * 100;
                        var finishRate = $"{finishRateValue.ToString("0")}%";
                        var nomalFinishValue = totalQty == 0 ? 0 : (overTimeQty / (double)totalQty) * 100;
                        var nomalFinishRate = $"{nomalFinishValue.ToString("0")}%";
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "班组安全活动");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "班组安全活动", NUM = 32, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = totalQty;
                        finishRateModel.FINISH_QTY = overTimeQty;
                        finishRateModel.OVER_FINISH_QTY = overFinishQty;
                        finishRateModel.UNFINISH_QTY = unFinishQty;
                        finishRateModel.FINISH_RATE = finishRate;
                        finishRateModel.NORMAL_FINISH_RATE = nomalFinishRate;
                        formAnalysis.Add(finishRateModel);
                    }
                    else
                    {
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "班组安全活动");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "班组安全活动", NUM = 32, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = 0;
                        finishRateModel.FINISH_QTY = 0;
                        finishRateModel.OVER_FINISH_QTY = 0;
                        finishRateModel.UNFINISH_QTY = 0;
                        finishRateModel.FINISH_RATE = $"0%";//全部确认完成率
                        finishRateModel.NORMAL_FINISH_RATE = "0%";//按时确认完成率
                        formAnalysis.Add(finishRateModel);
                    }
                    //班前会议记录
                    if (sourceDatas4.Any())
                    {
                        // Pre-shift meetings count as complete only when PRE_MEETING_STATUS is
                        // 五步均已完成. That field is compared as the enum itself, without an int cast;
                        // new rows get NUM 33.
                        var totalQty = sourceDatas4.Count();
                        var overTimeQty = sourceDatas4.Count(t => t.OVERTIME == FOISOVERTIME.是 && t.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.五步均已完成);
                        var overFinishQty = sourceDatas4.Count(t => t.OVERTIME == FOISOVERTIME.否 && t.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.五步均已完成);
                        var unFinishQty = totalQty-overTimeQty-overFinishQty;
                        var finishRateValue = totalQty == 0 ? 0 : ((overTimeQty + overFinishQty) / (double)totalQty) * 100;
                        var finishRate = $"{finishRateValue.ToString("0")}%";
                        var nomalFinishValue = totalQty == 0 ? 0 : (overTimeQty / (double)totalQty) * 100;
                        var nomalFinishRate = $"{nomalFinishValue.ToString("0")}%";
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "班前会议记录");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "班前会议记录", NUM = 33, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = totalQty;
                        finishRateModel.FINISH_QTY = overTimeQty;
                        finishRateModel.OVER_FINISH_QTY = overFinishQty;
                        finishRateModel.UNFINISH_QTY = unFinishQty;
                        finishRateModel.FINISH_RATE = finishRate;
                        finishRateModel.NORMAL_FINISH_RATE = nomalFinishRate;
                        formAnalysis.Add(finishRateModel);
                    }
                    else
                    {
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "班前会议记录");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "班前会议记录", NUM = 33, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = 0;
                        finishRateModel.FINISH_QTY = 0;
                        finishRateModel.OVER_FINISH_QTY = 0;
                        finishRateModel.UNFINISH_QTY = 0;
                        finishRateModel.FINISH_RATE = $"0%";//全部确认完成率
                        finishRateModel.NORMAL_FINISH_RATE = "0%";//按时确认完成率
                        formAnalysis.Add(finishRateModel);
                    }
                    //作业现场管理--作业活动记录（一般作业）
                    if (sourceDatas5.Any())
                    {
                        // For forms five to nine, each loaded record's IS_OVERTIME is overwritten
                        // in memory: 1 when some completed task in taskDatas has this record's ID
                        // as SOURCE_DATA_ID, else 0. Each lookup scans taskDatas linearly, which
                        // is why that list was narrowed earlier.
                        foreach (var item in sourceDatas5)
                        {
                            // Because taskDatas already holds only tasks with a SOURCE_DATA_ID
                            // value, this nullable comparison is true only for a real match.
                            var taskData = taskDatas.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (taskData == null) item.IS_OVERTIME = 0; else item.IS_OVERTIME = 1;
                        }
                        // Approved records (FORM_STATUS 审批完成) without a completed task go to
                        // FINISH_QTY, and approved ones with a task go to OVER_FINISH_QTY.
                        // Example: 10 records, 6 approved of which 2 have a task, give 4, 2 and 4
                        // unfinished. That yields "60%" overall and "40%" normal.
                        var totalQty = sourceDatas5.Count();
                        var overTimeQty = sourceDatas5.Count(t => t.IS_OVERTIME == 0 && t.FORM_STATUS == (int)NORNEZA.BaseData.Domain.Enums.APPROVEMENTSTATUSENUM.审批完成);
                        var overFinishQty = sourceDatas5.Count(t => t.IS_OVERTIME == 1 && t.FORM_STATUS == (int)NORNEZA.BaseData.Domain.Enums.APPROVEMENTSTATUSENUM.审批完成);
                        var unFinishQty = totalQty - overTimeQty - overFinishQty;
                        var finishRateValue = totalQty == 0 ? 0 : ((overTimeQty + overFinishQty) / (double)totalQty) * 100;
                        var finishRate = $"{finishRateValue.ToString("0")}%";
                        // Only approved records without a completed task count toward this rate.
                        var nomalFinishValue = totalQty == 0 ? 0 : (overTimeQty / (double)totalQty) * 100;
                        var nomalFinishRate = $"{nomalFinishValue.ToString("0")}%";
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "作业活动记录（一般作业）");
                        if (finishRateModel == null)
                        {
                            // New rows for this form get NUM 34. This literal and the one in the
                            // lookup above must stay identical, full-width brackets included; if
                            // they differ, the lookup never finds the created row and each run
                            // adds another.
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "作业活动记录（一般作业）", NUM = 34, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = totalQty;
                        finishRateModel.FINISH_QTY = overTimeQty;
                        finishRateModel.OVER_FINISH_QTY = overFinishQty;
                        finishRateModel.UNFINISH_QTY = unFinishQty;
                        finishRateModel.FINISH_RATE = finishRate;
                        finishRateModel.NORMAL_FINISH_RATE = nomalFinishRate;
                        formAnalysis.Add(finishRateModel);
                    }
                    else
                    {
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "作业活动记录（一般作业）");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "作业活动记录（一般作业）", NUM = 34, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY =0;
                        finishRateModel.FINISH_QTY = 0;
                        finishRateModel.OVER_FINISH_QTY = 0;
                        finishRateModel.UNFINISH_QTY = 0;
                        finishRateModel.FINISH_RATE = $"0%";//全部确认完成率
                        finishRateModel.NORMAL_FINISH_RATE = "0%";//按时确认完成率
                        formAnalysis.Add(finishRateModel);
                    }
                    //作业方案讨论记录
                    if (sourceDatas6.Any())
                    {
                        // Discussion records are marked from taskDatas the same way before
                        // counting; new rows get NUM 35.
                        foreach (var item in sourceDatas6)
                        {
                            var taskData = taskDatas.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (taskData == null) item.IS_OVERTIME = 0; else item.IS_OVERTIME = 1;
                        }
                        var totalQty = sourceDatas6.Count();
                        var overTimeQty = sourceDatas6.Count(t => t.IS_OVERTIME == 0 && t.FORM_STATUS == (int)NORNEZA.BaseData.Domain.Enums.APPROVEMENTSTATUSENUM.审批完成);
                        var overFinishQty = sourceDatas6.Count(t => t.IS_OVERTIME == 1 && t.FORM_STATUS == (int)NORNEZA.BaseData.Domain.Enums.APPROVEMENTSTATUSENUM.审批完成);
                        var unFinishQty = totalQty - overTimeQty - overFinishQty;
                        var finishRateValue = totalQty == 0 ? 0 : ((overTimeQty + overFinishQty) / (double)totalQty) * 100;
                        var finishRate = $"{finishRateValue.ToString("0")}%";
                        var nomalFinishValue = totalQty == 0 ? 0 : (overTimeQty / (double)totalQty) * 100;
                        var nomalFinishRate = $"{nomalFinishValue.ToString("0")}%";
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "作业方案讨论记录");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "作业方案讨论记录", NUM = 35, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = totalQty;
                        finishRateModel.FINISH_QTY = overTimeQty;
                        finishRateModel.OVER_FINISH_QTY = overFinishQty;
                        finishRateModel.UNFINISH_QTY = unFinishQty;
                        finishRateModel.FINISH_RATE = finishRate;
                        finishRateModel.NORMAL_FINISH_RATE = nomalFinishRate;
                        formAnalysis.Add(finishRateModel);
                    }
                    else
                    {
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "作业方案讨论记录");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "作业方案讨论记录", NUM = 35, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = 0;
                        finishRateModel.FINISH_QTY = 0;
                        finishRateModel.OVER_FINISH_QTY = 0;
                        finishRateModel.UNFINISH_QTY = 0;
                        finishRateModel.FINISH_RATE = $"0%";//全部确认完成率
                        finishRateModel.NORMAL_FINISH_RATE = "0%";//按时确认完成率
                        formAnalysis.Add(finishRateModel);
                    }
                    //关键作业/许可作业工作票
                    if (sourceDatas7.Any())
                    {
                        // Work tickets use the same task marking, but their completed state is
                        // IS_PUBLISH equal to 已发布, the column fetched by the list set before their
                        // query.
                        foreach (var item in sourceDatas7)
                        {
                            var taskData = taskDatas.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (taskData == null) item.IS_OVERTIME = 0; else item.IS_OVERTIME = 1;
                        }
                        var totalQty = sourceDatas7.Count();
                        var overTimeQty = sourceDatas7.Count(t => t.IS_OVERTIME == 0 && t.IS_PUBLISH == (int)PublishEnum.已发布);
                        var overFinishQty = sourceDatas7.Count(t => t.IS_OVERTIME == 1 && t.IS_PUBLISH == (int)PublishEnum.已发布);
                        var unFinishQty = totalQty - overTimeQty - overFinishQty;
                        var finishRateValue = totalQty == 0 ? 0 : ((overTimeQty + overFinishQty) / (double)totalQty) * 100;
                        var finishRate = $"{finishRateValue.ToString("0")}%";
                        var nomalFinishValue = totalQty == 0 ? 0 : (overTimeQty / (double)totalQty) * 100;
                        var nomalFinishRate = $"{nomalFinishValue.ToString("0")}%";
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "关键作业/许可作业工作票");
                        if (finishRateModel == null)
                        {
                            // NUM 36 is used for a new work-ticket row. The '/' in the form name
                            // is part of the match key.
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "关键作业/许可作业工作票", NUM = 36, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = totalQty;
                        finishRateModel.FINISH_QTY = overTimeQty;
                        finishRateModel.OVER_FINISH_QTY = overFinishQty;
                        finishRateModel.UNFINISH_QTY = unFinishQty;
                        finishRateModel.FINISH_RATE = finishRate;
                        finishRateModel.NORMAL_FINISH_RATE = nomalFinishRate;
                        formAnalysis.Add(finishRateModel);
                    }
                    else
                    { 
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "关键作业/许可作业工作票");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "关键作业/许可作业工作票", NUM = 36, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = 0;
                        finishRateModel.FINISH_QTY = 0;
                        finishRateModel.OVER_FINISH_QTY = 0;
                        finishRateModel.UNFINISH_QTY = 0;
                        finishRateModel.FINISH_RATE = $"0%";//全部确认完成率
                        finishRateModel.NORMAL_FINISH_RATE = "0%";//按时确认完成率
                        formAnalysis.Add(finishRateModel);
                    }
                    //技术交底表
                    if (sourceDatas8.Any())
                    {
                        // Technical disclosure records follow the form-five scheme with
                        // FORM_STATUS 审批完成; new rows get NUM 37.
                        foreach (var item in sourceDatas8)
                        {
                            var taskData = taskDatas.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (taskData == null) item.IS_OVERTIME = 0; else item.IS_OVERTIME = 1;
                        }
                        var totalQty = sourceDatas8.Count();
                        var overTimeQty = sourceDatas8.Count(t => t.IS_OVERTIME == 0 && t.FORM_STATUS == (int)NORNEZA.BaseData.Domain.Enums.APPROVEMENTSTATUSENUM.审批完成);
                        var overFinishQty = sourceDatas8.Count(t => t.IS_OVERTIME == 1 && t.FORM_STATUS == (int)NORNEZA.BaseData.Domain.Enums.APPROVEMENTSTATUSENUM.审批完成);
                        var unFinishQty = totalQty - overTimeQty - overFinishQty;
                        var finishRateValue = totalQty == 0 ? 0 : ((overTimeQty + overFinishQty) / (double)totalQty) * 100;
                        var finishRate = $"{finishRateValue.ToString("0")}%";
                        var nomalFinishValue = totalQty == 0 ? 0 : (overTimeQty / (double)totalQty) * 100;
                        var nomalFinishRate = $"{nomalFinishValue.ToString("0")}%";
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "技术交底表");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "技术交底表", NUM = 37, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = totalQty;
                        finishRateModel.FINISH_QTY = overTimeQty;
                        finishRateModel.OVER_FINISH_QTY = overFinishQty;
                        finishRateModel.UNFINISH_QTY = unFinishQty;
                        finishRateModel.FINISH_RATE = finishRate;
                        finishRateModel.NORMAL_FINISH_RATE = nomalFinishRate;
                        formAnalysis.Add(finishRateModel);
                    }
                    else
                    {
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "技术交底表");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "技术交底表", NUM = 37, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = 0;
                        finishRateModel.FINISH_QTY = 0;
                        finishRateModel.OVER_FINISH_QTY = 0;
                        finishRateModel.UNFINISH_QTY = 0;
                        finishRateModel.FINISH_RATE = $"0%";//全部确认完成率
                        finishRateModel.NORMAL_FINISH_RATE = "0%";//按时确认完成率
                        formAnalysis.Add(finishRateModel);
                    }
                    //作业活动记录（关键和许可作业）
                    if (sourceDatas9.Any())
                    {
                        // Last form, with the same marking and counting. New rows get NUM 38,
                        // completing the nine rows collected for saving.
                        foreach (var item in sourceDatas9)
                        {
                            var taskData = taskDatas.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (taskData == null) item.IS_OVERTIME = 0; else item.IS_OVERTIME = 1;
                        }
                        var totalQty = sourceDatas9.Count();
                        var overTimeQty = sourceDatas9.Count(t => t.IS_OVERTIME == 0 && t.FORM_STATUS == (int)NORNEZA.BaseData.Domain.Enums.APPROVEMENTSTATUSENUM.审批完成);
                        var overFinishQty = sourceDatas9.Count(t => t.IS_OVERTIME == 1 && t.FORM_STATUS == (int)NORNEZA.BaseData.Domain.Enums.APPROVEMENTSTATUSENUM.审批完成);
                        var unFinishQty = totalQty - overTimeQty - overFinishQty;
                        var finishRateValue = totalQty == 0 ? 0 : ((overTimeQty + overFinishQty) / (double)totalQty) * 100;
                        var finishRate = $"{finishRateValue.ToString("0")}%";
                        var nomalFinishValue = totalQty == 0 ? 0 : (overTimeQty / (double)totalQty) * 100;
                        var nomalFinishRate = $"{nomalFinishValue.ToString("0")}%";
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "作业活动记录（关键和许可作业）");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "作业活动记录（关键和许可作业）", NUM = 38, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = totalQty;
                        finishRateModel.FINISH_QTY = overTimeQty;
                        finishRateModel.OVER_FINISH_QTY = overFinishQty;
                        finishRateModel.UNFINISH_QTY = unFinishQty;
                        finishRateModel.FINISH_RATE = finishRate;
                        finishRateModel.NORMAL_FINISH_RATE = nomalFinishRate;
                        formAnalysis.Add(finishRateModel);
                    }
                    else
                    {
                        var finishRateModel = formAnalysisData.FirstOrDefault(t => t.MOUDLE_NAME == "作业现场管理" && t.FORM_NAME == "作业活动记录（关键和许可作业）");
                        if (finishRateModel == null)
                        {
                            finishRateModel = new T_BI_FORM_RUN_ANALYSIS() { MOUDLE_NAME = "作业现场管理", FORM_NAME = "作业活动记录（关键和许可作业）", NUM = 38, ORG_ID = filter.OrgId };
                        }
                        finishRateModel.TOTAL_QTY = 0;
                        finishRateModel.FINISH_QTY = 0;
                        finishRateModel.OVER_FINISH_QTY = 0;
                        finishRateModel.UNFINISH_QTY = 0;
                        finishRateModel.FINISH_RATE = $"0%";//全部确认完成率
                        finishRateModel.NORMAL_FINISH_RATE = "0%";//按时确认完成率
                        formAnalysis.Add(finishRateModel);
                    }
                    // Stamping and saving are passed together as one delegate to UnifiedCommit,
                    // and only after all nine rows are built. No row is handed to the save call
                    // while the counts are still being computed.
                    UnifiedCommit(() =>
                    {
                        // DateTime.Now is local time and is read once per row, so the nine
                        // ANALYSIS_DATE values can differ by a few ticks.
                        formAnalysis.ForEach(t => t.ANALYSIS_DATE = DateTime.Now);
                        // Reused and new rows go through this one batch call. With the nine blocks
                        // above, the list reaching here holds nine rows.
                        if (formAnalysis != null && formAnalysis.Any()) BantchSaveEntityNoCommit(formAnalysis);
                    });
                }
                catch (Exception ex)
                {
                    // The original exception is rethrown as the inner exception of one that carries
                    // its message; the request path is added only when there is no stack trace.
                    if (!string.IsNullOrEmpty(ex.StackTrace)) throw new Exception("错误日志：[Message]" + ex.Message, ex);
                    // Here the original exception is not attached, so only its message text is
                    // kept.
                    throw new Exception($"【{HttpContext.Request.Path}】错误日志：[Message]" + ex.Message);
                }
                // Reached only when nothing threw; this true is what the lambda returns to
                // SafeExecute.
                return true;
            }, 0);
        }
    }
}
