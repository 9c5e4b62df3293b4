/*
 * Builds a completion summary for each of thirteen risk-management forms of one organisation and
 * saves it as analysis rows. The POST action loads the records of each form and pools their IDs.
 * It then fetches the notification tasks in the 通知完成 state whose SOURCE_DATA_ID points at any of
 * those IDs, and a record with such a notification is flagged as overtime. For each form it counts
 * on-time finished, overtime finished and unfinished records and turns them into two whole-number
 * percentage strings. Those values go onto the stored row for that module and form name, or onto a
 * new one, and all thirteen rows are stamped and saved in one batch inside UnifiedCommit.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Core;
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
    /// <summary>
    /// 各个模块应该集有的表单接口
    /// </summary>
    [Route("api/PP/BIAnalysis")]
    [TypeFilter(typeof(CustomActionFilterAttribute))]
    public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
    {
        /// <summary>
        /// 风险管理
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("AddRiskMoudleInfo")]
        public JsonActionResult<bool> AddRiskMoudleInfo([FromBody] KeywordFilter filter)
        {
            // The lambda given to SafeExecute returns true only when every query and the batch
            // save finish; any failure on the way leaves through the catch below as a new
            // exception instead.
            return SafeExecute<bool>(() =>
            {
                try
                {
                    // Pools the IDs from every source query so that one notification query can
                    // serve all thirteen forms. It has to be filled before the notification query
                    // runs, and the order of the AddRange calls does not matter because the list
                    // is only tested for membership.
                    List<Guid> sourceIds = new List<Guid>();
                    // Receives exactly one analysis row per form. Each of the thirteen regions
                    // below adds one row in its non-empty branch and one in its empty branch, so
                    // the list that reaches the save always holds thirteen entries, added in NUM
                    // order 1 to 13.
                    List<T_BI_FORM_RUN_ANALYSIS> formAnalysis = new List<T_BI_FORM_RUN_ANALYSIS>();
                    // One filter object is shared by every source query, and only its SelectField
                    // list changes between groups. Each query therefore asks for the columns named
                    // by the most recent assignment before it. Moving a query across one of those
                    // assignments changes which status column it receives.
                    BaseFilter nbf = new BaseFilter(filter.OrgId) { SelectField = new List<string>() { "ID", "STATUS" } };


                    //年度风险评价计划审核
                    #region 年度风险评价计划审核表

                    var risk_fm_EvaluationPlan = GetEntities<T_HM_EVALUATION_PLAN>(t => true, nbf, new string[] { });
                    // Plans are read with ID and STATUS only. ID is what notifications are matched
                    // against, and STATUS later decides whether a plan counts as finished.
                    var EvaluationPlanIds = risk_fm_EvaluationPlan.Select(t => t.ID).ToList();
                    sourceIds.AddRange(EvaluationPlanIds);
                    #endregion 年度风险评价计划审核表


                    #region 风险评价计划发布

                    // Release records keep their state in RELEASE_STATUS, so the shared field list
                    // is swapped before this query. The counts for this form compare
                    // RELEASE_STATUS where the other forms compare STATUS or IS_PUBLISH.
                    nbf.SelectField = new List<string>() { "ID", "RELEASE_STATUS" };
                    var risk_fm_NoticeRelease = GetEntities<T_HM_NOTICE_RELEASE>(t => true, nbf, new string[] { });
                    var NoticeReleaseIds = risk_fm_NoticeRelease.Select(t => t.ID).ToList();
                    sourceIds.AddRange(NoticeReleaseIds);
                    #endregion 风险评价计划发布

                    // Switches back to ID and STATUS. The five queries that follow (risk task,
                    // risk record, hazard task, hazard record, evaluation result) use this list,
                    // and their counts all test STATUS.
                    nbf.SelectField = new List<string>() { "ID", "STATUS" };
                    var risk_fm_RiskTask = GetEntities<T_HM_RISK_TASK>(t => true, nbf, new string[] { });
                    var RiskTaskIds = risk_fm_RiskTask.Select(t => t.ID).ToList();
                    // These task IDs are pooled just before the region marker that names them. The
                    // risk-record query below reuses the same ID and STATUS field list.
                    sourceIds.AddRange(RiskTaskIds);
                    #region 危险源/风险辨识任务

                    // Risk records are read with the field list set for the task query above.
                    // Their IDs are pooled alongside the task IDs, so a notification's
                    // SOURCE_DATA_ID can match either kind.
                    var risk_fm_RiskRecord = GetEntities<T_HM_RISK_RECORD>(t => true, nbf, new string[] { });
                    var RiskRecordIds = risk_fm_RiskRecord.Select(t => t.ID).ToList();
                    sourceIds.AddRange(RiskRecordIds);
                    #endregion 危险源/风险辨识任务

                    #region 职业危害辨识
                    // The hazard-task query reuses ID and STATUS. Its summary row is stored and
                    // looked up under the form name 职业危害辨识任务, not under the shorter name of this
                    // region.
                    var risk_fm_HazardTask = GetEntities<T_HM_HAZARD_TASK>(t => true, nbf, new string[] { });
                    var HazardTaskIds = risk_fm_HazardTask.Select(t => t.ID).ToList();
                    sourceIds.AddRange(HazardTaskIds);
                    #endregion 职业危害辨识任务


                    #region 职业危害辨识记录表

                    // Hazard records use the same ID and STATUS columns, and their IDs join the
                    // shared pool.
                    var risk_fm_HazardRecord = GetEntities<T_HM_HAZARD_RECORD>(t => true, nbf, new string[] { });
                    var HazardRecordIds = risk_fm_HazardRecord.Select(t => t.ID).ToList();
                    sourceIds.AddRange(HazardRecordIds);
                    #endregion 职业危害辨识记录表


                    #region 评价结果表

                    // Evaluation results are the last records read with STATUS. The next
                    // assignment changes the field list before the task-analysis queries run.
                    var risk_fm_EvaluateResult = GetEntities<T_HM_EVALUATE_RESULT>(t => true, nbf, new string[] { });
                    var EvaluateResultIds = risk_fm_EvaluateResult.Select(t => t.ID).ToList();
                    sourceIds.AddRange(EvaluateResultIds);
                    #endregion 评价结果表




                    // The five task-analysis tables that follow keep completion in IS_PUBLISH.
                    // Their counts compare IS_PUBLISH with FOPreMeetingStatusEnum.Disposed, the
                    // same value that STATUS is compared with elsewhere.
                    nbf.SelectField = new List<string>() { "ID", "IS_PUBLISH" };

                    #region 作业任务识别

                    // Job-task identification records are read with ID and IS_PUBLISH.
                    var risk_fm_JobtaskIdentify = GetEntities<T_HM_JOBTASK_IDENTIFY>(t => true, nbf, new string[] { });
                    var JobtaskIdentifyIds = risk_fm_JobtaskIdentify.Select(t => t.ID).ToList();
                    sourceIds.AddRange(JobtaskIdentifyIds);
                    #endregion 作业任务识别




                    #region 作业任务识别分析

                    // Same columns as the query above; these IDs join the pool like every other
                    // set.
                    var risk_fm_OperationTaskDistinguishAnalyze = GetEntities<T_HM_OPERATION_TASK_DISTINGUISH_ANALYZE>(t => true, nbf, new string[] { });
                    var OperationTaskDistinguishAnalyzeIds = risk_fm_OperationTaskDistinguishAnalyze.Select(t => t.ID).ToList();
                    sourceIds.AddRange(OperationTaskDistinguishAnalyzeIds);
                    #endregion 作业任务识别分析

                    #region 一般任务分析

                    // Ordinary task analyses also use ID and IS_PUBLISH.
                    var risk_fm_OrdinaryTask = GetEntities<T_HM_ORDINARY_TASK_ANALYSIS>(t => true, nbf, new string[] { });
                    var OrdinaryTaskIds = risk_fm_OrdinaryTask.Select(t => t.ID).ToList();
                    sourceIds.AddRange(OrdinaryTaskIds);
                    #endregion 一般任务分析


                    #region 关键任务分析

                    // Crucial task analyses are read with the same two columns.
                    var risk_fm_CrucialTask = GetEntities<T_HM_CRUCIAL_TASK_ANALYSIS>(t => true, nbf, new string[] { });
                    var CrucialTaskIds = risk_fm_CrucialTask.Select(t => t.ID).ToList();
                    sourceIds.AddRange(CrucialTaskIds);
                    #endregion 关键任务分析

                    #region 许可任务分析

                    // License analyses are the last records read with IS_PUBLISH.
                    var risk_fm_License = GetEntities<T_HM_LICENSE_ANALYSIS>(t => true, nbf, new string[] { });
                    var LicenseIds = risk_fm_License.Select(t => t.ID).ToList();
                    sourceIds.AddRange(LicenseIds);
                    #endregion 许可任务分析

                    // File publications are read with ID alone. No status column is requested, and
                    // their counts below test only the overtime flag.
                    nbf.SelectField = new List<string>() { "ID" };
                    #region 作业任务分析文件发布

                    // These are the last IDs added, so sourceIds is complete once this line has
                    // run.
                    var risk_fm_FilePublish = GetEntities<T_HM_FILE_PUBLISH>(t => true, nbf, new string[] { });
                    var FilePublishIds = risk_fm_FilePublish.Select(t => t.ID).ToList();
                    sourceIds.AddRange(FilePublishIds);
                    #endregion 作业任务分析文件发布
                    // The shared filter is pointed at SOURCE_DATA_ID only after all source queries
                    // have run, because the notification query reuses it. SOURCE_DATA_ID is the
                    // only column the later matching reads.
                    nbf.SelectField = new List<string>() { "SOURCE_DATA_ID" };
                    // Keeps notifications in the 通知完成 state whose SOURCE_DATA_ID has a value and
                    // is among the pooled IDs; a null SOURCE_DATA_ID is dropped before Contains is
                    // reached. Matching is on the ID alone and does not check which table the
                    // record came from. Being in this list is what marks a source record as
                    // overtime in every region below.
                    var Notifications = GetEntities<T_FM_NOTIFICATION_TASK>(t => t.NOTICE_STATUS == (int)NOTICESTATUSENUM.通知完成, nbf).Where(t => t.SOURCE_DATA_ID.HasValue && sourceIds.Contains(t.SOURCE_DATA_ID.Value)).ToList();
                    // Stored analysis rows for the organisation are loaded once with a fresh
                    // filter, so they carry every column rather than the narrowed list. Each
                    // region looks up its own row here by module and form name and updates it.
                    // When more than one row matches, only the first is touched.
                    var biFormRuns = GetEntities<T_BI_FORM_RUN_ANALYSIS>(t => true, new BaseFilter(filter.OrgId)).ToList();
                    #region 年度风险评价计划审核表

                    // An empty plan list skips all counting and goes to the else branch, which
                    // still produces a row so the form shows zeros.
                    if (risk_fm_EvaluationPlan.Any())
                    {
                        foreach (var item in risk_fm_EvaluationPlan)
                        {
                            // FirstOrDefault only tests whether a match exists. A plan with
                            // several matching notifications is flagged exactly like one with a
                            // single match.
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            // Every plan ends this loop with IS_OVERTIME equal to 0 or 1, which
                            // the counts below rely on. The flag is set only on these loaded
                            // objects; they are not part of the batch that is saved.
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        // Example traced through the next lines: 5 plans, 2 disposed without a
                        // notification, 1 disposed with one, and 2 not disposed.
                        var total_qty = risk_fm_EvaluationPlan.Count();
                        // A plan is finished only when STATUS is Disposed. Among finished plans,
                        // IS_OVERTIME 0 means on time and 1 means overtime, so the two counts
                        // never overlap. In the example this count is 2.
                        var finish_qty = risk_fm_EvaluationPlan.Count(t => t.IS_OVERTIME==0 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        var over_finish_qty = risk_fm_EvaluationPlan.Count(t => t.IS_OVERTIME==1 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        // Everything not disposed falls here whatever its flag. In the example 5 −
                        // 2 − 1 = 2.
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        // Both finished counts make up the overall rate: (2 + 1) / 5 × 100 = 60,
                        // written as "60%". The cast to double keeps the integer division from
                        // truncating to 0.
                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        // The normal rate counts only on-time finishes: 2 / 5 × 100 = 40 gives
                        // "40%". The "0" format rounds to a whole number, so 1 of 3 gives 33.33
                        // shown as "33%", and 2 of 3 shows as "67%".
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // The row is found by the exact module and form-name strings. If they
                        // differed from the ones stored by earlier runs, a second row would be
                        // created instead of the old one being updated.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "年度风险评价计划审核表");
                        if (risk_info == null)
                        {
                            // A new row gets its fixed identity fields only here. NUM 1 gives this
                            // form's place among the thirteen risk-management rows.
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "年度风险评价计划审核表";
                            risk_info.NUM = 1;
                            // The organisation ID is set only on new rows. Rows found in biFormRuns
                            // already came from this organisation's filter.
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        // All six statistics are overwritten, whether the row is stored or new. A
                        // stored row keeps its NUM and other identity fields untouched.
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        // The row joins the batch that is saved at the end of the method.
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // This branch runs when no plans were read. It still refreshes the row so
                        // that a form whose table is now empty shows zeros rather than counts left
                        // from an earlier run.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "年度风险评价计划审核表");
                        if (risk_infos == null)
                        {
                            // A new row gets the same name and NUM 1 as in the non-empty branch,
                            // so both paths place the form at the same position.
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "年度风险评价计划审核表";
                            risk_infos.NUM = 1;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        // All quantities are zero and the rates are the literal "0%", which
                        // matches what the computed path would give for a total of zero.
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }
                    #endregion 年度风险评价计划审核表

                    #region 风险评价计划发布

                    // Release notices follow the same pattern; an empty list goes to the zero
                    // branch below.
                    if (risk_fm_NoticeRelease.Any())
                    {
                        foreach (var item in risk_fm_NoticeRelease)
                        {
                            // A release record is overtime as soon as any completed notification
                            // names its ID.
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_NoticeRelease.Count();
                        // Here RELEASE_STATUS must equal Disposed; records whose release state is
                        // anything else stay in the unfinished count.
                        var finish_qty = risk_fm_NoticeRelease.Count(t => t.IS_OVERTIME == 0 && t.RELEASE_STATUS == FOPreMeetingStatusEnum.Disposed);
                        var over_finish_qty = risk_fm_NoticeRelease.Count(t => t.IS_OVERTIME == 1 && t.RELEASE_STATUS == FOPreMeetingStatusEnum.Disposed);
                        // Example: 4 releases, 3 released with none flagged and 1 not released
                        // gives finished 3, overtime 0, unfinished 1, a rate of "75%" and a normal
                        // rate of "75%".
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // Looked up under 风险评价计划发布; a new row gets NUM 2.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "风险评价计划发布");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "风险评价计划发布";
                            risk_info.NUM = 2;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // With no release records the row for this form is reset to zeros.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "风险评价计划发布");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "风险评价计划发布";
                            risk_infos.NUM = 2;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }
                    #endregion 风险评价计划发布

                    #region 危险源/风险辨识任务

                    // Risk-identification tasks use STATUS, read through the ID and STATUS field
                    // list set for this group.
                    if (risk_fm_RiskTask.Any())
                    {
                        foreach (var item in risk_fm_RiskTask)
                        {
                            // The same presence test as in the other regions sets the overtime
                            // flag.
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_RiskTask.Count();
                        // Example: 2 tasks, both disposed, one named by a notification, gives
                        // finished 1 and overtime 1.
                        var finish_qty = risk_fm_RiskTask.Count(t => t.IS_OVERTIME == 0 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        var over_finish_qty = risk_fm_RiskTask.Count(t => t.IS_OVERTIME == 1 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        // Continuing that example: the overall rate is (1 + 1) / 2 × 100 = "100%"
                        // while the normal rate is 1 / 2 × 100 = "50%". The gap between the two
                        // rates is the share finished overtime.
                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // The form name contains a slash and has to be spelled identically in both
                        // branches, or the two paths would read and write different rows. A new
                        // row gets NUM 3.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "危险源/风险辨识任务");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "危险源/风险辨识任务";
                            risk_info.NUM = 3;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // The empty branch uses the same name and NUM 3.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "危险源/风险辨识任务");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "危险源/风险辨识任务";
                            risk_infos.NUM = 3;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }

                    #endregion 危险源/风险辨识任务

                    #region 危险源/风险辨识记录表

                    // Risk-identification records are summarised the same way, with STATUS as the
                    // finished test.
                    if (risk_fm_RiskRecord.Any())
                    {
                        foreach (var item in risk_fm_RiskRecord)
                        {
                            // Matching is by ID only, so a notification for any pooled record with
                            // this ID flags it.
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_RiskRecord.Count();
                        // Example: 3 records, none disposed, gives 0 finished, 0 overtime, 3
                        // unfinished, and both rates "0%". A record with a notification but
                        // without Disposed status is still unfinished.
                        var finish_qty = risk_fm_RiskRecord.Count(t => t.IS_OVERTIME == 0 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        var over_finish_qty = risk_fm_RiskRecord.Count(t => t.IS_OVERTIME == 1 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // Looked up under 危险源/风险辨识记录表; a new row gets NUM 4.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "危险源/风险辨识记录表");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "危险源/风险辨识记录表";
                            risk_info.NUM = 4;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // Empty branch for NUM 4.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "危险源/风险辨识记录表");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "危险源/风险辨识记录表";
                            risk_infos.NUM = 4;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }

                    #endregion 危险源/风险辨识记录表


                    #region 职业危害辨识

                    // Hazard-identification tasks; an empty list goes to the zero branch.
                    if (risk_fm_HazardTask.Any())
                    {
                        foreach (var item in risk_fm_HazardTask)
                        {
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_HazardTask.Count();
                        // STATUS must be Disposed for the record to count in either finished
                        // column.
                        var finish_qty = risk_fm_HazardTask.Count(t => t.IS_OVERTIME == 0 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        var over_finish_qty = risk_fm_HazardTask.Count(t => t.IS_OVERTIME == 1 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // The row name used here is 职业危害辨识任务. A new row gets NUM 5.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "职业危害辨识任务");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "职业危害辨识任务";
                            risk_info.NUM = 5;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // The empty branch uses the same name, so both paths update one row.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "职业危害辨识任务");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "职业危害辨识任务";
                            risk_infos.NUM = 5;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }
                    #endregion 职业危害辨识任务

                    #region 职业危害辨识记录表

                    // Hazard-identification records, counted on STATUS.
                    if (risk_fm_HazardRecord.Any())
                    {
                        foreach (var item in risk_fm_HazardRecord)
                        {
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_HazardRecord.Count();
                        var finish_qty = risk_fm_HazardRecord.Count(t => t.IS_OVERTIME == 0 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        // Example: 10 records, 6 disposed on time and 4 disposed overtime, gives 0
                        // unfinished, an overall rate of "100%" and a normal rate of "60%".
                        var over_finish_qty = risk_fm_HazardRecord.Count(t => t.IS_OVERTIME == 1 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // Looked up under 职业危害辨识记录表; a new row gets NUM 6.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "职业危害辨识记录表");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "职业危害辨识记录表";
                            risk_info.NUM = 6;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // Empty branch for NUM 6.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "职业危害辨识记录表");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "职业危害辨识记录表";
                            risk_infos.NUM = 6;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }
                    #endregion 职业危害辨识记录表


                    #region 评价结果表

                    // Evaluation results are the last form counted on STATUS.
                    if (risk_fm_EvaluateResult.Any())
                    {
                        foreach (var item in risk_fm_EvaluateResult)
                        {
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_EvaluateResult.Count();
                        // Example: 7 results, 5 disposed on time, gives 5 / 7 × 100 = 71.43, shown
                        // as "71%".
                        var finish_qty = risk_fm_EvaluateResult.Count(t => t.IS_OVERTIME == 0 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        var over_finish_qty = risk_fm_EvaluateResult.Count(t => t.IS_OVERTIME == 1 && t.STATUS == FOPreMeetingStatusEnum.Disposed);
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // Looked up under 评价结果表; a new row gets NUM 7.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "评价结果表");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "评价结果表";
                            risk_info.NUM = 7;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // Empty branch for NUM 7.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "评价结果表");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "评价结果表";
                            risk_infos.NUM = 7;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }
                    #endregion 评价结果表




                    #region 作业任务识别

                    // Job-task identification is the first form counted on IS_PUBLISH instead of a
                    // status column.
                    if (risk_fm_JobtaskIdentify.Any())
                    {
                        foreach (var item in risk_fm_JobtaskIdentify)
                        {
                            // The overtime test is the same presence check used for every form.
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_JobtaskIdentify.Count();
                        // A record counts as finished only when IS_PUBLISH equals Disposed. Its
                        // flag then decides which of the two finished columns it lands in.
                        var finish_qty = risk_fm_JobtaskIdentify.Count(t => t.IS_OVERTIME == 0 && t.IS_PUBLISH == FOPreMeetingStatusEnum.Disposed);
                        var over_finish_qty = risk_fm_JobtaskIdentify.Count(t => t.IS_OVERTIME == 1 && t.IS_PUBLISH == FOPreMeetingStatusEnum.Disposed);
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // Looked up under 作业任务识别; a new row gets NUM 8.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "作业任务识别");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "作业任务识别";
                            risk_info.NUM = 8;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // Empty branch for NUM 8.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "作业任务识别");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "作业任务识别";
                            risk_infos.NUM = 8;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }
                    #endregion 作业任务识别




                    #region 作业任务识别分析

                    // Operation-task identification analyses, counted on IS_PUBLISH.
                    if (risk_fm_OperationTaskDistinguishAnalyze.Any())
                    {
                        foreach (var item in risk_fm_OperationTaskDistinguishAnalyze)
                        {
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_OperationTaskDistinguishAnalyze.Count();
                        // Example: 8 analyses, 4 published on time and 2 overtime, gives 2
                        // unfinished, "75%" overall and "50%" normal.
                        var finish_qty = risk_fm_OperationTaskDistinguishAnalyze.Count(t => t.IS_OVERTIME == 0 && t.IS_PUBLISH == FOPreMeetingStatusEnum.Disposed);
                        var over_finish_qty = risk_fm_OperationTaskDistinguishAnalyze.Count(t => t.IS_OVERTIME == 1 && t.IS_PUBLISH == FOPreMeetingStatusEnum.Disposed);
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // Looked up under 作业任务识别分析; a new row gets NUM 9.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "作业任务识别分析");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "作业任务识别分析";
                            risk_info.NUM = 9;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // Empty branch for NUM 9.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "作业任务识别分析");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "作业任务识别分析";
                            risk_infos.NUM = 9;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }
                    #endregion 作业任务识别分析

                    #region 一般任务分析

                    // Ordinary task analyses, counted on IS_PUBLISH.
                    if (risk_fm_OrdinaryTask.Any())
                    {
                        foreach (var item in risk_fm_OrdinaryTask)
                        {
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_OrdinaryTask.Count();
                        // Flag 0 with IS_PUBLISH equal to Disposed counts as an on-time finish.
                        var finish_qty = risk_fm_OrdinaryTask.Count(t => t.IS_OVERTIME == 0 && t.IS_PUBLISH == FOPreMeetingStatusEnum.Disposed);
                        var over_finish_qty = risk_fm_OrdinaryTask.Count(t => t.IS_OVERTIME == 1 && t.IS_PUBLISH == FOPreMeetingStatusEnum.Disposed);
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // Looked up under 一般任务分析; a new row gets NUM 10.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "一般任务分析");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "一般任务分析";
                            risk_info.NUM = 10;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // Empty branch for NUM 10.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "一般任务分析");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "一般任务分析";
                            risk_infos.NUM = 10;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }
                    #endregion 一般任务分析


                    #region 关键任务分析

                    // Crucial task analyses, counted on IS_PUBLISH.
                    if (risk_fm_CrucialTask.Any())
                    {
                        foreach (var item in risk_fm_CrucialTask)
                        {
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_CrucialTask.Count();
                        // Example: 1 analysis, published with a matching notification, gives 0 on
                        // time, 1 overtime, "100%" overall and "0%" normal.
                        var finish_qty = risk_fm_CrucialTask.Count(t => t.IS_OVERTIME == 0 && t.IS_PUBLISH == FOPreMeetingStatusEnum.Disposed);
                        var over_finish_qty = risk_fm_CrucialTask.Count(t => t.IS_OVERTIME == 1 && t.IS_PUBLISH == FOPreMeetingStatusEnum.Disposed);
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // Looked up under 关键任务分析; a new row gets NUM 11.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "关键任务分析");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "关键任务分析";
                            risk_info.NUM = 11;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // Empty branch for NUM 11.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "关键任务分析");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "关键任务分析";
                            risk_infos.NUM = 11;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }
                    #endregion 关键任务分析

                    #region 许可任务分析

                    // License analyses are the last form counted on IS_PUBLISH.
                    if (risk_fm_License.Any())
                    {
                        foreach (var item in risk_fm_License)
                        {
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_License.Count();
                        // The same on-time rule applies: flag 0 and IS_PUBLISH equal to Disposed.
                        var finish_qty = risk_fm_License.Count(t => t.IS_OVERTIME == 0 && t.IS_PUBLISH == FOPreMeetingStatusEnum.Disposed);
                        var over_finish_qty = risk_fm_License.Count(t => t.IS_OVERTIME == 1 && t.IS_PUBLISH == FOPreMeetingStatusEnum.Disposed);
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // Looked up under 许可任务分析; a new row gets NUM 12.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "许可任务分析");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "许可任务分析";
                            risk_info.NUM = 12;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // Empty branch for NUM 12.
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "许可任务分析");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "许可任务分析";
                            risk_infos.NUM = 12;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }
                    #endregion 许可任务分析

                    #region 作业任务分析文件发布

                    // File publications have no status test, so being read at all is enough for a
                    // record to count as finished.
                    if (risk_fm_FilePublish.Any())
                    {
                        foreach (var item in risk_fm_FilePublish)
                        {
                            var items = Notifications.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                            if (items == null)
                            {
                                item.IS_OVERTIME = 0;
                            }
                            else
                            {
                                item.IS_OVERTIME = 1;
                            }
                        }
                        var total_qty = risk_fm_FilePublish.Count();
                        // Because every item was just set to 0 or 1, these two counts add up to
                        // the total. The unfinished count is therefore 0 and the overall rate is
                        // "100%" whenever the list is non-empty. Example: 4 files, 1 named by a
                        // notification, gives 3 on time, 1 overtime and a normal rate of "75%".
                        var finish_qty = risk_fm_FilePublish.Count(t => t.IS_OVERTIME == 0 );
                        var over_finish_qty = risk_fm_FilePublish.Count(t => t.IS_OVERTIME == 1 );
                        var unfinish_qty = total_qty - finish_qty - over_finish_qty;

                        double whole_rate = total_qty == 0 ? 0 : ((double)(finish_qty + over_finish_qty) / total_qty) * 100;
                        var finish_rate = whole_rate.ToString("0") + "%";
                        double normal = total_qty == 0 ? 0 : ((double)finish_qty / total_qty) * 100;
                        var normal_finish_rate = normal.ToString("0") + "%";
                        // Looked up under 作业任务分析文件发布; a new row gets NUM 13, the last position.
                        var risk_info = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "作业任务分析文件发布");
                        if (risk_info == null)
                        {
                            risk_info = new T_BI_FORM_RUN_ANALYSIS();
                            risk_info.MOUDLE_NAME = "风险管理";
                            risk_info.FORM_NAME = "作业任务分析文件发布";
                            risk_info.NUM = 13;
                            risk_info.ORG_ID = filter.OrgId;
                        }
                        risk_info.TOTAL_QTY = total_qty;
                        risk_info.FINISH_QTY = finish_qty;
                        risk_info.OVER_FINISH_QTY = over_finish_qty;
                        risk_info.UNFINISH_QTY = unfinish_qty;
                        risk_info.FINISH_RATE = finish_rate;
                        risk_info.NORMAL_FINISH_RATE = normal_finish_rate;
                        formAnalysis.Add(risk_info);
                    }
                    else
                    {
                        // Empty branch for NUM 13, which writes zeros and "0%".
                        var risk_infos = biFormRuns.FirstOrDefault(t => t.MOUDLE_NAME == "风险管理" && t.FORM_NAME == "作业任务分析文件发布");
                        if (risk_infos == null)
                        {
                            risk_infos = new T_BI_FORM_RUN_ANALYSIS();
                            risk_infos.MOUDLE_NAME = "风险管理";
                            risk_infos.FORM_NAME = "作业任务分析文件发布";
                            risk_infos.NUM = 13;
                            risk_infos.ORG_ID = filter.OrgId;
                        }
                        risk_infos.TOTAL_QTY = 0;
                        risk_infos.FINISH_QTY = 0;
                        risk_infos.OVER_FINISH_QTY = 0;
                        risk_infos.UNFINISH_QTY = 0;
                        risk_infos.FINISH_RATE = "0%";
                        risk_infos.NORMAL_FINISH_RATE = "0%";
                        formAnalysis.Add(risk_infos);
                    }
                    #endregion 作业任务分析文件发布

                    // The stamp and the save run inside the callback given to UnifiedCommit. Only
                    // formAnalysis is handed to the save; the overtime flags set on the source
                    // records are not part of it.
                    UnifiedCommit(() =>
                    {
                        // DateTime.Now is local server time and is read separately for each row,
                        // so rows from one run may differ by a fraction of a second.
                        formAnalysis.ForEach(t => t.ANALYSIS_DATE = DateTime.Now);
                        // With thirteen rows always present this check passes, and the batch holds
                        // both updated stored rows and newly created ones.
                        if (formAnalysis != null && formAnalysis.Any())
                            BantchSaveEntityNoCommit(formAnalysis);
                        return;
                    });

                }
                catch (Exception ex)
                {
                    // The original exception is rethrown as the inner exception of one that carries
                    // its message; the request path is added only when there is no stack trace.
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        throw new Exception("错误日志：[Message]" + ex.Message, ex);
                    // This message is prefixed with the request path, and unlike the throw above
                    // it does not keep the caught exception as an inner exception.
                    throw new Exception("【" + HttpContext.Request.Path + "】" + "错误日志：[Message]" + ex.Message);

                }
                // Reached only when no exception escaped the try block, so true means all thirteen
                // rows were handed to the save.
                return true;
            }, 0);

        }


    }
}
