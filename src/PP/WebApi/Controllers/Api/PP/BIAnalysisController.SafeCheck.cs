/*
 * Recomputes five progress rows of T_BI_FORM_RUN_ANALYSIS under the module name 安全检查 for the
 * organisation in filter.OrgId, and saves them. It loads safety checks, risk submits, their
 * content deals and delay applies. It then loads the notification tasks in status 通知完成 whose
 * SOURCE_DATA_ID points at one of those records. A record with such a task gets IS_OVERTIME 1 and
 * any other record gets 0, and this flag splits the counts into FINISH_QTY and OVER_FINISH_QTY.
 * Each form's row is found by module and form name or created with a fixed NUM, then overwritten,
 * stamped and batch-saved in one UnifiedCommit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
    {
        #region 安全检查
        /// <summary>
        /// 安全检查任务制定、记录、隐患整改记录，实时统计
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("AddSafeCheckMoudleInfo")]
        public JsonActionResult<bool> AddSafeCheckMoudleInfo([FromBody] KeywordFilter filter)
        {
            // The delegate returns true only after the batch save has run without throwing; any
            // exception raised inside is rewrapped by the catch below before SafeExecute sees it.
            return SafeExecute<bool>(() =>
            {
                try
                {
                    //SourceDataId集合
                    List<Guid> sourceIds = new List<Guid>();
                    //formAnalysis集合
                    List<T_BI_FORM_RUN_ANALYSIS> formAnalysis = new List<T_BI_FORM_RUN_ANALYSIS>();
                    #region 安全检查任务选择
                    // One filter object serves all four source queries, so each query's
                    // SelectField is set just before it. A later assignment replaces the field
                    // list of the earlier query rather than adding to it.
                    BaseFilter baseFilter = new BaseFilter(filter.OrgId);
                    baseFilter.SelectField = new List<string> { "ID", "STATUSPLAN", "STATUCHECK" };
                    // The predicate t => true adds no condition of its own, so the result holds
                    // every safety check the filter admits. Only ID and the two status fields are
                    // requested, because those are the only values the statistics read.
                    var safeCheck = GetEntities<T_BS_SAFE_CHECK>(t => true, baseFilter);
                    var safeCheckId = safeCheck.Select(t => t.ID).ToList();
                    sourceIds.AddRange(safeCheckId);
                    // A check whose STATUSPLAN is 20 counts as finished in the first statistic.
                    // The same test picks the subset that the second statistic (检查记录) is computed
                    // over.
                    var safeChecks = safeCheck.Where(t => t.STATUSPLAN == 20).ToList();
                    var safeChecksId = safeChecks.Select(t => t.ID).ToList();
                    // These IDs are already in sourceIds from the full set, so the list holds
                    // duplicates. That is harmless because sourceIds is only used for Contains.
                    sourceIds.AddRange(safeChecksId);
                    #endregion

                    #region 安全检查上报
                    // SUBMIT_STATUS is fetched because the risk-submit statistic treats the value
                    // 40 as finished.
                    baseFilter.SelectField = new List<string> { "ID", "SUBMIT_STATUS" };
                    var riskSubmits = GetEntities<T_BS_RISK_SUBMIT>(t => true, baseFilter);
                    var riskSubmitIds = riskSubmits.Select(t => t.ID).ToList();
                    sourceIds.AddRange(riskSubmitIds);

                    // DEALSITUATION is fetched because the content-deal statistic treats the value
                    // 40 as finished.
                    baseFilter.SelectField = new List<string> { "ID", "DEALSITUATION" };
                    var riskSubmitContentDeals = GetEntities<T_BS_RISK_SUBMIT_CONTENT_DEAL>(t => true, baseFilter);
                    var riskSubmitContentDealIds = riskSubmitContentDeals.Select(t => t.ID).ToList();
                    sourceIds.AddRange(riskSubmitContentDealIds);

                    // Only ID is needed, because the delay statistic applies no status condition
                    // at all.
                    baseFilter.SelectField = new List<string> { "ID" };
                    var riskSubmitDelayApplys = GetEntities<T_BS_RISK_SUBMIT_DELAY_APPLY>(t => true, baseFilter);
                    var riskSubmitDelayApplyIds = riskSubmitDelayApplys.Select(t => t.ID).ToList();
                    sourceIds.AddRange(riskSubmitDelayApplyIds);
                    #endregion

                    baseFilter.SelectField = new List<string> { "SOURCE_DATA_ID" };
                    // The database query keeps only tasks with status 通知完成 and asks for nothing
                    // but SOURCE_DATA_ID. That single field is all the per-record matching below
                    // uses.
                    var notificationTasks = GetEntities<T_FM_NOTIFICATION_TASK>(t => t.NOTICE_STATUS == (int)NOTICESTATUSENUM.通知完成, baseFilter);
                    // The in-memory filter keeps only tasks that point at a loaded record, and
                    // tasks with a null SOURCE_DATA_ID are dropped before Value is read. sourceIds
                    // is a List, so every Contains call scans it linearly.
                    notificationTasks = notificationTasks.Where(t => t.SOURCE_DATA_ID.HasValue && sourceIds.Contains(t.SOURCE_DATA_ID.Value)).ToList();

                    // A new BaseFilter is built here so the shared one's field list, last set to
                    // SOURCE_DATA_ID, is not applied. These analysis rows are written back later,
                    // so they are fetched without that projection.
                    var biFormRuns = GetEntities<T_BI_FORM_RUN_ANALYSIS>(t => true, new BaseFilter(filter.OrgId));

                    #region 安全检查任务制定
                    // When no checks exist, the else branch still looks up or creates the row and
                    // writes zeros and "0%". This means a row from an earlier run never keeps
                    // stale counts.
                    if (safeCheck.Any())
                    {
                        foreach (var item in safeCheck)
                        {
                            // Each record scans notificationTasks for a match, and a single
                            // matching task is enough for IS_OVERTIME 1. The number of matches is
                            // never counted.
                            var notificationTask = notificationTasks.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (notificationTask == null)
                                item.IS_OVERTIME = 0;
                            else
                                item.IS_OVERTIME = 1;
                        }
                        var total = safeCheck.Count();
                        // A check counts as finished only when STATUSPLAN is 20. It goes to the
                        // normal or the overtime count by the flag just set, so the two counts
                        // never overlap.
                        var taskNormalFinishQty = safeCheck.Count(t => t.IS_OVERTIME == 0 && t.STATUSPLAN == 20);
                        var taskOverFinishQty = safeCheck.Count(t => t.IS_OVERTIME == 1 && t.STATUSPLAN == 20);
                        // Everything not finished is unfinished. For example, with 6 checks of
                        // which 2 are normal-finished and 1 is overtime-finished, 6 - 2 - 1 = 3
                        // are unfinished.
                        var taskUnfinishQty = total - taskNormalFinishQty - taskOverFinishQty;
                        // Multiplying by 1.0 forces floating-point division. The zero guard cannot
                        // fire inside this branch because Any() was true. In the 6/2/1 example, (2
                        // + 1) / 6.0 * 100 = 50.
                        var taskFinishRate = total == 0 ? 0 : ((taskNormalFinishQty + taskOverFinishQty) / (total * 1.0)) * 100;
                        // The "0" format rounds to a whole number with no decimals, so 50 becomes
                        // "50%".
                        var taskFinishRateStr = taskFinishRate.ToString("0") + "%";
                        // Only the normal-finished count is divided by the total here. In the
                        // 6/2/1 example, 2 / 6.0 * 100 ≈ 33.33, which is stored as "33%".
                        var taskNormalFinishRate = total == 0 ? 0 : (taskNormalFinishQty / (total * 1.0)) * 100;
                        var taskNormalFinishRateStr = taskNormalFinishRate.ToString("0") + "%";

                        // The existing row is matched by module and form name only. If several
                        // rows match, FirstOrDefault takes the first one, and the others are left
                        // untouched.
                        var formAnalysis1 = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "安全检查" && t.FORM_NAME == "检查任务制定");
                        if (formAnalysis1 == null)
                        {
                            // A new row gets its name pair, a fixed NUM and the organisation. The
                            // count and rate fields that follow are written for both new and
                            // existing rows.
                            formAnalysis1 = new T_BI_FORM_RUN_ANALYSIS();
                            formAnalysis1.MOUDLE_NAME = "安全检查";
                            formAnalysis1.FORM_NAME = "检查任务制定";
                            // Each form has its own NUM: 20 to 24 in the order the five forms are
                            // processed here.
                            formAnalysis1.NUM = 20;
                            formAnalysis1.ORG_ID = filter.OrgId;
                        }
                        // Every statistic field is overwritten rather than added to, so each run
                        // replaces the figures of the previous one.
                        formAnalysis1.TOTAL_QTY = total;
                        formAnalysis1.FINISH_QTY = taskNormalFinishQty;
                        formAnalysis1.OVER_FINISH_QTY = taskOverFinishQty;
                        formAnalysis1.UNFINISH_QTY = taskUnfinishQty;
                        formAnalysis1.FINISH_RATE = taskFinishRateStr;
                        formAnalysis1.NORMAL_FINISH_RATE = taskNormalFinishRateStr;
                        // Each of the five sections adds exactly one row to formAnalysis, so five
                        // rows reach the save.
                        formAnalysis.Add(formAnalysis1);
                    }
                    else
                    {
                        // This repeats the lookup-or-create step of the non-empty branch, so the
                        // zeroed row keeps the same name pair, NUM and organisation.
                        var formAnalysis1 = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "安全检查" && t.FORM_NAME == "检查任务制定");
                        if (formAnalysis1 == null)
                        {
                            formAnalysis1 = new T_BI_FORM_RUN_ANALYSIS();
                            formAnalysis1.MOUDLE_NAME = "安全检查";
                            formAnalysis1.FORM_NAME = "检查任务制定";
                            formAnalysis1.NUM = 20;
                            formAnalysis1.ORG_ID = filter.OrgId;
                        }
                        formAnalysis1.TOTAL_QTY =0;
                        formAnalysis1.FINISH_QTY =  0;
                        formAnalysis1.OVER_FINISH_QTY =0;
                        formAnalysis1.UNFINISH_QTY = 0;
                        formAnalysis1.FINISH_RATE = "0%";
                        formAnalysis1.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(formAnalysis1);
                    }
                    #endregion

                    #region 安全检查记录
                    // The inspection-record statistic counts only checks whose plan is finished
                    // (STATUSPLAN 20), not every check.
                    if (safeChecks.Any())
                    {
                        // IS_OVERTIME is set again for this subset with the same rule as above, so
                        // each item here gets the flag from its own task match.
                        foreach (var item in safeChecks)
                        {
                            var notificationTask = notificationTasks.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (notificationTask == null)
                                item.IS_OVERTIME = 0;
                            else
                                item.IS_OVERTIME = 1;
                        }
                        var total = safeChecks.Count();
                        // Within the subset, STATUCHECK 20 marks an inspection as finished. A
                        // check with a finished plan but an unfinished inspection lands in the
                        // unfinished count.
                        var inspectNormalFinishQty = safeChecks.Count(t => t.IS_OVERTIME == 0 && t.STATUCHECK == 20);
                        var inspectOverFinishQty = safeChecks.Count(t => t.IS_OVERTIME == 1 && t.STATUCHECK == 20);
                        // The unfinished count is taken relative to this subset's size, not to the
                        // total number of checks.
                        var inspectUnFinishQty = total - inspectNormalFinishQty - inspectOverFinishQty;
                        var inspectFinishRate = total == 0 ? 0 : ((inspectNormalFinishQty + inspectOverFinishQty) / (total * 1.0)) * 100;
                        var inspectFinishRateStr = inspectFinishRate.ToString("0") + "%";
                        var inspectNormalFinishRate = total == 0 ? 0 : (inspectNormalFinishQty / (total * 1.0)) * 100;
                        var inspectNormalFinishRateStr = inspectNormalFinishRate.ToString("0") + "%";


                        // Form 检查记录 uses NUM 21 when a new row is created.
                        var formAnalysis2 = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "安全检查" && t.FORM_NAME == "检查记录");
                        if (formAnalysis2 == null)
                        {
                            formAnalysis2 = new T_BI_FORM_RUN_ANALYSIS();
                            formAnalysis2.MOUDLE_NAME = "安全检查";
                            formAnalysis2.FORM_NAME = "检查记录";
                            // NUM 21 places this row directly after the task-planning row.
                            formAnalysis2.NUM = 21;
                            formAnalysis2.ORG_ID = filter.OrgId;
                        }
                        formAnalysis2.TOTAL_QTY = total;
                        formAnalysis2.FINISH_QTY = inspectNormalFinishQty;
                        formAnalysis2.OVER_FINISH_QTY = inspectOverFinishQty;
                        formAnalysis2.UNFINISH_QTY = inspectUnFinishQty;
                        formAnalysis2.FINISH_RATE = inspectFinishRateStr;
                        formAnalysis2.NORMAL_FINISH_RATE = inspectNormalFinishRateStr;
                        formAnalysis.Add(formAnalysis2);


                    }
                    else
                    {
                        // With no plan-finished checks, this row is zeroed even if some checks
                        // exist in other plan states.
                        var formAnalysis2 = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "安全检查" && t.FORM_NAME == "检查记录");
                        if (formAnalysis2 == null)
                        {
                            formAnalysis2 = new T_BI_FORM_RUN_ANALYSIS();
                            formAnalysis2.MOUDLE_NAME = "安全检查";
                            formAnalysis2.FORM_NAME = "检查记录";
                            formAnalysis2.NUM = 21;
                            formAnalysis2.ORG_ID = filter.OrgId;
                        }
                        formAnalysis2.TOTAL_QTY = 0;
                        formAnalysis2.FINISH_QTY = 0;
                        formAnalysis2.OVER_FINISH_QTY = 0;
                        formAnalysis2.UNFINISH_QTY = 0;
                        formAnalysis2.FINISH_RATE = "0%";
                        formAnalysis2.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(formAnalysis2);
                    }
                    #endregion

                    #region 隐患上报
                    // Risk submits are judged the same way, except that SUBMIT_STATUS 40 rather
                    // than 20 marks one as finished.
                    if (riskSubmits.Any())
                    {
                        foreach (var item in riskSubmits)
                        {
                            // Risk submits share the notification task list with the other
                            // sources, matched by SOURCE_DATA_ID against each submit's ID.
                            var notificationTask = notificationTasks.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (notificationTask == null)
                                item.IS_OVERTIME = 0;
                            else
                                item.IS_OVERTIME = 1;
                        }
                        var total = riskSubmits.Count();
                        // Only submits in status 40 are counted as finished. Every other status
                        // value falls into the unfinished remainder computed next.
                        var riskSubmitNormalFinishQty = riskSubmits.Count(t => t.IS_OVERTIME == 0 && t.SUBMIT_STATUS == 40);
                        var riskSubmitOverFinishQty = riskSubmits.Count(t => t.IS_OVERTIME == 1 && t.SUBMIT_STATUS == 40);
                        var riskSubmitUnFinishQty = total - riskSubmitNormalFinishQty - riskSubmitOverFinishQty;
                        var riskSubmitFinishRate = total == 0 ? 0 : ((riskSubmitNormalFinishQty + riskSubmitOverFinishQty) / (total * 1.0)) * 100;
                        var riskSubmitFinishRateStr = riskSubmitFinishRate.ToString("0") + "%";
                        var riskSubmitNormalFinishRate = total == 0 ? 0 : (riskSubmitNormalFinishQty / (total * 1.0)) * 100;
                        var riskSubmitNormalFinishRateStr = riskSubmitNormalFinishRate.ToString("0") + "%";


                        // Form 隐患上报 is looked up under the same module name and gets NUM 22 when
                        // created.
                        var formAnalysis3 = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "安全检查" && t.FORM_NAME == "隐患上报");
                        if (formAnalysis3 == null)
                        {
                            formAnalysis3 = new T_BI_FORM_RUN_ANALYSIS();
                            formAnalysis3.MOUDLE_NAME = "安全检查";
                            formAnalysis3.FORM_NAME = "隐患上报";
                            formAnalysis3.NUM = 22;
                            formAnalysis3.ORG_ID = filter.OrgId;
                        }
                        formAnalysis3.TOTAL_QTY = total;
                        formAnalysis3.FINISH_QTY = riskSubmitNormalFinishQty;
                        formAnalysis3.OVER_FINISH_QTY = riskSubmitOverFinishQty;
                        formAnalysis3.UNFINISH_QTY = riskSubmitUnFinishQty;
                        formAnalysis3.FINISH_RATE = riskSubmitFinishRateStr;
                        formAnalysis3.NORMAL_FINISH_RATE = riskSubmitNormalFinishRateStr;
                        formAnalysis.Add(formAnalysis3);
                    }
                    else
                    {
                        // With no risk submits, the 隐患上报 row is reset to zero counts and "0%"
                        // rates.
                        var formAnalysis3 = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "安全检查" && t.FORM_NAME == "隐患上报");
                        if (formAnalysis3 == null)
                        {
                            formAnalysis3 = new T_BI_FORM_RUN_ANALYSIS();
                            formAnalysis3.MOUDLE_NAME = "安全检查";
                            formAnalysis3.FORM_NAME = "隐患上报";
                            formAnalysis3.NUM = 22;
                            formAnalysis3.ORG_ID = filter.OrgId;
                        }
                        formAnalysis3.TOTAL_QTY = 0;
                        formAnalysis3.FINISH_QTY = 0;
                        formAnalysis3.OVER_FINISH_QTY = 0;
                        formAnalysis3.UNFINISH_QTY = 0;
                        formAnalysis3.FINISH_RATE = "0%";
                        formAnalysis3.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(formAnalysis3);
                    }
                    #endregion

                    #region 隐患整改记录
                    // Content deals count as finished when DEALSITUATION is 40, again split by the
                    // overtime flag.
                    if (riskSubmitContentDeals.Any())
                    {
                        foreach (var item in riskSubmitContentDeals)
                        {
                            // Deals are matched to tasks by their own ID, not by the ID of the
                            // submit they belong to.
                            var notificationTask = notificationTasks.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (notificationTask == null)
                                item.IS_OVERTIME = 0;
                            else
                                item.IS_OVERTIME = 1;
                        }
                        var total = riskSubmitContentDeals.Count();
                        // For example, 4 deals with DEALSITUATION 40, one of them flagged, give
                        // FINISH_QTY 3 and OVER_FINISH_QTY 1.
                        var riskSubmitContentNormalFinishQty = riskSubmitContentDeals.Count(t => t.IS_OVERTIME == 0 && t.DEALSITUATION == 40);
                        var riskSubmitContentOverFinishQty = riskSubmitContentDeals.Count(t => t.IS_OVERTIME == 1 && t.DEALSITUATION == 40);
                        var riskSubmitContentUnFinishQty = total - riskSubmitContentNormalFinishQty - riskSubmitContentOverFinishQty;
                        var riskSubmitContentFinishRate = total == 0 ? 0 : ((riskSubmitContentNormalFinishQty + riskSubmitContentOverFinishQty) / (total * 1.0)) * 100;
                        var riskSubmitContentFinishRateStr = riskSubmitContentFinishRate.ToString("0") + "%";
                        var riskSubmitContentNormalFinishRate = total == 0 ? 0 : (riskSubmitContentNormalFinishQty / (total * 1.0)) * 100;
                        var riskSubmitContentNormalFinishRateStr = riskSubmitContentNormalFinishRate.ToString("0") + "%";



                        // Form 隐患整改记录 gets NUM 23 when created.
                        var formAnalysis4 = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "安全检查" && t.FORM_NAME == "隐患整改记录");
                        if (formAnalysis4 == null)
                        {
                            formAnalysis4 = new T_BI_FORM_RUN_ANALYSIS();
                            formAnalysis4.MOUDLE_NAME = "安全检查";
                            formAnalysis4.FORM_NAME = "隐患整改记录";
                            formAnalysis4.NUM = 23;
                            formAnalysis4.ORG_ID = filter.OrgId;
                        }
                        formAnalysis4.TOTAL_QTY = total;
                        formAnalysis4.FINISH_QTY = riskSubmitContentNormalFinishQty;
                        formAnalysis4.OVER_FINISH_QTY = riskSubmitContentOverFinishQty;
                        formAnalysis4.UNFINISH_QTY = riskSubmitContentUnFinishQty;
                        formAnalysis4.FINISH_RATE = riskSubmitContentFinishRateStr;
                        formAnalysis4.NORMAL_FINISH_RATE = riskSubmitContentNormalFinishRateStr;
                        formAnalysis.Add(formAnalysis4);
                    }
                    else
                    {
                        // With no content deals, the 隐患整改记录 row is reset to zeros.
                        var formAnalysis4 = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "安全检查" && t.FORM_NAME == "隐患整改记录");
                        if (formAnalysis4 == null)
                        {
                            formAnalysis4 = new T_BI_FORM_RUN_ANALYSIS();
                            formAnalysis4.MOUDLE_NAME = "安全检查";
                            formAnalysis4.FORM_NAME = "隐患整改记录";
                            formAnalysis4.NUM = 23;
                            formAnalysis4.ORG_ID = filter.OrgId;
                        }
                        formAnalysis4.TOTAL_QTY = 0;
                        formAnalysis4.FINISH_QTY = 0;
                        formAnalysis4.OVER_FINISH_QTY = 0;
                        formAnalysis4.UNFINISH_QTY = 0;
                        formAnalysis4.FINISH_RATE = "0%";
                        formAnalysis4.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(formAnalysis4);
                    }
                    #endregion

                    #region 延期整改记录
                    // Delay applies have no finished-status test. Every record goes into either
                    // the normal or the overtime count.
                    if (riskSubmitDelayApplys.Any())
                    {
                        foreach (var item in riskSubmitDelayApplys)
                        {
                            var notificationTask = notificationTasks.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (notificationTask == null)
                                item.IS_OVERTIME = 0;
                            else
                                item.IS_OVERTIME = 1;
                        }
                        var total = riskSubmitDelayApplys.Count();
                        // The normal and overtime counts use the flag alone, so together they
                        // always equal total.
                        var riskSubmitDelayNormalFinishQty = riskSubmitDelayApplys.Count(t => t.IS_OVERTIME == 0);
                        var riskSubmitDelayOverFinishQty = riskSubmitDelayApplys.Count(t => t.IS_OVERTIME == 1);
                        // Because normal plus overtime equals total, this remainder is 0 whenever
                        // this branch runs.
                        var riskSubmitDelayUnFinishQty = total - riskSubmitDelayNormalFinishQty - riskSubmitDelayOverFinishQty;
                        // For the same reason, FINISH_RATE comes out as "100%" whenever any delay
                        // apply exists.
                        var riskSubmitDelayFinishRate = total == 0 ? 0 : ((riskSubmitDelayNormalFinishQty + riskSubmitDelayOverFinishQty) / (total * 1.0)) * 100;
                        var riskSubmitDelayFinishRateStr = riskSubmitDelayFinishRate.ToString("0") + "%";
                        var riskSubmitDelayNormalFinishRate = total == 0 ? 0 : (riskSubmitDelayNormalFinishQty / (total * 1.0)) * 100;
                        var riskSubmitDelayNormalFinishRateStr = riskSubmitDelayNormalFinishRate.ToString("0") + "%";


                        // The row looked up and created here is named 延期整改申请 and gets NUM 24.
                        var formAnalysis5 = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "安全检查" && t.FORM_NAME == "延期整改申请");
                        if (formAnalysis5 == null)
                        {
                            formAnalysis5 = new T_BI_FORM_RUN_ANALYSIS();
                            formAnalysis5.MOUDLE_NAME = "安全检查";
                            formAnalysis5.FORM_NAME = "延期整改申请";
                            formAnalysis5.NUM = 24;
                            formAnalysis5.ORG_ID = filter.OrgId;
                        }
                        formAnalysis5.TOTAL_QTY = total;
                        formAnalysis5.FINISH_QTY = riskSubmitDelayNormalFinishQty;
                        formAnalysis5.OVER_FINISH_QTY = riskSubmitDelayOverFinishQty;
                        formAnalysis5.UNFINISH_QTY = riskSubmitDelayUnFinishQty;
                        formAnalysis5.FINISH_RATE = riskSubmitDelayFinishRateStr;
                        formAnalysis5.NORMAL_FINISH_RATE = riskSubmitDelayNormalFinishRateStr;
                        formAnalysis.Add(formAnalysis5);
                    }
                    else
                    {
                        // With no delay applies, the row is zeroed, and FINISH_RATE becomes "0%"
                        // instead of "100%".
                        var formAnalysis5 = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "安全检查" && t.FORM_NAME == "延期整改申请");
                        if (formAnalysis5 == null)
                        {
                            formAnalysis5 = new T_BI_FORM_RUN_ANALYSIS();
                            formAnalysis5.MOUDLE_NAME = "安全检查";
                            formAnalysis5.FORM_NAME = "延期整改申请";
                            formAnalysis5.NUM = 24;
                            formAnalysis5.ORG_ID = filter.OrgId;
                        }
                        formAnalysis5.TOTAL_QTY = 0;
                        formAnalysis5.FINISH_QTY = 0;
                        formAnalysis5.OVER_FINISH_QTY = 0;
                        formAnalysis5.UNFINISH_QTY = 0;
                        formAnalysis5.FINISH_RATE = "0%";
                        formAnalysis5.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(formAnalysis5);
                    }
                    #endregion
                    // The timestamp and the batch save run inside one UnifiedCommit, so all five
                    // rows are handed over for a single commit rather than saved one at a time.
                    UnifiedCommit(() =>
                    {
                        // Every row receives the same run time. DateTime.Now is read separately
                        // for each row, so the values can differ slightly.
                        formAnalysis.ForEach(t => t.ANALYSIS_DATE = DateTime.Now);
                        // BantchSaveEntityNoCommit receives both the new rows and the existing
                        // ones just modified. Committing is left to the surrounding UnifiedCommit.
                        if (formAnalysis != null && formAnalysis.Any())
                            BantchSaveEntityNoCommit(formAnalysis);
                    });
                }
                catch (Exception ex)
                {
                    // The original exception is rethrown as the inner exception of one that carries
                    // its message; the request path is added only when there is no stack trace.
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        throw new Exception("错误日志：[Message]" + ex.Message, ex);
                    // This path is taken only when the exception carries no stack trace. Here the
                    // original exception is not attached as the inner exception; only its message
                    // survives, prefixed with the request path.
                    throw new Exception("【" + HttpContext.Request.Path + "】" + "错误日志：[Message]" + ex.Message);
                }
                // Reached only when all five statistics were built and the commit returned without
                // throwing.
                return true;
            }, 0);
        }

        #endregion
    }
}
