/*
 * Maintenance endpoints on the BI analysis controller that rework notification tasks and purge or
 * rebuild BI tables, each taking an organisation-scoped filter in the POST body. Every action
 * follows the same path: SafeExecute wraps the body, GetEntities loads rows, they are changed or
 * built in memory, and all writes go through NoCommit batch calls inside one UnifiedCommit
 * callback, so a request's saves and deletes are handed over together. Errors are caught and
 * rethrown with a prefixed message. The notice types 7 and 8 that UpdateNoticeType assigns are
 * among those UpdateTaskTable skips. AddNoticeTask and AddNoticeTaskNew run the same body.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
    {
        [HttpPost]
        [Route("UpdateTaskTable")]
        public JsonActionResult<bool> UpdateTaskTable([FromBody] KeywordPageFilter pageFilter)
        {
            // Fills TABLE_NAME on notification tasks that lack one, by matching their
            // SOURCE_FORMCODE to a form code. By default the window runs from midnight at the
            // start of yesterday to now: a call at 10:30 covers yesterday from 00:00 through today
            // at 10:30, both bounds inclusive.
            return SafeExecute(() =>
            {
                List<string> noNames;
                try
                {
                    DateTime dt = DateTime.Now;
                    DateTime startTime = dt.AddDays(-1).Date;
                    // Parameter1 replaces the window with "start|end". A value without "|" or with
                    // nothing after it throws. Parts beyond the second are ignored, and an empty
                    // or unparsable start makes DateTime.Parse throw. A bare date parses as
                    // midnight, so an end given as a date alone excludes that day's tasks after
                    // 00:00.
                    if (!string.IsNullOrEmpty(pageFilter.Parameter1))
                    {
                        if (!pageFilter.Parameter1.Contains("|"))
                        {
                            throw new Exception("必须传入开始日期和结束日期，以|符号分隔");
                        }
                        var times = pageFilter.Parameter1.Split("|");
                        if (times[1].Length == 0)
                        {
                            throw new Exception("必须传入开始日期和结束日期，以|符号分隔");
                        }
                        startTime = DateTime.Parse(times[0]);
                        dt = DateTime.Parse(times[1]);
                    }                    
                    // Only forms that have a table name can supply one; their codes are the lookup
                    // keys used in the loop below.
                    var formInfos = GetEntities<T_PF_FORM>(t => t.TABLE_NAME != null, new BaseFilter(pageFilter.OrgId)).ToList();
                    noNames = formInfos.Select(t => t.CODE).Distinct().ToList();
                    // Besides the excluded form codes and notice types, only tasks whose
                    // TABLE_NAME is still null are loaded. Tasks that are already filled are not
                    // touched again on later runs.
                    var taskInfos = GetEntities<T_FM_NOTIFICATION_TASK>(t => t.CREATE_TIME >= startTime && t.CREATE_TIME <= dt && t.SOURCE_FORMCODE != "PF135" && t.SOURCE_FORMCODE != "PF119" && t.NOTICE_TYPE != 7 && t.NOTICE_TYPE != 8 && t.NOTICE_TYPE != 2 && t.SOURCE_FORMCODE != null && t.TABLE_NAME == null, new BaseFilter(pageFilter.OrgId)).ToList();
                    taskInfos.ForEach(t =>
                    {
                        // For a print variant, only the text before the first underscore is looked
                        // up, so "PF042_SHOWPRINT" is matched against form "PF042". A code with an
                        // underscore before the suffix is cut at that earlier underscore.
                        if (t.SOURCE_FORMCODE.Contains("_SHOWPRINT"))
                        {
                            T_PF_FORM info = formInfos.FirstOrDefault(m => m.CODE == t.SOURCE_FORMCODE.Split('_')[0]);
                            // FirstOrDefault takes the first form when several share a code. A
                            // task with no matching form keeps a null TABLE_NAME, so the next run
                            // selects it again.
                            if (info != null) t.TABLE_NAME = info.TABLE_NAME;
                        }
                        else
                        {
                            T_PF_FORM info = formInfos.FirstOrDefault(m => m.CODE == t.SOURCE_FORMCODE);
                            if (info != null) t.TABLE_NAME = info.TABLE_NAME;
                        }
                    });

                    // Every loaded task is saved, including those whose TABLE_NAME stayed null.
                    UnifiedCommit(() =>
                    {
                        if (taskInfos != null && taskInfos.Any()) BantchSaveEntityNoCommit(taskInfos);
                    });
                }
                catch (Exception err)
                {
                    // The original exception is rethrown as the inner exception of one that carries
                    // its message; the request path is added only when there is no stack trace.
                    if (!string.IsNullOrEmpty(err.StackTrace))
                        throw new Exception("错误日志：[Message]" + err.Message, err);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + err.Message);
                }
                // Reached only when the body finishes; any exception leaves through the catch and
                // then SafeExecute.
                return true;
            });
        }

        [HttpPost]
        [Route("UpdateNoticeType")]
        public JsonActionResult<bool> UpdateNoticeType([FromBody] KeywordPageFilter pageFilter)
        {
            // Reclassifies the tasks created since midnight seven days ago that come from PF135 or
            // PF119 or whose title contains the given text, setting NOTICE_TYPE to 7 or 8.
            return SafeExecute(() =>
            {
                try
                {
                    DateTime dt = DateTime.Now;
                    DateTime week = dt.AddDays(-7).Date;
                    var taskInfos = GetEntities<T_FM_NOTIFICATION_TASK>(t => t.CREATE_TIME >= week && (t.SOURCE_FORMCODE == "PF135" || t.SOURCE_FORMCODE == "PF119" || t.NOTICE_TITLE.Contains("审核")), new BaseFilter(pageFilter.OrgId)).ToList();
                    if (taskInfos.Any())
                    {
                        taskInfos.ForEach(t =>
                        {
                            // Order matters: a PF135 task whose title also contains the text gets
                            // 7 here and is then overwritten with 8 by the third rule. A PF119
                            // task ends with 8 either way.
                            if (t.SOURCE_FORMCODE == "PF135") t.NOTICE_TYPE = 7;
                            if (t.SOURCE_FORMCODE == "PF119") t.NOTICE_TYPE = 8;
                            if (t.SOURCE_FORMCODE != "PF119" && t.NOTICE_TITLE.Contains("审核")) t.NOTICE_TYPE = 8;
                        });
                    }                    
                    // All selected tasks are saved, even those whose type was already the value
                    // assigned.
                    UnifiedCommit(() =>
                    {
                        if (taskInfos != null && taskInfos.Any()) BantchSaveEntityNoCommit(taskInfos);
                    });
                }
                catch (Exception err)
                {
                    if (!string.IsNullOrEmpty(err.StackTrace))
                        throw new Exception("错误日志：[Message]" + err.Message, err);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + err.Message);
                }
                return true;
            });
        }
        [HttpPost]
        [Route("AddNoticeTask")]
        public JsonActionResult<bool> AddNoticeTask([FromBody] KeywordPageFilter pageFilter)
        {
            // Rolls up the last hour's notices: one new summary task per title and recipient, with
            // every source notice marked completed, and both sets saved in one commit. Unlike the
            // methods above, pageFilter itself is passed to GetEntities, not a BaseFilter built
            // from OrgId.
            return SafeExecute(() =>
            {
                try
                {
                    DateTime dt = DateTime.Now;
                    DateTime endTime = dt;

                    // The notices considered are those with a notice time from one hour before now
                    // up to, but not including, now.
                    DateTime starttime = dt.AddHours(-1);

                    var noticeLst = GetEntities<T_FM_NOTIFICATION_TASK>(t => t.NOTICE_TIME >= starttime && t.NOTICE_TIME < endTime, pageFilter);
                    List<T_FM_NOTIFICATION_TASK> noticeLstX = new List<T_FM_NOTIFICATION_TASK>();
                    // Each distinct title of each recipient produces one summary notice. Fields
                    // such as the link and table name are copied from the first notice in the
                    // group.
                    foreach (var item in noticeLst.GroupBy(m => new { m.NOTICE_TITLE, m.NOTICE_PERSON_ID }))
                    {
                        // Example: three notices titled T for one person produce one summary with
                        // StatusCount 3 and a message that embeds 3 and T. Two recipients of the
                        // same title give two summaries.
                        T_FM_NOTIFICATION_TASK task = new T_FM_NOTIFICATION_TASK();
                        task.NOTICE_TITLE = item.FirstOrDefault().NOTICE_TITLE;
                        task.NOTICE_CONTENT = item.FirstOrDefault().NOTICE_CONTENT;
                        task.IS_COMMON = true;
                        task.IS_EDITABLE = false;
                        task.LINK_URL = item.FirstOrDefault().LINK_URL;
                        task.NOTICE_PERSON = item.FirstOrDefault().NOTICE_PERSON;
                        task.NOTICE_PERSON_ID = item.FirstOrDefault().NOTICE_PERSON_ID;
                        task.NOTICE_STATUS = (int)FMNoticeStatusType.STATUS_PUBLISHED;
                        // NOTICE_TIME is taken after endTime was captured, so the summary lies at
                        // or after this run's upper bound and is not part of the set just read.
                        task.NOTICE_TIME = DateTime.Now;
                        // NOTICE_TYPE and TASK_STATUS are both set to -1 on summaries. This keeps
                        // them apart from the source rows, which get their TASK_STATUS from the
                        // settings below.
                        task.NOTICE_TYPE = -1;
                        task.SOURCE_IDS = item.FirstOrDefault().SOURCE_IDS;
                        task.StatusCount = item.Count();
                        task.Message = $"有{item.Count()}条[{item.FirstOrDefault().NOTICE_TITLE}]通知需要处理";
                        task.NUMBER = "";
                        task.TASK_STATUS = -1;
                        task.TABLE_NAME = item.FirstOrDefault().TABLE_NAME;
                        // The organisation comes from the request filter, not from the grouped
                        // notices.
                        task.NOTICE_ORGID = pageFilter.OrgId;

                        noticeLstX.Add(task);
                    }

                    // DefaultStatus is only read when there is at least one notice. It is split on
                    // commas, and its first entry becomes every source notice's TASK_STATUS.
                    if (noticeLst.Any())
                    {
                        var defaultStatus = ApplicationContext.AppSettings.DefaultStatus.Split(',');
                        foreach (var item in noticeLst)
                        {
                            item.TASK_STATUS = NORNEZA.Utility.DataHelper.GetInt(defaultStatus[0]);
                            item.NOTICE_STATUS = FMNoticeStatusType.STATUS_COMPLETED.GetHashCode();
                            item.HANDLE_RESULT = DateTime.Now.DateTimeConvertDateString() + "已成功处理";
                            item.HANDLER = "后台通知系统";
                            item.HANDLER_ID = Guid.Empty;
                            item.HANDLE_TIME = DateTime.Now;
                        }
                    }

                    // The updated source notices are saved before the new summaries, both within
                    // the same UnifiedCommit callback. Either list is skipped when it is empty.
                    UnifiedCommit(() =>
                    {
                        if (noticeLst != null && noticeLst.Any()) BantchSaveEntityNoCommit(noticeLst);
                        if (noticeLstX != null && noticeLstX.Any()) BantchSaveEntityNoCommit(noticeLstX);
                    });
                }
                catch (Exception err)
                {
                    if (!string.IsNullOrEmpty(err.StackTrace))
                        throw new Exception("错误日志：[Message]" + err.Message, err);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + err.Message);
                }
                return true;
            });
        }

        /// <summary>
        /// 清理过期数据
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("DeleteJobEventPerson")]
        public JsonActionResult<bool> DeleteJobEventPerson([FromBody] KeywordPageFilter pageFilter)
        {
            // Deletes run-analysis rows dated before midnight thirteen days ago. A run on day 20
            // at any hour cuts at 00:00 of day 7, so rows from day 7 onward are kept.
            return SafeExecute(() =>
            {
                try
                {
                    DateTime dt = DateTime.Now;
                    DateTime yesterTime = dt.AddDays(-13).Date;

                    // Only distinct IDs are loaded; the delete works from this ID list, scoped by
                    // the request filter.
                    var RunAnalysislst = GetEntities<T_BI_FORM_RUN_ANALYSIS>(t => t.ANALYSIS_DATE < yesterTime, pageFilter).Select(t => t.ID).Distinct().ToList();
                    // The pending count is written through the error log before anything is
                    // deleted, including when it is zero.
                    LogHelper.Error("DeleteJobEventPerson:" + HttpContext.Request.Path + "：待删除的考勤数量:" + RunAnalysislst.Count.ToString());                    
                    UnifiedCommit(() =>
                    {
                        if (RunAnalysislst != null && RunAnalysislst.Any())
                        {
                            BantchDeleteEntityNoCommit<T_BI_FORM_RUN_ANALYSIS>(RunAnalysislst);
                            // The count runs after the delete is queued, inside the same callback.
                            // It has no organisation condition, unlike the GetEntities query, so
                            // it covers rows of every organisation older than the cutoff. The
                            // cutoff is bound to @yesterTime from the anonymous object.
                            var countSql = @"SELECT COUNT(1) FROM T_BI_FORM_RUN_ANALYSIS " + "WHERE ANALYSIS_DATE < @yesterTime";
                            int resultCount = BaseDapperBLL.ExecuteScalar<int>(countSql, new { yesterTime }, false);
                            LogHelper.Error("DeleteJobEventPerson:" + HttpContext.Request.Path + "：剩余数量：X" + resultCount.ToString());           
                        }
                    });
                }
                catch (Exception err)
                {
                    if (!string.IsNullOrEmpty(err.StackTrace))
                        throw new Exception("错误日志：[Message]" + err.Message, err);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + err.Message);
                }
                return true;
            });
        }

        [HttpPost]
        [Route("DeleteJobevent")]
        public JsonActionResult<bool> DeleteJobevent([FromBody] KeywordFilter filter)
        {
            // Same purge as above for job events, keyed on BILLING_TIME with the same thirteen-day
            // midnight cutoff. It takes a KeywordFilter rather than a page filter.
            return SafeExecute(() =>
            {
                try
                {
                    DateTime dt = DateTime.Now;
                    DateTime yesterTime = dt.AddDays(-13).Date;

                    // When no IDs are found, the callback below deletes nothing and runs no count
                    // query.
                    var jobEventIds = GetEntities<T_BI_JOB_EVENT>(t => t.BILLING_TIME < yesterTime, filter).Select(t => t.ID).Distinct().ToList();
                    LogHelper.Error("DeleteJobevent:" + HttpContext.Request.Path + "：待删除的量：" + jobEventIds.Count.ToString());                    
                    UnifiedCommit(() =>
                    {
                        if (jobEventIds != null && jobEventIds.Any())
                        {
                            BantchDeleteEntityNoCommit<T_BI_JOB_EVENT>(jobEventIds);
                            var countSql = @"SELECT COUNT(1) FROM T_BI_JOB_EVENT " + "WHERE BILLING_TIME < @yesterTime";
                            int resultCount = BaseDapperBLL.ExecuteScalar<int>(countSql, new { yesterTime }, false);
                            LogHelper.Error("DeleteJobevent:" + HttpContext.Request.Path + "：剩余数量：" + resultCount.ToString());    
                        }
                    });
                }
                catch (Exception err)
                {
                    if (!string.IsNullOrEmpty(err.StackTrace))
                        throw new Exception("错误日志：[Message]" + err.Message, err);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + err.Message);
                }
                return true;
            });
        }

        [HttpPost]
        [Route("JobProfile")]
        public JsonActionResult<bool> JobProfile([FromBody] KeywordPageFilter pageFilter)
        {            
            // Rebuilds the organisation's job profile table. For every production unit and every
            // step type, one row records how many license jobs sit on special operation steps of
            // that type that are linked to that unit. With 3 units and 4 step types, 12 rows are
            // written, including rows whose count is zero.
            return SafeExecute(() =>
            {
                try
                {
                    List<T_BI_JOB_PROFILE> jobProfiles = new List<T_BI_JOB_PROFILE>();
                    Array levelArr = Enum.GetValues(typeof(StepTypeEnum));
                    Array unitArr = Enum.GetValues(typeof(FMProductionUnit));

                    // Only steps flagged IS_SPECIAL feed the counts; the links and license jobs
                    // below are restricted to their IDs.
                    var opSteps = GetEntities<T_HM_OPERATION_STEP>(t => t.IS_SPECIAL == true, new BaseFilter(pageFilter.OrgId));

                    List<Guid> stepIds = opSteps.Select(t => t.ID).ToList();

                    var opSetpLinks = GetEntities<T_HM_OPERATION_LINK>(t => stepIds.Contains(t.OPERATION_STEP_ID.Value), new BaseFilter(pageFilter.OrgId));
                    var licenseJobs = GetEntities<T_FO_CRUCIAL_LICENSE_JOB>(t => stepIds.Contains(t.OPERATION_STEP_ID.Value), new BaseFilter(pageFilter.OrgId)).Select(m => new { m.ID, m.OPERATION_STEP_ID }).ToList();

                    List<StepTypeEnum?> types = opSteps.Select(t => t.STEP_TYPE).Distinct().ToList();
                    foreach (FMProductionUnit unit in unitArr)
                    {
                        foreach (StepTypeEnum level in levelArr)
                        {
                            // A step type with no special steps yields an empty ID list, so its
                            // count is zero for every unit.
                            var items = opSteps.Where(m => m.STEP_TYPE == level);
                            List<Guid> stepItems = items.Select(m => m.ID).ToList();
                            // Only the jobs of the steps linked to this unit are counted.
                            var linkItem = opSetpLinks.Where(m => stepItems.Contains(m.OPERATION_STEP_ID.Value) && m.MineType.Value == DataHelper.GetInt(unit)).Select(m => m.OPERATION_STEP_ID).ToList();
                            // Each license job is counted at most once per unit and type, however
                            // many link rows match. A job whose step links to two units is counted
                            // under both.
                            int countJob = licenseJobs.Where(m => linkItem.Contains(m.OPERATION_STEP_ID)).Count();

                            T_BI_JOB_PROFILE pro = new T_BI_JOB_PROFILE();
                            pro.ORG_ID = pageFilter.OrgId;
                            pro.MineType = unit;
                            // The row stores the enum value's description, not its name or number.
                            pro.JobName = level.GetDescription();
                            pro.RiskCount = countJob;
                            jobProfiles.Add(pro);
                        }
                    }
                    // All existing profile IDs of the organisation are read before the commit, so
                    // the delete below removes the whole previous snapshot.
                    var profilesIds = GetEntities<T_BI_JOB_PROFILE>(t => true, new BaseFilter(pageFilter.OrgId)).Select(m => m.ID).ToList();

                    UnifiedCommit(() =>
                    {
                        // The delete is issued before the save in the same commit, so the
                        // organisation is left with only the freshly computed rows. If there are
                        // no old rows, only the save runs.
                        if (profilesIds != null && profilesIds.Any()) BantchDeleteEntityNoCommit<T_BI_JOB_PROFILE>(profilesIds);
                        if (jobProfiles != null && jobProfiles.Any()) BantchSaveEntityNoCommit(jobProfiles);
                    });
                }
                catch (Exception err)
                {
                    if (!string.IsNullOrEmpty(err.StackTrace))
                        throw new Exception("错误日志：[Message]" + err.Message, err);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + err.Message);
                }
                return true;
            });
        }

        [HttpPost]
        [Route("AddNoticeTaskNew")]
        public JsonActionResult<bool> AddNoticeTaskNew([FromBody] KeywordPageFilter pageFilter)
        {
            // Same steps as AddNoticeTask: it reads notices with NOTICE_TIME in the last hour up
            // to but not including now, writes one summary per title and recipient, and marks the
            // sources completed.
            return SafeExecute(() =>
            {
                try
                {
                    DateTime dt = DateTime.Now;
                    DateTime endTime = dt;
                    DateTime starttime = dt.AddHours(-1);
                    var noticeLst = GetEntities<T_FM_NOTIFICATION_TASK>(t => t.NOTICE_TIME >= starttime && t.NOTICE_TIME < endTime, pageFilter);
                    List<T_FM_NOTIFICATION_TASK> noticeLstX = new List<T_FM_NOTIFICATION_TASK>();
                    foreach (var item in noticeLst.GroupBy(m => new { m.NOTICE_TITLE, m.NOTICE_PERSON_ID }))
                    {
                        T_FM_NOTIFICATION_TASK task = new T_FM_NOTIFICATION_TASK();
                        task.NOTICE_TITLE = item.FirstOrDefault().NOTICE_TITLE;
                        task.NOTICE_CONTENT = item.FirstOrDefault().NOTICE_CONTENT;
                        task.IS_COMMON = true;
                        task.IS_EDITABLE = false;
                        task.LINK_URL = item.FirstOrDefault().LINK_URL;
                        task.NOTICE_PERSON = item.FirstOrDefault().NOTICE_PERSON;
                        task.NOTICE_PERSON_ID = item.FirstOrDefault().NOTICE_PERSON_ID;
                        task.NOTICE_STATUS = (int)FMNoticeStatusType.STATUS_PUBLISHED;
                        task.NOTICE_TIME = DateTime.Now;
                        task.NOTICE_TYPE = -1;
                        task.SOURCE_IDS = item.FirstOrDefault().SOURCE_IDS;
                        task.StatusCount = item.Count();
                        task.Message = $"有{item.Count()}条[{item.FirstOrDefault().NOTICE_TITLE}]通知需要处理";
                        task.NUMBER = "";
                        task.TASK_STATUS = -1;
                        task.TABLE_NAME = item.FirstOrDefault().TABLE_NAME;
                        task.NOTICE_ORGID = pageFilter.OrgId;
                        noticeLstX.Add(task);
                    }

                    // Source notices get the first DefaultStatus entry and the completed status.
                    // The handler fields are stamped with the current time, set again for each
                    // notice.
                    if (noticeLst.Any())
                    { 
                        var defaultStatus = ApplicationContext.AppSettings.DefaultStatus.Split(',');
                        foreach (var item in noticeLst)
                        {
                            item.TASK_STATUS = NORNEZA.Utility.DataHelper.GetInt(defaultStatus[0]);
                            item.NOTICE_STATUS = FMNoticeStatusType.STATUS_COMPLETED.GetHashCode();
                            item.HANDLE_RESULT = DateTime.Now.DateTimeConvertDateString() + "已成功处理";
                            item.HANDLER = "后台通知系统";
                            item.HANDLER_ID = Guid.Empty;
                            item.HANDLE_TIME = DateTime.Now;
                        }
                    }

                    // Sources are saved before summaries in one UnifiedCommit callback, each list
                    // only when it is non-empty.
                    UnifiedCommit(() =>
                    {
                        if (noticeLst != null && noticeLst.Any()) BantchSaveEntityNoCommit(noticeLst);
                        if (noticeLstX != null && noticeLstX.Any()) BantchSaveEntityNoCommit(noticeLstX);
                    });
                }
                catch (Exception err)
                {
                    if (!string.IsNullOrEmpty(err.StackTrace))
                        throw new Exception("错误日志：[Message]" + err.Message, err);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + err.Message);
                }
                return true;
            });
        }
    }
}
