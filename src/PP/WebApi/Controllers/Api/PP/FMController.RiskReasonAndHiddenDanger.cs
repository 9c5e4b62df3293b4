/*
 * Two POST actions recompute dashboard statistics and store them. CaculateRiskReason counts
 * submitted risk-content reasons for one year per department and risk reason, then adds child
 * counts into parent records, ordered so each level is filled before the level above it. It stamps
 * every record it touches with a run code and saves those records together with the sync task's
 * times. CaculateCorrect counts this year's hidden dangers per department, pairs them with
 * training-plan indicators for each GP statistic, and adds counts into parent rows. It then
 * replaces the organisation's undated and yearly indicator rows. Both actions run inside
 * SafeExecute, wrap any failure in a new exception, and commit through UnifiedCommit, using the
 * private helpers below to build records and load dictionaries.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using NORNEZA.WebApi.Models;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Api.Controllers;
using NORNEZA.PP.Domain.Entities.TK;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        #region 计算安全事故原因

        /// <summary>
        /// Recomputes the per-department, per-reason counts for a year and returns true. It also
        /// returns true early when there is nothing to count.
        /// </summary>
        [HttpPost]
        [Route("CaculateRiskReason")]
        public JsonActionResult<bool> CaculateRiskReason([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                try
                {
                    // The default period starts on January 1 of the current year. The period has
                    // no upper bound: every content reason created on or after dtMin is counted.
                    DateTime dtMin = Convert.ToDateTime(DateTime.Now.ToString("yyyy-01-01 00:00:00"));
                    #region 当参数1不为空时
                    // Parameter1 only moves the year. Any value in a year becomes January 1 of
                    // that year.
                    if (!string.IsNullOrEmpty(filter.Parameter1))
                    {
                        try
                        {
                            // A value Convert.ToDateTime cannot parse throws here, and the empty
                            // catch keeps the current-year default.
                            DateTime dt = Convert.ToDateTime(filter.Parameter1);
                            dtMin = Convert.ToDateTime(dt.ToString("yyyy-01-01 00:00:00"));
                        }
                        catch
                        {

                        }
                    }

                    #endregion
                    #region 基础数据
                    // Only ID and NAME are selected. Sorting by name fixes each reason's 1-based
                    // position, which is later written into NUMS for new records.
                    BaseFilter bf = new BaseFilter(filter.OrgId);
                    bf.SelectField = new List<string>() { "ID", "NAME" };
                    List<T_BS_RISK_REASON> reasons = GetEntities<T_BS_RISK_REASON>(e => !e.IS_DELETED, bf).OrderBy(e => e.NAME).ToList();
                    // Run code with minute precision. Every record touched in this run gets it,
                    // and both the child roll-ups and the final save select records by it. An
                    // older record that this run never touches keeps its previous code, so it is
                    // neither summed into a parent nor saved.
                    string CODE = DateTime.Now.ToString("yyyyMMddHHmm");

                    BaseFilter bfd = new BaseFilter(filter.OrgId);
                    bfd.SelectField = new List<string>() { "ID", "NAME", "DEPARTMENT_TYPE", "PARENT_ID" };
                    // Only enabled, non-deleted departments of the organisation take part.
                    // PARENT_ID is selected because the roll-ups find children through it.
                    IEnumerable<T_FM_DEPARTMENT> departments = GetEntities<T_FM_DEPARTMENT>(e => !e.IS_DELETED && e.ENABLE_STATUS == 0, bfd);
                    BaseFilter bfcr = new BaseFilter(filter.OrgId);
                    bfcr.SelectField = new List<string>() { "ID", "RISK_SUBMIT_CONTENT_ID", "RISK_REASON_ID", "Nav_RiskSubmitContent.DEPARTMENT_ID","Nav_RiskSubmitContent.ID" };

                    // Nav_RiskSubmitContent is included because both the filter and the counts
                    // below read the content's DEPARTMENT_ID. Reasons whose content has no
                    // department are left out.
                    IEnumerable<T_BS_RISK_SUBMIT_CONTENT_REASON> contentReasons = GetEntities<T_BS_RISK_SUBMIT_CONTENT_REASON>(e => e.CREATE_TIME.HasValue && e.CREATE_TIME.Value >= dtMin&&e.Nav_RiskSubmitContent.DEPARTMENT_ID.HasValue,bfcr, new string[] { "Nav_RiskSubmitContent" });

                    int YEAR = dtMin.Year;
                    // Existing records for the year with TYPE Org. A department/reason pair found
                    // here is updated in place instead of being created again.
                    List<T_BI_HOME_BSRISKREASON> records = GetEntities<T_BI_HOME_BSRISKREASON>(e => e.YEAR == YEAR && e.TYPE == BSCaculateType.Org).ToList();

                    // This return happens before the sync task is loaded. With no departments or
                    // no reasons, nothing is saved and the task's times are left unchanged.
                    if (departments == null || !departments.Any() || reasons == null || !reasons.Any()) return true;
                    #endregion

                    #region 初始化
                    // The sync task is looked up by the filter's Keyword. Its SYNC_PARAM is
                    // cleared, and its success and end times are written, in the same commit as
                    // the records.
                    T_FM_SYNC_TASK taskSync = GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                    if (taskSync.SYNC_PARAM != null)
                    {
                        taskSync.SYNC_PARAM = "";
                    }
                    taskSync.UPDATE_SUCCES_TIME = DateTime.Now;
                    // Each department below gets one record per reason, so a run touches
                    // departments × ReasonCount records. For example, 4 departments and 5 reasons
                    // give 20 records.
                    int ReasonCount = reasons.Count;
                    Guid perReasonID = Guid.Empty;
                    int CountVal = 0;
                    int CountAllVal = 0;
                    int numd = 0;
                    List<Guid> listSubDepID = new List<Guid>();
                    #endregion
                    #region 统计关联的
                    // NUMD is the department's 1-based position within its own type's ordered
                    // list, so the counter restarts for each type.
                    numd = 0;

                    //关联的部门
                    foreach (T_FM_DEPARTMENT itemD in departments.Where(e => e.DEPARTMENT_TYPE == (int)NORNEZA.BaseData.Domain.Enums.FMDepartmentType.relevance).OrderBy(e => e.NUM))
                    {
                        // Relevance departments are handled first because workshops later sum
                        // their children's records, and a child counts only once it carries this
                        // run's CODE.
                        numd++;
                        for (int i = 0; i < ReasonCount; i++)
                        {
                            perReasonID = reasons[i].ID;
                            // The lookup is by department and reason. New records are appended to
                            // records so that the workshop and sub-factory loops can find them
                            // through the CODE filter.
                            T_BI_HOME_BSRISKREASON br = records.FirstOrDefault(e => e.DEPARTMENT_ID == itemD.ID && e.SOURCEID == perReasonID);
                            if (br == null)
                            {
                                // NUMS is the reason's 1-based index in the name-ordered list and
                                // is set only when the record is created. The DEPARTMENT_TYPE
                                // passed here is overwritten by the named type assigned below.
                                br = GetRiskReason(2, dtMin.Year, itemD.ID, perReasonID, i + 1, filter.OrgId);
                                records.Add(br);

                            }
                            //统计
                            CountVal = contentReasons.Where(e => e.RISK_REASON_ID == perReasonID && e.Nav_RiskSubmitContent != null && e.Nav_RiskSubmitContent.DEPARTMENT_ID.HasValue && e.Nav_RiskSubmitContent.DEPARTMENT_ID.Value == itemD.ID).Count();
                            //加入基础属性
                            br.DEPARTMENT_TYPE = NORNEZA.BaseData.Domain.Enums.FMDepartmentType.relevance;
                            br.NUMD = numd;
                            // COUNT is replaced, not added to, so running again in the same year
                            // recomputes the figure from the loaded content reasons.
                            br.COUNT = CountVal;
                            // Stamping the record makes it eligible both for the parent roll-ups
                            // and for the final save.
                            br.CODE = CODE;
                        }
                    }
                    #endregion
                    #region 统计车间
                    numd = 0;

                    //车间
                    foreach (T_FM_DEPARTMENT itemD in departments.Where(e => e.DEPARTMENT_TYPE == (int)NORNEZA.BaseData.Domain.Enums.FMDepartmentType.workshop).OrderBy(e => e.NUM))
                    {
                        // The workshop position counter restarts from zero, as it did for the
                        // relevance departments.
                        numd++;
                        // These are the direct children of any type among the enabled departments.
                        // Only children whose records already carry this run's CODE add to the
                        // total, which here means relevance departments handled above.
                        listSubDepID = departments.Where(e => e.PARENT_ID.HasValue && e.PARENT_ID.Value == itemD.ID).Select(e => e.ID).ToList();
                        for (int i = 0; i < ReasonCount; i++)
                        {
                            perReasonID = reasons[i].ID;
                            // Same find-or-create step as for relevance departments. A new
                            // workshop record is appended so that the sub-factory loop can sum it.
                            T_BI_HOME_BSRISKREASON br = records.FirstOrDefault(e => e.DEPARTMENT_ID == itemD.ID && e.SOURCEID == perReasonID);
                            if (br == null)
                            {
                                // The passed type is overwritten with workshop further down, as in
                                // the other loops.
                                br = GetRiskReason(1, dtMin.Year, itemD.ID, perReasonID, i + 1, filter.OrgId);
                                records.Add(br);
                            }
                            //统计
                            CountVal = contentReasons.Where(e => e.RISK_REASON_ID == perReasonID && e.Nav_RiskSubmitContent != null && e.Nav_RiskSubmitContent.DEPARTMENT_ID.HasValue && e.Nav_RiskSubmitContent.DEPARTMENT_ID.Value == itemD.ID).Count();
                            //加入基础属性
                            CountAllVal = 0;
                            // A workshop with no enabled children keeps CountAllVal at 0, so its
                            // COUNT is just its own content-reason count.
                            if (listSubDepID != null && listSubDepID.Any())
                            {
                                // The query is lazy and is evaluated by Any and then by foreach.
                                // Both see the same records because the list is not changed in
                                // between.
                                IEnumerable<T_BI_HOME_BSRISKREASON> subRecords = records.Where(e => e.CODE == CODE && e.SOURCEID == perReasonID && listSubDepID.Contains(e.DEPARTMENT_ID));
                                if (subRecords != null && subRecords.Any())
                                {
                                    foreach (T_BI_HOME_BSRISKREASON item in subRecords)
                                    {
                                        // Children's COUNT values are already final for this run.
                                        // Each was overwritten when its record was stamped
                                        // earlier.
                                        CountAllVal = CountAllVal + item.COUNT;
                                    }
                                }
                            }

                            br.DEPARTMENT_TYPE = NORNEZA.BaseData.Domain.Enums.FMDepartmentType.workshop;
                            br.NUMD = numd;
                            // The workshop's own count plus its stamped children's counts. For
                            // example, own 1 with children at 3 and 2 gives 6.
                            br.COUNT = CountVal + CountAllVal;
                            br.CODE = CODE;
                        }
                    }
                    #endregion
                    #region 统计分厂
                    // Sub-factories come last among the rolled-up levels, so workshops and
                    // relevance departments under them already hold this run's totals.
                    numd = 0;

                    //分厂
                    foreach (T_FM_DEPARTMENT itemD in departments.Where(e => e.DEPARTMENT_TYPE == (int)NORNEZA.BaseData.Domain.Enums.FMDepartmentType.subFactory).OrderBy(e => e.NUM))
                    {
                        numd++;
                        // The direct children summed here are the workshops and relevance
                        // departments stamped above. A relevance department under a workshop
                        // reaches the sub-factory only through that workshop's total, so it is not
                        // counted twice.
                        listSubDepID = departments.Where(e => e.PARENT_ID.HasValue && e.PARENT_ID.Value == itemD.ID).Select(e => e.ID).ToList();
                        for (int i = 0; i < ReasonCount; i++)
                        {
                            perReasonID = reasons[i].ID;
                            T_BI_HOME_BSRISKREASON br = records.FirstOrDefault(e => e.DEPARTMENT_ID == itemD.ID && e.SOURCEID == perReasonID);
                            if (br == null)
                            {
                                // As in the other loops, this type argument only matters until the
                                // named type is assigned below.
                                br = GetRiskReason(0, dtMin.Year, itemD.ID, perReasonID, i + 1, filter.OrgId);
                                records.Add(br);
                            }
                            //统计
                            CountVal = contentReasons.Where(e => e.RISK_REASON_ID == perReasonID && e.Nav_RiskSubmitContent != null && e.Nav_RiskSubmitContent.DEPARTMENT_ID.HasValue && e.Nav_RiskSubmitContent.DEPARTMENT_ID.Value == itemD.ID).Count();
                            //加入基础属性
                            CountAllVal = 0;
                            // With no children, the sub-factory's COUNT equals its own count.
                            if (listSubDepID != null && listSubDepID.Any())
                            {
                                IEnumerable<T_BI_HOME_BSRISKREASON> subRecords = records.Where(e => e.CODE == CODE && e.SOURCEID == perReasonID && listSubDepID.Contains(e.DEPARTMENT_ID));
                                if (subRecords != null && subRecords.Any())
                                {
                                    foreach (T_BI_HOME_BSRISKREASON item in subRecords)
                                    {
                                        CountAllVal = CountAllVal + item.COUNT;
                                    }
                                }
                            }
                            br.DEPARTMENT_TYPE = NORNEZA.BaseData.Domain.Enums.FMDepartmentType.subFactory;
                            br.NUMD = numd;
                            // Same own-plus-children sum. For example, own 0 with two workshops at
                            // 6 and 4 gives 10.
                            br.COUNT = CountVal + CountAllVal;
                            br.CODE = CODE;
                        }
                    }
                    #endregion
                    #region 统计科室
                    // Only departments with no parent are handled here, and they are not summed
                    // from children.
                    numd = 0;


                    //科室
                    foreach (T_FM_DEPARTMENT itemD in departments.Where(e => e.DEPARTMENT_TYPE == (int)NORNEZA.BaseData.Domain.Enums.FMDepartmentType.dept && (!e.PARENT_ID.HasValue)))
                    {
                        // Top-level departments are not ordered by NUM, so their NUMD follows the
                        // enumeration order of departments.
                        numd++;
                        for (int i = 0; i < ReasonCount; i++)
                        {
                            perReasonID = reasons[i].ID;
                            T_BI_HOME_BSRISKREASON br = records.FirstOrDefault(e => e.DEPARTMENT_ID == itemD.ID && e.SOURCEID == perReasonID);
                            if (br == null)
                            {
                                // A new record for a top-level department, created with NUMS set
                                // from the reason's position like the others.
                                br = GetRiskReason(3, dtMin.Year, itemD.ID, perReasonID, i + 1, filter.OrgId);
                                records.Add(br);
                            }
                            //统计
                            CountVal = contentReasons.Where(e => e.RISK_REASON_ID == perReasonID).Count();
                            //加入基础属性
                            br.DEPARTMENT_TYPE = NORNEZA.BaseData.Domain.Enums.FMDepartmentType.dept;
                            br.NUMD = numd;
                            // Here CountVal was counted across every loaded content reason with
                            // this reason, whatever its department. Each top-level department
                            // therefore gets the organisation-wide total for the period.
                            br.COUNT = CountVal;
                            br.CODE = CODE;
                        }
                    }
                    #endregion
                    // Lazy selection of every record stamped in this run, whether new or updated.
                    // It is evaluated inside the commit.
                    IEnumerable<T_BI_HOME_BSRISKREASON> UpdateResult = records.Where(e => e.CODE == CODE);
                    taskSync.TASK_END_TIME = DateTime.Now;
                    // The task update and the batch save happen in one unified commit. An
                    // exception inside reaches the catch below and is rethrown.
                    UnifiedCommit(() =>
                    {
                        if (taskSync != null)
                            UpdateEntityNoCommit(taskSync);
                        if (UpdateResult != null && UpdateResult.Any())
                            BantchSaveEntityNoCommit(UpdateResult);
                    });
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown with its message and the original exception, or with
                    // the request path and message when no trace exists. SafeExecute receives it
                    // instead of a false result.
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        throw new Exception("错误日志：[Message]" + ex.Message, ex);
                    else
                        throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message);
                }

                // True is returned only after the commit has finished or when the run returned
                // early above.
                return true;
            });

        }
        #endregion

        #region 隐患统计
        /// <summary>
        /// Rebuilds the home indicator rows for every GP statistic, pairing training-plan figures
        /// with counts of this year's hidden dangers.
        /// </summary>
        [HttpPost]
        [Route("CaculateCorrect")]
        public JsonActionResult<bool> CaculateCorrect([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                try
                {
                    #region 初始化数据
                    #region T_FM_DEPARTMENT
                    // NUM is selected so that the placeholder parent used below has the same shape
                    // as a real department.
                    BaseFilter bf = new BaseFilter(filter.OrgId);
                    bf.SelectField = new List<string>() { "ID", "NAME", "DEPARTMENT_TYPE", "PARENT_ID", "NUM" };
                    List<T_FM_DEPARTMENT> lstAllDepts = GetEntities<T_FM_DEPARTMENT>(e => e.ENABLE_STATUS == (int)FMEnableStatusEnum.Enable && !e.IS_DELETED, bf).ToList();
                    // Five department types are collected. A department of any other type is
                    // dropped by the ContainsKey check, but it stays in lstAllDepts for parent
                    // lookups.
                    Dictionary<FMDepartmentType, List<T_FM_DEPARTMENT>> depdic = new Dictionary<FMDepartmentType, List<T_FM_DEPARTMENT>> {
                        { FMDepartmentType.workshop,new List<T_FM_DEPARTMENT>()},
                        { FMDepartmentType.subFactory,new List<T_FM_DEPARTMENT>()},
                        { FMDepartmentType.dept,new List<T_FM_DEPARTMENT>()},
                        { FMDepartmentType.relevance,new List<T_FM_DEPARTMENT>()},
                        { FMDepartmentType.Department,new List<T_FM_DEPARTMENT>()},
                    };
                    // Each department goes into the bucket of its DEPARTMENT_TYPE.
                    lstAllDepts.ForEach(a =>
                    {
                        if (depdic.ContainsKey((FMDepartmentType)a.DEPARTMENT_TYPE))
                            depdic[(FMDepartmentType)a.DEPARTMENT_TYPE].Add(a);
                    });
                    #endregion

                    #region T_FM_HIDDEN_DANGER
                    ExpressionFilters<T_FM_HIDDEN_DANGER> fs = new ExpressionFilters<T_FM_HIDDEN_DANGER>();
                    // Only hidden dangers created in the current calendar year and not cancelled
                    // are counted.
                    fs.Add(e => !e.IS_DELETED && e.STATUS != HiddenDangerStatus.canceled && e.CREATE_TIME.Value.Date.Year == DateTime.Now.Year);
                    BaseFilter bfduic = new BaseFilter();
                    bfduic.SelectField = new string[] { "ID", "DNAME", "DEPARTMENT_ID", "CREATE_TIME", "STATUS" };
                    // The results are grouped by department just below. A department missing from
                    // that dictionary has no hidden dangers this year and counts as 0.
                    var results = GetEntities<T_FM_HIDDEN_DANGER>(fs, bfduic);

                    // 按部门ID分组，统计每个部门的隐患数量
                    Dictionary<Guid, List<T_FM_HIDDEN_DANGER>> dicNtic = results.GroupBy(a => a.DEPARTMENT_ID).ToDictionary(a => a.Key, a => a.ToList());
                    #endregion

                    // This assigns a static selection on CollectionholidayController that is
                    // shared across requests: the holiday entries whose POSITION falls in the
                    // current year.
                    CollectionholidayController.CollectionholidaySelect = CollectionholidayController.Collectionholiday.Where(e => e.POSITION != null && e.POSITION.Value.Year == DateTime.Now.Year).ToSafetyList();

                    List<T_BI_HOME_INDICATOR> listHomeData = new List<T_BI_HOME_INDICATOR>();
                    DateTime nowDate = DateTime.Now.Date;

                    // The statistics to fill are the non-deleted targets whose TARGET_TYPE is the
                    // GP description. Each one yields its own set of rows.
                    List<IndicatorTarget> targetList = GetTargetList(FMTargetType.GP.GetDescription());
                    // Indicators are grouped by account type, and accounts by account type,
                    // indicator kind and department. Both cover the departments in all five
                    // buckets.
                    Dictionary<QxptAccountType, List<T_PP_TRAINING_PLAN_INDICATOR>> tpindic = GetTargetList(QxptTargetQueryType.Plan_Peopel.GetDescription(), depdic, filter.OrgId);
                    Dictionary<QxptAccountType, Dictionary<IndicatorTargetType, Dictionary<Guid, List<T_PP_TRAINING_PLAN_INDICATOR_ACCOUNT>>>> tpiadic = GetTargetAccountList(QxptTargetQueryType.Plan_Peopel.GetDescription(), depdic, filter.OrgId);


                    // Depts are reached only as children of workshops, and relevance departments
                    // are also handled as roll-up sources.
                    List<T_FM_DEPARTMENT> depsDept = depdic[FMDepartmentType.dept];
                    List<T_FM_DEPARTMENT> depsRelevances = depdic[FMDepartmentType.relevance];
                    #endregion

                    #region 统计数据
                    //准备所有数据
                    foreach (var item in targetList)
                    {
                        #region 获取所有要计算的数据
                        List<T_PP_TRAINING_PLAN_INDICATOR> indicList;
                        // A statistic whose QXPT_TYPE has no indicators is skipped and produces no
                        // rows.
                        if (tpindic.ContainsKey(item.QXPT_TYPE))
                        {
                            indicList = tpindic[item.QXPT_TYPE];
                        }
                        else
                        {
                            continue;
                        }
                        Dictionary<IndicatorTargetType, Dictionary<Guid, List<T_PP_TRAINING_PLAN_INDICATOR_ACCOUNT>>> tpiadicitem;
                        // A statistic is also skipped when its account type has no accounts, even
                        // if indicators exist.
                        if (tpiadic.ContainsKey(item.QXPT_TYPE))
                        {
                            tpiadicitem = tpiadic[item.QXPT_TYPE];
                        }
                        else
                        {
                            continue;
                        }


                        #endregion

                        #region 准备所有部门

                        // Workshops, then relevance departments, drive this loop. Depts
                        // contribute through the branches below.
                        foreach (var ditem in depdic[FMDepartmentType.workshop].Concat(depsRelevances))
                        {                            
                            // hdSum starts as the department's own hidden-danger count, or 0 when
                            // it has none.
                            Decimal hdSum = 0;//隐患计算变量
                            if (dicNtic.ContainsKey(ditem.ID))
                            {
                                hdSum = dicNtic[ditem.ID].Count();
                            }

                            T_PP_TRAINING_PLAN_INDICATOR itemTrain = null;
                            // Only accounts of the TYPE kind link a department to its indicator.
                            if (tpiadicitem.ContainsKey(IndicatorTargetType.TYPE))
                            {
                                if (tpiadicitem[IndicatorTargetType.TYPE].ContainsKey(ditem.ID))
                                {
                                    var tyt = tpiadicitem[IndicatorTargetType.TYPE][ditem.ID];
                                    if (tyt != null && tyt.Any())
                                    {

                                        // The department's first TYPE account selects the
                                        // indicator with the same account and department. When
                                        // there is no match, no row of the department's own is
                                        // added here.
                                        itemTrain = indicList.FirstOrDefault(e => e.Nav_Account.ACCOUNT_ID == tyt.FirstOrDefault().ACCOUNT_ID && e.DEPARTMENT_ID == ditem.ID);
                                    }
                                }
                            }
                            // This row carries only PERSONNUM and the hidden-danger count. All
                            // RESULT fields stay null.
                            if (itemTrain != null)
                            {
                                listHomeData.Add(new T_BI_HOME_INDICATOR
                                {
                                    STATISTICS_ID = item.STATISTICS_ID,
                                    DEPARTMENT_NAME = ditem.NAME,
                                    DEPARTMENT_ID = ditem.ID,
                                    ORG_ID = filter.OrgId,
                                    UPDATETIME = nowDate,
                                    RESULT1 = null,
                                    RESULT2 = null,
                                    RESULT3 = null,
                                    RESULT4 = null,
                                    RESULT5 = null,
                                    RESULT6 = null,
                                    RESULT7 = null,
                                    RESULT8 = null,
                                    RESULT9 = null,
                                    RESULT10 = null,
                                    RESULT11 = null,
                                    RESULT12 = null,
                                    PERSONNUM = ToNullable(itemTrain.PERSON_NUMBER),
                                    TEXT = hdSum
                                });
                            }
                            //向上汇总是否为流程化组织关联部门
                            var relevanceItem = depsRelevances.Where(a => a.ID == ditem.ID).FirstOrDefault();//判断部门是否为关联部门
                            // A relevance department is rolled up into its parent instead of
                            // being split into children.
                            if (relevanceItem != null)//是
                            {                                
                                // The parent is looked up among all enabled departments. When it
                                // is missing, a placeholder with Guid.Empty and NUM 999 stands in,
                                // so every orphaned relevance department adds into one shared
                                // placeholder row per statistic.
                                var destinationAssociation = lstAllDepts.Where(a => a.ID == relevanceItem.PARENT_ID).FirstOrDefault() ?? new T_FM_DEPARTMENT() { ID = Guid.Empty, NAME = "资源为空，无对应班组", NUM = 999 };//获取该部门对应上级科室

                                // When a row already exists for this statistic and parent, the
                                // same object from listHomeData is reused, so the addition below
                                // changes it in place. For example, a parent row at 4 plus hdSum 3
                                // becomes 7.
                                T_BI_HOME_INDICATOR home_Indicator =
                                       listHomeData.Where(a => a.STATISTICS_ID == item.STATISTICS_ID)
                                       .Where(a => a.DEPARTMENT_ID == destinationAssociation.ID).FirstOrDefault() ??
                                       new T_BI_HOME_INDICATOR()
                                       {
                                           STATISTICS_ID = item.STATISTICS_ID,
                                           DEPARTMENT_NAME = destinationAssociation.NAME,
                                           DEPARTMENT_ID = destinationAssociation.ID,
                                           ORG_ID = filter.OrgId,
                                           UPDATETIME = nowDate,
                                           RESULT1 = null,
                                           RESULT2 = null,
                                           RESULT3 = null,
                                           RESULT4 = null,
                                           RESULT5 = null,
                                           RESULT6 = null,
                                           RESULT7 = null,
                                           RESULT8 = null,
                                           RESULT9 = null,
                                           RESULT10 = null,
                                           RESULT11 = null,
                                           RESULT12 = null,
                                           PERSONNUM = null,
                                           TEXT = 0
                                       };

                                //加上本部门流程化组织关联的解析隐患数据
                                home_Indicator.TEXT = home_Indicator.TEXT + hdSum;

                                // Only a newly built row is added, so each statistic gets one
                                // roll-up row per parent.
                                if (!listHomeData.Any(a => a.DEPARTMENT_ID == home_Indicator.DEPARTMENT_ID && a.STATISTICS_ID == home_Indicator.STATISTICS_ID))
                                {
                                    listHomeData.Add(home_Indicator);
                                }
                            }
                            else
                            {
                                //科室+班组
                                List<T_FM_DEPARTMENT> listChild = depsDept.Where(e => e.PARENT_ID == ditem.ID).ToList();
                                // A workshop with no dept children adds nothing beyond the row
                                // created above, if any.
                                if (listChild != null && listChild.Any())
                                {
                                    if (tpiadicitem.ContainsKey(IndicatorTargetType.TYPE))
                                    {


                                        // For each child, hdSum keeps growing as a running total
                                        // that starts from the workshop's own count.
                                        var tyt = tpiadicitem[IndicatorTargetType.TYPE];                                        
                                        foreach (var itemChild in listChild)
                                        {
                                            if (dicNtic.ContainsKey(itemChild.ID))
                                            {
                                                // The child's hidden dangers are added before its
                                                // row is built, so that row's TEXT includes every
                                                // child up to and including this one.
                                                hdSum += dicNtic[itemChild.ID].Count();
                                            }
                                            if (tpiadicitem[IndicatorTargetType.TYPE].ContainsKey(itemChild.ID))
                                            {
                                                // As with the workshop itself, the child's first
                                                // TYPE account selects its indicator.
                                                var tytitem = tyt[itemChild.ID];
                                                T_PP_TRAINING_PLAN_INDICATOR itemTrain_Dept = null;
                                                if (tytitem != null && tytitem.Any())
                                                {
                                                    itemTrain_Dept = indicList.FirstOrDefault(e => e.Nav_Account.ACCOUNT_ID == tytitem.FirstOrDefault().ACCOUNT_ID && e.DEPARTMENT_ID == itemChild.ID);
                                                }
                                                if (itemTrain_Dept != null)
                                                {
                                                    // The row is filed under the workshop's ID and name,
                                                    // not the child's, and one row is added per child
                                                    // with an indicator. For example, own 2, then child
                                                    // A at 3 gives TEXT 5, then child B at 1 gives TEXT
                                                    // 6.
                                                    listHomeData.Add(new T_BI_HOME_INDICATOR
                                                    {
                                                        STATISTICS_ID = item.STATISTICS_ID,
                                                        DEPARTMENT_NAME = ditem.NAME,
                                                        DEPARTMENT_ID = ditem.ID,
                                                        ORG_ID = filter.OrgId,
                                                        UPDATETIME = nowDate,
                                                        RESULT1 = ToNullable(itemTrain_Dept.ACTUAL_ATTENDANCE_RATE),
                                                        RESULT2 = ToNullable(itemTrain_Dept.ACTUAL_ATTENDANCE_AVERAGE),
                                                        RESULT3 = ToNullable(itemTrain_Dept.EXAMINATION_PASS_RATE),
                                                        RESULT4 = ToNullable(itemTrain_Dept.POST_QUALIFICATION_RATE),
                                                        RESULT5 = ToNullable(itemTrain_Dept.SHOULD_ATTENDANCE_AVERAGE),
                                                        RESULT6 = null,
                                                        RESULT7 = null,
                                                        RESULT8 = null,
                                                        RESULT9 = null,
                                                        RESULT10 = null,
                                                        RESULT11 = null,
                                                        RESULT12 = null,
                                                        PERSONNUM = ToNullable(itemTrain_Dept.PERSON_NUMBER),
                                                        TEXT = hdSum
                                                    });
                                                }
                                            }
                                        }
                                    }
                                    else//隐患没有针对班组,统计科室
                                    {
                                        // This branch runs only when there are no TYPE accounts,
                                        // so no row of the workshop's own was added above. hdSum
                                        // is recomputed here as the workshop's own count.
                                        if (dicNtic.ContainsKey(ditem.ID))
                                        {
                                            hdSum = dicNtic[ditem.ID].Count();
                                        }
                                        // The row holds only the hidden-danger count, with no
                                        // training figures.
                                        listHomeData.Add(new T_BI_HOME_INDICATOR
                                        {
                                            STATISTICS_ID = item.STATISTICS_ID,
                                            DEPARTMENT_NAME = ditem.NAME,
                                            DEPARTMENT_ID = ditem.ID,
                                            ORG_ID = filter.OrgId,
                                            UPDATETIME = nowDate,
                                            RESULT1 = null,
                                            RESULT2 = null,
                                            RESULT3 = null,
                                            RESULT4 = null,
                                            RESULT5 = null,
                                            RESULT6 = null,
                                            RESULT7 = null,
                                            RESULT8 = null,
                                            RESULT9 = null,
                                            RESULT10 = null,
                                            RESULT11 = null,
                                            RESULT12 = null,
                                            PERSONNUM = null,
                                            TEXT = hdSum
                                        });
                                        #region 科室向上汇总
                                        // A workshop with a parent also adds its count into the
                                        // parent's row for this statistic.
                                        if (ditem.PARENT_ID != null)
                                        {
                                            // When the parent is not among the enabled
                                            // departments, the fallback is a department whose name
                                            // equals the placeholder text. If there is none, no
                                            // roll-up happens.
                                            T_FM_DEPARTMENT destinationWorkshop = lstAllDepts.Where(a => a.ID == ditem.PARENT_ID).FirstOrDefault() ?? lstAllDepts.Where(a => a.NAME == "资源为空，无对应班组").FirstOrDefault();
                                            if (destinationWorkshop != null)
                                            {                                                                                        

                                                // Reusing an existing row adds into it in place.
                                                // Otherwise a new row starts at 0 and is added once
                                                // below.
                                                T_BI_HOME_INDICATOR home_IndicatorDept =
                                                       listHomeData.Where(a => a.STATISTICS_ID == item.STATISTICS_ID)
                                                       .Where(a => a.DEPARTMENT_ID == destinationWorkshop.ID).FirstOrDefault() ??
                                                       new T_BI_HOME_INDICATOR()
                                                       {
                                                           STATISTICS_ID = item.STATISTICS_ID,
                                                           DEPARTMENT_NAME = destinationWorkshop.NAME,
                                                           DEPARTMENT_ID = destinationWorkshop.ID,
                                                           ORG_ID = filter.OrgId,
                                                           UPDATETIME = nowDate,
                                                           RESULT1 = null,
                                                           RESULT2 = null,
                                                           RESULT3 = null,
                                                           RESULT4 = null,
                                                           RESULT5 = null,
                                                           RESULT6 = null,
                                                           RESULT7 = null,
                                                           RESULT8 = null,
                                                           RESULT9 = null,
                                                           RESULT10 = null,
                                                           RESULT11 = null,
                                                           RESULT12 = null,
                                                           PERSONNUM = null,
                                                           TEXT = 0
                                                       };

                                                //加上本部门下级科室解析隐患数据
                                                home_IndicatorDept.TEXT = home_IndicatorDept.TEXT + hdSum;

                                                if (!listHomeData.Any(a => a.DEPARTMENT_ID == home_IndicatorDept.DEPARTMENT_ID && a.STATISTICS_ID == home_IndicatorDept.STATISTICS_ID))
                                                {
                                                    listHomeData.Add(home_IndicatorDept);
                                                }
                                            }
                                        }
                                        #endregion
                                    }
                                }
                            }

                        }
                        #endregion



                    }
                    #endregion





                    // Existing rows for the org are replaced: those with no year, and yearly rows
                    // (no quarter or month) of the year of the new rows' date.
                    List<T_BI_HOME_INDICATOR> homedatas = this.GetEntities<T_BI_HOME_INDICATOR>(e => e.ORG_ID == filter.OrgId && (e.YEAR == null ||
                        (e.YEAR.Value == nowDate.Year
                        && e.QUARTER == null
                        && e.MONTH == null))).ToList();
                    // New rows are saved and the old ones deleted in one commit. homedatas was
                    // materialised before the save, so it holds only rows that existed earlier.
                    UnifiedCommit(() =>
                    {
                        this.BantchSaveEntityNoCommit<T_BI_HOME_INDICATOR>(listHomeData);
                        if (homedatas != null && homedatas.Any())
                        {
                            base.BatchDeleteEntityByDataListNoCommit(homedatas);
                        }
                    });
                }
                catch (Exception ex)
                {
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        throw new Exception("错误日志：[Message]" + ex.Message, ex);
                    else
                        throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message);
                }

                // True is returned only after the commit completes, and any exception has already
                // been rethrown by then.
                return true;
            });
        }

        #endregion

        /// <summary>
        /// 获取实例化后的T_BI_HOME_BSRISKREASON
        /// </summary>
        private T_BI_HOME_BSRISKREASON GetRiskReason(int DEPARTMENT_TYPE, int YEAR, Guid DEPARTMENT_ID, Guid SOURCEID, int NUMS, Guid? ORG_ID, int SOURCEVAL = 0, int MONTH = 0, BSCaculateType TYPE = BSCaculateType.Org)
        {
            // The record is built in memory only. The caller appends it to its list, and it is
            // saved only if it is stamped with the run's CODE.
            T_BI_HOME_BSRISKREASON record = new T_BI_HOME_BSRISKREASON();
            // A fresh ID and the current time are set at creation. Records that already exist keep
            // their own ID and creation time.
            record.ID = Guid.NewGuid();
            record.ORG_ID = ORG_ID;
            record.CREATE_TIME = DateTime.Now;
            // The integer is cast straight to FMDepartmentType, and the callers in this file then
            // overwrite it with a named value.
            record.DEPARTMENT_TYPE = (FMDepartmentType)DEPARTMENT_TYPE;
            record.TYPE = TYPE;
            record.YEAR = YEAR;
            // With the defaults, SOURCEVAL and MONTH are 0 and TYPE is Org, which matches the
            // filter CaculateRiskReason uses to find existing records.
            record.MONTH = MONTH;
            record.DEPARTMENT_ID = DEPARTMENT_ID;
            record.SOURCEID = SOURCEID;
            record.SOURCEVAL = SOURCEVAL;
            record.NUMS = NUMS;
            return record;
        }

        /// <summary>
        /// The statistics shown on the screen of this target type.
        /// </summary>
        private List<IndicatorTarget> GetTargetList(string targetType)
        {
            // Non-deleted targets whose TARGET_TYPE equals the given text.
            return GetEntities<IndicatorTarget>(e => !e.IS_DELETED && e.TARGET_TYPE == targetType).ToList();
        }

        /// <summary>
        /// The organisation's training-plan indicators of these departments, with their accounts,
        /// by account type. The indicator tables hold the figures of one query type only.
        /// </summary>
        private Dictionary<QxptAccountType, List<T_PP_TRAINING_PLAN_INDICATOR>> GetTargetList(string queryType, Dictionary<FMDepartmentType, List<T_FM_DEPARTMENT>> departments, Guid? orgId)
        {
            // The IDs are cast to Guid? so that Contains can be compared against the nullable
            // DEPARTMENT_ID of indicators.
            List<Guid?> departmentIds = departments.Values.SelectMany(e => e).Select(e => (Guid?)e.ID).ToList();
            // Nav_Account is included because both the filter and the grouping read it. Indicators
            // without an account are left out, and each key holds every indicator of that account
            // type.
            return GetEntities<T_PP_TRAINING_PLAN_INDICATOR>(e => !e.IS_DELETED && e.Nav_Account != null && departmentIds.Contains(e.DEPARTMENT_ID), new BaseFilter(orgId), "Nav_Account")
                .GroupBy(e => e.Nav_Account.QXPT_TYPE).ToDictionary(e => e.Key, e => e.ToList());
        }

        /// <summary>
        /// The organisation's indicator accounts of these departments, by account type, indicator
        /// kind and department.
        /// </summary>
        private Dictionary<QxptAccountType, Dictionary<IndicatorTargetType, Dictionary<Guid, List<T_PP_TRAINING_PLAN_INDICATOR_ACCOUNT>>>> GetTargetAccountList(string queryType, Dictionary<FMDepartmentType, List<T_FM_DEPARTMENT>> departments, Guid? orgId)
        {
            // The IDs come from every bucket, so workshops, sub-factories, depts, relevance and
            // plain departments are all covered.
            List<Guid> departmentIds = departments.Values.SelectMany(e => e).Select(e => e.ID).ToList();
            // The accounts are nested three levels deep: account type, then indicator kind, then
            // department. CaculateCorrect reads the first account in a department's list.
            return GetEntities<T_PP_TRAINING_PLAN_INDICATOR_ACCOUNT>(e => !e.IS_DELETED && departmentIds.Contains(e.DEPARTMENT_ID), new BaseFilter(orgId))
                .GroupBy(e => e.QXPT_TYPE).ToDictionary(e => e.Key, e => e.GroupBy(a => a.TARGET_TYPE)
                .ToDictionary(a => a.Key, a => a.GroupBy(d => d.DEPARTMENT_ID).ToDictionary(d => d.Key, d => d.ToList())));
        }

        /// <summary>
        /// Wraps a struct value as Nullable&lt;T&gt; so that non-nullable indicator figures can
        /// fill the nullable RESULT and PERSONNUM fields. It never returns null.
        /// </summary>
        private static T? ToNullable<T>(T value) where T : struct
        {
            return value;
        }
    }
}
