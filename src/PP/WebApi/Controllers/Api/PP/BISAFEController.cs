/*
 * Rebuilds safety-check statistics tables through three POST actions and stores them for later
 * reading. AddSafeInfo takes finished rows from IBIBSSafeCheckService and puts them in place of
 * the org's stored rows. AddSafeInfoYear and AddDepartmentSafeInfoYear compute their yearly and
 * monthly counts from safety-check and hazard records. Each action turns filter.Parameter1 into a
 * reference time (the yearly ones also get a month window, through GetParmInfo) and stamps the
 * sync task found by filter.Keyword. It then writes every change inside one UnifiedCommit call and
 * logs the number of rows it touched through SyncLogDetailService. The two SetVal overloads hold
 * the per-month counting that the yearly actions share.
 */
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// Each action below is reached under api/PP/BISAFE with an HTTP POST. The query and save
    /// helpers it calls (GetEntities, GetCount, GetEntity, UnifiedCommit and the Bantch… methods)
    /// are inherited from AuthorizeApiController.
    /// </summary>
    [Route("api/PP/BISAFE")]
    [TypeFilter(typeof(CustomActionFilterAttribute))]
    public class BISAFEController : AuthorizeApiController<T_BI_BSSAFECHECK>
    {
        #region 构造

        /// <summary>
        /// Supplies the computed rows for AddSafeInfo; the yearly actions do not call it.
        /// </summary>
        private IBIBSSafeCheckService SafeCheckService { get; set; }
        /// <summary>
        /// Receives one entry after each commit, holding the row count and the raw Parameter1 text,
        /// so the parameter a caller sent can be matched to what was written.
        /// </summary>
        private IFMSyncLogDetailService SyncLogDetailService { get; set; }


        /// <summary>
        /// The container injects both services. The sync log service records how many rows each run
        /// wrote.
        /// </summary>
        public BISAFEController(IBIBSSafeCheckService safeCheckService, IFMSyncLogDetailService syncLogDetailService)
        {
            this.SafeCheckService = safeCheckService;
            this.SyncLogDetailService = syncLogDetailService;
        }
        #endregion

        /// <summary>
        /// 新增安全检查信息表
        /// </summary>
        [HttpPost, Route("AddSafeInfo")]
        public JsonActionResult<bool> AddSafeInfo([FromBody]KeywordFilter filter)
        {
            // The body runs inside SafeExecute and its boolean becomes the JSON result: false when
            // the service reports failure, true once the rows are committed and logged.
            return SafeExecute(() =>
            {
                // The reference time defaults to the current time, and a non-empty Parameter1
                // overrides it.
                DateTime dtNow = DateTime.Now;
                if (!string.IsNullOrEmpty(filter.Parameter1))
                {
                    try
                    {
                        // Any text that Convert.ToDateTime cannot parse lands in the catch and
                        // falls back to the current time, so a bad parameter still produces a run
                        // instead of an error.
                        dtNow = Convert.ToDateTime(filter.Parameter1);
                    }
                    catch
                    {
                        dtNow = DateTime.Now;
                    }
                }
                List<T_BI_BSSAFECHECK> listSafeCheck = new List<T_BI_BSSAFECHECK>();
                List<T_BI_BSCHECKTYPE> listCheckType = new List<T_BI_BSCHECKTYPE>();
                List<T_BI_SUMMARY> listSummary = new List<T_BI_SUMMARY>();
                T_BI_RUNLOG modelLog = new T_BI_RUNLOG();
                // This code picks out which T_BI_SUMMARY rows belong to this table. Only summaries
                // carrying it are removed below, so other tables that keep their summaries in
                // T_BI_SUMMARY for the same org are left alone.
                string Code = "BI002_BSSAFECHECK";

                // The service fills all four outputs for this org and time. The ref lists are
                // replaced, so the empty lists above only serve as defaults. When it reports a
                // failure, the stored statistics are kept and nothing is written.
                bool bSuccId = SafeCheckService.SafeCheckGet(filter.OrgId.Value, dtNow, ref listSafeCheck, ref listCheckType, ref listSummary, ref modelLog);
                if (!bSuccId)
                    return false;

                // The IDs of the stored rows are read before the commit. The delete step therefore
                // removes only rows that existed before this run, never the fresh rows saved in
                // the same commit.
                List<Guid> listIDSafeCheck = new List<Guid>();
                List<Guid> listIDCheckType = new List<Guid>();
                List<Guid> listIDSummary = new List<Guid>();

                // Every stored T_BI_BSSAFECHECK and T_BI_BSCHECKTYPE row for the org is collected,
                // whatever its date, so after the commit the org holds only this run's rows. OrgId
                // must be set, because .Value on an empty nullable throws
                // InvalidOperationException.
                var listSC = GetEntities<T_BI_BSSAFECHECK>(e => e.ORG_ID == filter.OrgId.Value);
                if (listSC != null && listSC.Any())
                {
                    listIDSafeCheck = listSC.Select(x => x.ID).ToList();
                }

                var listCT = GetEntities<T_BI_BSCHECKTYPE>(e => e.ORG_ID == filter.OrgId.Value);
                if (listCT != null && listCT.Any())
                {
                    listIDCheckType = listCT.Select(x => x.ID).ToList();
                }
                var listSum = GetEntities<T_BI_SUMMARY>(e => e.ORG_ID == filter.OrgId.Value && e.CODE == Code);
                if (listSum != null && listSum.Any())
                {
                    listIDSummary = listSum.Select(x => x.ID).ToList();
                }

                T_FM_SYNC_TASK task = null;
                // Keyword serves as the key of the sync task. When no task matches, the run still
                // goes ahead and only the stamp is skipped.
                task = GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                if (task != null)
                {
                    // The task records the reference time as the start of the run and the
                    // wall-clock time as the success time, and its parameter text is cleared.
                    task.CURR_TASK_START_TIME = dtNow;
                    task.UPDATE_SUCCES_TIME = DateTime.Now;
                    task.SYNC_PARAM = "";
                }

                // The task, the run log, the deletes and the inserts all go through one
                // UnifiedCommit callback. Inside it, each table's old rows are deleted before the
                // new rows are saved.
                UnifiedCommit(() =>
                {
                    if (task != null)
                        UpdateEntityNoCommit(task);
                    if (modelLog != null)
                        UpdateEntityNoCommit(modelLog);

                    // Each step is skipped when its list is empty. An org with no stored rows only
                    // gets inserts, and an empty service result only removes rows.
                    if (listIDSafeCheck.Count > 0)
                        BantchDeleteEntity<T_BI_BSSAFECHECK>(listIDSafeCheck);
                    if (listIDCheckType.Count > 0)
                        BantchDeleteEntity<T_BI_BSCHECKTYPE>(listIDCheckType);
                    if (listIDSummary.Count > 0)
                    {
                        BantchDeleteEntity<T_BI_SUMMARY>(listIDSummary);
                    }

                    if (listSafeCheck != null && listSafeCheck.Count > 0)
                    {
                        BantchSaveEntityNoCommit<T_BI_BSSAFECHECK>(listSafeCheck); ;
                    }
                    if (listCheckType != null && listCheckType.Count > 0)
                    {
                        BantchSaveEntityNoCommit<T_BI_BSCHECKTYPE>(listCheckType);
                    }
                    if (listSummary != null && listSummary.Count > 0)
                    {
                        BantchSaveEntityNoCommit<T_BI_SUMMARY>(listSummary);
                    }
                }
                );
                // The logged count is deleted rows plus inserted rows. For example, replacing 10
                // stored rows with 12 new ones across the three tables logs 22.
                var nCountResult = (listIDSafeCheck != null && listIDSafeCheck.Any() ? listIDSafeCheck.Count : 0)
                    + (listIDCheckType != null && listIDCheckType.Any() ? listIDCheckType.Count : 0)
                    + (listIDSummary != null && listIDSummary.Any() ? listIDSummary.Count : 0)
                    + (listSafeCheck != null && listSafeCheck.Any() ? listSafeCheck.Count : 0)
                    + (listCheckType != null && listCheckType.Any() ? listCheckType.Count : 0)
                    + (listSummary != null && listSummary.Any() ? listSummary.Count : 0);

                //记录同步日志
                SyncLogDetailService.InsertSyncLogDetail(Request?.HttpContext?.Items, Request?.HttpContext?.TraceIdentifier, filter.OrgId, nCountResult, filter.Parameter1, SyncLogType.SQLLog, null);

                return true;
            });
        }


        /// <summary>
        /// 汇总分析-检查隐患整改情况汇总统计分析-年统计表
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("AddSafeInfoYear")]
        public JsonActionResult<bool> AddSafeInfoYear([FromBody]KeywordFilter filter)
        {
            // Builds three outputs: the PART 1 and PART 3 summaries under code
            // BI051_BSCOMPANYYEAR, one T_BI_BSSAFECHECK_YEAR row per department level for the
            // reference year, and one T_BI_BSCHECKTYPE_YEAR row for each month of the recount
            // window.
            return SafeExecute(() =>
            {
                // These starting values are replaced by GetParmInfo, which applies the same
                // defaults (now and 3) when Parameter1 is empty.
                var dtNow = DateTime.Now;
                var caculateMonth = 3;
                //统计行数
                int nCountResult = 0;

                GetParmInfo(filter.Parameter1, out dtNow, out caculateMonth);

                // Department levels come from the HMLevleEnum enum rows, ordered by NUM. This
                // order sets ROW_NO when the year rows are first created.
                var listDepartmentLevel = GetEntities<T_FM_ENUMS>(e => e.CODE == "HMLevleEnum").OrderBy(e => e.NUM).ToList();
                List<T_BS_CHECK_TYPE_LEVEL> listCheckTypeLevel = null;
                // Only non-deleted check-type levels are used. When none exist, listCheckTypeLevel
                // stays null and the department-level SetVal returns without filling any month.
                var listCheckTypeLevelTem = GetEntities<T_BS_CHECK_TYPE_LEVEL>(e => !e.IS_DELETED);
                if (listCheckTypeLevelTem != null && listCheckTypeLevelTem.Any())
                {
                    listCheckTypeLevel = listCheckTypeLevelTem.ToList();
                }

                // The PART 1 and PART 3 summaries are both taken from this one query. A stored row
                // is reused with its ID, so a rerun does not create a second one.
                var listSummary = GetEntities<T_BI_SUMMARY>(e => e.CODE == "BI051_BSCOMPANYYEAR");
                T_BI_SUMMARY modlSummer = null;
                if (listSummary != null && listSummary.Any())
                    modlSummer = listSummary.FirstOrDefault(e => e.PART == 1);
                if (modlSummer == null)
                {
                    // A new summary gets a fresh ID and fixed column labels. A reused one keeps
                    // its stored labels, and only its counts and rates are replaced below.
                    modlSummer = new T_BI_SUMMARY();
                    modlSummer.ID = Guid.NewGuid();
                    modlSummer.CODE = "BI051_BSCOMPANYYEAR";
                    modlSummer.PART = 1;
                    modlSummer.NUM = 1;
                    modlSummer.ORG_ID = filter.OrgId;
                    modlSummer.Parameter1 = "计划检查数";
                    modlSummer.Parameter2 = "按时已办";
                    modlSummer.Parameter3 = "超时已办";
                    modlSummer.Parameter4 = "未完成数";
                    modlSummer.Parameter5 = "完成率";
                    modlSummer.Parameter6 = "及时完成率";
                }
                //开始时间
                var dtYearBegin = Convert.ToDateTime(dtNow.Year.ToString() + "-01-01 00:00:00");
                // The counts start at 1 January of the reference year and have no upper bound, so
                // a past reference time still counts checks created after it. Count1 takes
                // enabled, non-deleted checks; Count2 those finished in time; Count3 those
                // finished but not in time; Count4 those not Finished.
                modlSummer.Count1 = GetCount<T_BS_SAFE_CHECK>(e => e.CREATE_TIME.HasValue && e.CREATE_TIME.Value >= dtYearBegin && !e.IS_DELETED && e.ENABLE_STATUS == (int)EnableStatus.Enabled);
                modlSummer.Count2 = GetCount<T_BS_SAFE_CHECK>(e => e.CREATE_TIME.HasValue && e.CREATE_TIME.Value >= dtYearBegin && e.ISFINISHINTTIME && !e.IS_DELETED && e.ENABLE_STATUS == (int)EnableStatus.Enabled);
                modlSummer.Count3 = GetCount<T_BS_SAFE_CHECK>(e => e.CREATE_TIME.HasValue && e.CREATE_TIME.Value >= dtYearBegin && e.ISFINISHINTTIME == false && e.STATECHECK == SafeCheckState.Finished && !e.IS_DELETED && e.ENABLE_STATUS == (int)EnableStatus.Enabled);
                modlSummer.Count4 = GetCount<T_BS_SAFE_CHECK>(e => e.CREATE_TIME.HasValue && e.CREATE_TIME.Value >= dtYearBegin && e.STATECHECK != SafeCheckState.Finished && !e.IS_DELETED && e.ENABLE_STATUS == (int)EnableStatus.Enabled);
                // With no checks at all, both rates show 100% instead of dividing by zero.
                if (modlSummer.Count1 < 1)
                {
                    modlSummer.Parameter7 = "100%";
                    modlSummer.Parameter8 = "100%";

                }
                else
                {
                    // Completion rate is (in time + late but finished) / planned, and timely rate
                    // is in time / planned, both rounded to two places. For example, Count1 40,
                    // Count2 25 and Count3 5 give 75% and 62.5%.
                    modlSummer.Parameter7 = Math.Round(100.00 * (modlSummer.Count2 + modlSummer.Count3) / modlSummer.Count1, 2).ToString() + "%";
                    modlSummer.Parameter8 = Math.Round(100.00 * modlSummer.Count2 / modlSummer.Count1, 2).ToString() + "%";

                }

                List<T_BI_BSSAFECHECK_YEAR> listLastYearInfo = null;
                List<T_BI_BSSAFECHECK_YEAR> listYearInfo = null;
                // Year rows are matched on YEAR alone.
                var listYearInfoTem = GetEntities<T_BI_BSSAFECHECK_YEAR>(e => e.YEAR == dtNow.Year);

                // When the reference year has no rows, one is made for each department level with
                // every month null. A month that has never been filled therefore stays distinct
                // from a month counted as zero.
                if (listYearInfoTem == null || !listYearInfoTem.Any())
                {
                    listYearInfo = new List<T_BI_BSSAFECHECK_YEAR>();
                    //初始化
                    for (int i = 0; i < listDepartmentLevel.Count; i++)
                    {
                        listYearInfo.Add(new T_BI_BSSAFECHECK_YEAR()
                        {
                            ID = Guid.NewGuid(),
                            MineType = BSMineTypeEnum.Develop,
                            YEAR = dtNow.Year,
                            LEVEL = (FMDepartmentType)listDepartmentLevel[i].VALUE,
                            NAME = listDepartmentLevel[i].NAME,
                            ROW_NO = i,
                            COUNTJANUARY = null,
                            COUNTFEBRUARY = null,
                            COUNTMARCH = null,
                            COUNTAPRIL = null,
                            COUNTMAY = null,
                            COUNTJUNE = null,
                            COUNTJULY = null,
                            COUNTAUGUST = null,
                            COUNTSEPTEMBER = null,
                            COUNTOCTOBER = null,
                            COUNTNOVEMBER = null,
                            COUNTDECEMBER = null,
                            COUNTTOTAL = null,
                            IS_DELETED = false,
                            ORG_ID = filter.OrgId,
                            CREATE_TIME = dtNow,
                            MODIFY_TIME = dtNow
                        });
                    }
                }
                else
                {
                    // Stored rows are ordered by ROW_NO. SetVal matches each row by its LEVEL, so
                    // the order does not change the counts.
                    listYearInfo = listYearInfoTem.OrderBy(e => e.ROW_NO).ToList();
                }

                //本月数据
                List<T_BS_SAFE_CHECK> listCheckMonth = null;
                // Formatting to day 01 and parsing back drops the day and the time, which gives
                // midnight on the first of the reference month.
                DateTime dtNow01 = Convert.ToDateTime(dtNow.ToString("yyyy-MM-01 00:00:00"));
                // On the 1st of a month, the previous month is recomputed as well, so records
                // created late on its last day are included. When that month falls in the previous
                // year, the previous year's rows are loaded and filled instead of this year's,
                // and are saved back with the rest.
                if (dtNow.Date.Day == 1)
                {
                    DateTime dtNow_01 = dtNow01.AddMonths(-1);
                    //取上一年年统计数据
                    if (dtNow_01.Year != dtNow01.Year)
                    {
                        listYearInfoTem = this.GetEntities<T_BI_BSSAFECHECK_YEAR>(e => e.YEAR == dtNow_01.Year);
                        if (listYearInfoTem != null)
                            listLastYearInfo = listYearInfoTem.ToList();
                    }

                    // The previous month's window runs from its first day up to, but not
                    // including, the first of the reference month. On the 1st of March, for
                    // example, that is all of February.
                    var listCheckMonthTem = GetEntities<T_BS_SAFE_CHECK>(e => e.CREATE_TIME.HasValue && e.CREATE_TIME.Value >= dtNow_01 && e.CREATE_TIME.Value < dtNow01);
                    if (listCheckMonthTem != null && listCheckMonthTem.Any())
                    {
                        listCheckMonth = listCheckMonthTem.ToList();
                    }

                    // When the previous month lies in the same year, its column in this year's
                    // rows is rewritten. On the 1st of May, for example, the April column is
                    // recounted.
                    if (listLastYearInfo == null)
                    {
                        SetVal(listCheckMonth, listDepartmentLevel, listCheckTypeLevel, dtNow_01.Month, ref listYearInfo);
                    }
                    else if (dtNow_01.Year != dtNow01.Year)
                        SetVal(listCheckMonth, listDepartmentLevel, listCheckTypeLevel, dtNow_01.Month, ref listLastYearInfo);
                }

                // The window covers the first of the reference month up to, but not including, the
                // first of the next month.
                DateTime dtNow31 = dtNow01.AddMonths(1);
                // Cleared so that the previous month's checks are not counted again when the
                // current month has none. In that case SetVal returns early and leaves the current
                // month's column as it was.
                listCheckMonth = null;
                var listCheckMonthTemT = GetEntities<T_BS_SAFE_CHECK>(e => e.CREATE_TIME.HasValue && e.CREATE_TIME.Value >= dtNow01 && e.CREATE_TIME.Value < dtNow31);
                if (listCheckMonthTemT != null && listCheckMonthTemT.Any())
                {
                    listCheckMonth = listCheckMonthTemT.ToList();
                }
                // Fills the current month's column of each year row and refreshes each row's
                // COUNTTOTAL.
                SetVal(listCheckMonth, listDepartmentLevel, listCheckTypeLevel, dtNow01.Month, ref listYearInfo);

                List<T_BI_BSCHECKTYPE_YEAR> listModel = new List<T_BI_BSCHECKTYPE_YEAR>();
                IEnumerable<T_BI_BSCHECKTYPE_YEAR> listModelDel = null;
                IEnumerable<T_BI_BSCHECKTYPE_YEAR> listModelDelLast = null;

                T_BI_BSCHECKTYPE_YEAR typeYearMonth = null;
                DateTime dtMax;
                // Builds one T_BI_BSCHECKTYPE_YEAR for each of caculateMonth months, counting back
                // from the reference month. With a window of 3 and a reference time in May: i = 0
                // uses the reference time itself (May so far), i = 1 the last second of April, and
                // i = 2 the last second of March. SetVal starts each window at the first of
                // dtMax's month.
                for (int i = 0; i < caculateMonth; i++)
                {
                    dtMax = dtNow;
                    if (i > 0)
                    {
                        dtMax = Convert.ToDateTime(dtNow.ToString("yyyy-MM-01 00:00:00"));
                        dtMax = dtMax.AddMonths(-1 * (i - 1)).AddSeconds(-1);
                    }
                    // SetVal replaces this object through ref, either with the stored row for that
                    // year and month or with a new one carrying the org ID passed in. The ORG_ID
                    // set here is therefore not the one that gets saved.
                    typeYearMonth = new T_BI_BSCHECKTYPE_YEAR();
                    typeYearMonth.ORG_ID = filter.OrgId;
                    SetVal(dtMax, filter.OrgId.Value, ref typeYearMonth, BSMineTypeEnum.Develop);
                    listModel.Add(typeYearMonth);
                }

                //存放集合
                List<T_BI_SUMMARY> listSummery = new List<T_BI_SUMMARY>();

                //安检行业汇总
                T_BI_SUMMARY modelSummery03 = null;
                if (listSummary != null && listSummary.Any())
                    modelSummery03 = listSummary.FirstOrDefault(e => e.PART == 3);
                if (modelSummery03 == null)
                {
                    modelSummery03 = new T_BI_SUMMARY();
                    modelSummery03.ID = Guid.NewGuid();
                    modelSummery03.CODE = "BI051_BSCOMPANYYEAR";
                    modelSummery03.PART = 3;
                    modelSummery03.NUM = 1;
                    modelSummery03.ORG_ID = filter.OrgId;
                    modelSummery03.Parameter1 = "隐患数";
                    modelSummery03.Parameter2 = "超整改数";
                    modelSummery03.Parameter3 = "按期整改数";
                    modelSummery03.Parameter4 = "整改率";
                }
                else
                {
                    // A reused PART 3 summary has its counts zeroed because they are summed again
                    // below. Without this, each run would add onto the totals left by the previous
                    // run.
                    modelSummery03.Count1 = 0;
                    modelSummery03.Count2 = 0;
                    modelSummery03.Count3 = 0;
                }
                //by 增加月
                foreach (var e in listModel)
                {

                    //开发信息
                    if (e.YEAR == dtNow.Year)
                    {
                        // Count1 takes all hazards, Count2 the overdue ones and Count3 those done
                        // in time. Rows from another year are left out, such as December when a
                        // window of 3 counts back from February.
                        modelSummery03.Count1 = modelSummery03.Count1 + e.INTTIMECOUNT + e.OUTTIMECOUNT + e.NOTFINISHCOUN;
                        modelSummery03.Count2 = modelSummery03.Count2 + e.OUTTIMECOUNT;
                        modelSummery03.Count3 = modelSummery03.Count3 + e.INTTIMECOUNT;
                    }
                }

                // Months older than the recomputed window are added from stored rows. In May with
                // a window of 3, that is MONTH <= 2, so January and February.
                if (dtNow.Month >= caculateMonth)
                {

                    // Besides adding the older months, the branch rereads the rows for MONTH from
                    // Month - caculateMonth up to Month - 1 (in May with 3, February to April),
                    // and these are saved again in the commit. When the window reaches into the
                    // previous year, that year's last months are read instead: in February with 3
                    // the condition is MONTH > 11, which selects December.
                    var dataRowTest = GetEntities<T_BI_BSCHECKTYPE_YEAR>(e => e.MineType == BSMineTypeEnum.Develop && e.YEAR == dtNow.Year && e.MONTH <= dtNow.Month - caculateMonth);
                    if (dataRowTest != null && dataRowTest.Any())
                    {
                        foreach (var e in dataRowTest)
                        {
                            //开发信息
                            modelSummery03.Count1 = modelSummery03.Count1 + e.INTTIMECOUNT + e.OUTTIMECOUNT + e.NOTFINISHCOUN;
                            modelSummery03.Count2 = modelSummery03.Count2 + e.OUTTIMECOUNT;
                            modelSummery03.Count3 = modelSummery03.Count3 + e.INTTIMECOUNT;
                        }
                    }

                    //计算比较麻烦不在进行删除，预估数据不超过5年，使用时在进行调取数据
                    listModelDel = GetEntities<T_BI_BSCHECKTYPE_YEAR>(e => e.MineType == BSMineTypeEnum.Develop && e.YEAR == dtNow.Year && e.MONTH < dtNow.Month && e.MONTH >= dtNow.Month - caculateMonth);
                }
                else
                {
                    //计算比较麻烦不在进行删除，预估数据不超过5年，使用时在进行调取数据
                    listModelDelLast = GetEntities<T_BI_BSCHECKTYPE_YEAR>(e => e.MineType == BSMineTypeEnum.Develop && e.YEAR == dtNow.Year - 1 && e.MONTH > 12 - (caculateMonth - dtNow.Month));

                }

                // The PART 3 rate is (overdue + in time) / all hazards. For example, 20 hazards
                // with 4 overdue and 12 in time give 80%, and no hazards gives 100%.
                if (modelSummery03.Count1 < 1)
                {
                    modelSummery03.Parameter7 = "100%";
                }
                else
                {
                    modelSummery03.Parameter7 = Math.Round(100.00 * (modelSummery03.Count2 + modelSummery03.Count3) / modelSummery03.Count1, 2).ToString() + "%";
                }

                //前部信息
                listSummery.Add(modlSummer);
                // PART 1 goes in first and PART 3 second; both are saved in a single batch.
                listSummery.Add(modelSummery03);

                T_FM_SYNC_TASK task = null;
                // Same stamp as in AddSafeInfo: CURR_TASK_START_TIME gets the reference time, not
                // the wall clock.
                task = GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                if (task != null)
                {
                    task.CURR_TASK_START_TIME = dtNow;
                    task.UPDATE_SUCCES_TIME = DateTime.Now;
                    task.SYNC_PARAM = "";
                }
                UnifiedCommit(() =>
                {
                    if (task != null)
                        UpdateEntityNoCommit(task);
                    // Year rows go to the save call whether they were created above or loaded, so
                    // one call covers a first run and every later run.
                    if (listYearInfo != null && listYearInfo.Count() > 0)
                        BantchSaveEntityNoCommit<T_BI_BSSAFECHECK_YEAR>(listYearInfo);
                    // This list is only filled when the reference time is the 1st of January,
                    // where the December recount lands in the previous year's rows.
                    if (listLastYearInfo != null && listLastYearInfo.Count() > 0)
                        BantchSaveEntityNoCommit<T_BI_BSSAFECHECK_YEAR>(listLastYearInfo);
                    if (listModelDel != null && listModelDel.Any())
                    {
                        BantchSaveEntityNoCommit<T_BI_BSCHECKTYPE_YEAR>(listModelDel);
                    }
                    if (listModelDelLast != null && listModelDelLast.Any())
                    {
                        BantchSaveEntityNoCommit<T_BI_BSCHECKTYPE_YEAR>(listModelDelLast);
                    }
                    // Saved after the stored rows above, which hold the same IDs, so the
                    // recomputed months keep their new counts.
                    if (listModel != null && listModel.Any())
                    {
                        BantchSaveEntityNoCommit<T_BI_BSCHECKTYPE_YEAR>(listModel);
                    }
                    if (listSummery != null && listSummery.Any())
                    {
                        BantchSaveEntityNoCommit<T_BI_SUMMARY>(listSummery);
                    }

                }
                );
                // The logged count adds up the lengths of all lists passed to the saves. For
                // example, 5 level rows, 3 month rows, 3 reread months and 2 summaries log 13.
                nCountResult = ((listYearInfo != null && listYearInfo.Any()) ? listYearInfo.Count : 0)
                                    + ((listLastYearInfo != null && listLastYearInfo.Any()) ? listLastYearInfo.Count : 0)
                                    + ((listModel != null && listModel.Any()) ? listModel.Count() : 0)
                                    + ((listModelDel != null && listModelDel.Any()) ? listModelDel.Count() : 0)
                                    + ((listModelDelLast != null && listModelDelLast.Any()) ? listModelDelLast.Count() : 0)
                                    + ((listSummery != null && listSummery.Any()) ? listSummery.Count() : 0);

                //记录同步日志
                SyncLogDetailService.InsertSyncLogDetail(Request?.HttpContext?.Items, Request?.HttpContext?.TraceIdentifier, filter.OrgId, nCountResult, filter.Parameter1, SyncLogType.SQLLog, null);


                return true;
            });
        }

        /// <summary>
        /// Writes one month column on every department-level year row, then recomputes that row's
        /// total. The count follows a chain: the row's LEVEL finds the enum row with the same
        /// VALUE, that enum's ID finds the check-type levels whose CheckLevel_ENUMS_ID matches, and
        /// those levels' IDs find the checks in listCheckMonth whose CHECK_TYPE_LEVEL_ID is among
        /// them.
        /// </summary>
        private void SetVal(List<T_BS_SAFE_CHECK> listCheckMonth, List<T_FM_ENUMS> listELevel, List<T_BS_CHECK_TYPE_LEVEL> listCheckTypeLevel, int month, ref List<T_BI_BSSAFECHECK_YEAR> listYearInfo)
        {
            // Returns without touching anything when there are no checks, no year rows, no levels
            // or type levels, or the month is below 1. A month with no checks therefore keeps
            // whatever value its column already had instead of being set to 0.
            if (listCheckMonth == null || listCheckMonth.Count < 1 ||
                listYearInfo == null || listYearInfo.Count < 1 ||
                listELevel == null || (listELevel.Count < 1 && listCheckTypeLevel == null) ||
                listCheckTypeLevel == null || (listCheckTypeLevel.Count < 1 || month < 1))
                return;

            // A month above 12 is also skipped, so the switch below only ever sees 1 to 12.
            if (month > 12)
                return;

            foreach (var item in listYearInfo)
            {
                // A level with no matching enum row or type levels is still written, with 0.
                int nCount = 0;


                var enumsL = listELevel.FirstOrDefault(e => e.VALUE == (int)item.LEVEL);

                if (enumsL != null)
                {


                    var listCheckLevel = listCheckTypeLevel.Where(e => e.CheckLevel_ENUMS_ID == enumsL.ID);

                    if (listCheckLevel != null && listCheckLevel.Any())
                    {
                        List<Guid> listTypeLevelID = listCheckLevel.Select(e => e.ID).ToList();

                        var listCheckMonthT = listCheckMonth.FindAll(e => e.CHECK_TYPE_LEVEL_ID.HasValue && listTypeLevelID.Contains(e.CHECK_TYPE_LEVEL_ID.Value));
                        if (listCheckMonthT != null && listCheckMonthT.Any())
                        {
                            nCount = listCheckMonthT.Count;
                        }
                    }
                }

                switch (month)
                {
                    case 1:
                        item.COUNTJANUARY = nCount;
                        break;
                    case 2:
                        item.COUNTFEBRUARY = nCount;
                        break;
                    case 3:
                        item.COUNTMARCH = nCount;
                        break;
                    case 4:
                        item.COUNTAPRIL = nCount;
                        break;
                    case 5:
                        item.COUNTMAY = nCount;
                        break;
                    case 6:
                        item.COUNTJUNE = nCount;
                        break;
                    case 7:
                        item.COUNTJULY = nCount;
                        break;
                    case 8:
                        item.COUNTAUGUST = nCount;
                        break;
                    case 9:
                        item.COUNTSEPTEMBER = nCount;
                        break;
                    case 10:
                        item.COUNTOCTOBER = nCount;
                        break;
                    case 11:
                        item.COUNTNOVEMBER = nCount;
                        break;
                    case 12:
                        item.COUNTDECEMBER = nCount;
                        break;
                }
                // The total adds all twelve columns, reading null as 0. For example, January 4 and
                // February 6 with the rest null give 10.
                item.COUNTTOTAL = (item.COUNTJANUARY.HasValue ? item.COUNTJANUARY.Value : 0)
                                    + (item.COUNTFEBRUARY.HasValue ? item.COUNTFEBRUARY.Value : 0)
                                    + (item.COUNTMARCH.HasValue ? item.COUNTMARCH.Value : 0)
                                    + (item.COUNTAPRIL.HasValue ? item.COUNTAPRIL.Value : 0)
                                    + (item.COUNTMAY.HasValue ? item.COUNTMAY.Value : 0)
                                    + (item.COUNTJUNE.HasValue ? item.COUNTJUNE.Value : 0)
                                    + (item.COUNTJULY.HasValue ? item.COUNTJULY.Value : 0)
                                    + (item.COUNTAUGUST.HasValue ? item.COUNTAUGUST.Value : 0)
                                    + (item.COUNTSEPTEMBER.HasValue ? item.COUNTSEPTEMBER.Value : 0)
                                    + (item.COUNTOCTOBER.HasValue ? item.COUNTOCTOBER.Value : 0)
                                    + (item.COUNTNOVEMBER.HasValue ? item.COUNTNOVEMBER.Value : 0)
                                    + (item.COUNTDECEMBER.HasValue ? item.COUNTDECEMBER.Value : 0);


            }
        }
        /// <summary>
        /// Computes one month of hazard rectification counts for a mine type and hands the result
        /// back through ref, replacing the caller's object. It first looks for a stored row with
        /// the same mine type, year and month, so a rerun overwrites that row instead of adding
        /// one.
        /// </summary>
        private void SetVal(DateTime dtMax, Guid ORG_ID, ref T_BI_BSCHECKTYPE_YEAR typeYearMonth, BSMineTypeEnum MineType = BSMineTypeEnum.Develop)
        {
            typeYearMonth = GetEntity<T_BI_BSCHECKTYPE_YEAR>(e => e.MineType == MineType && e.YEAR == dtMax.Year && e.MONTH == dtMax.Month);

            if (typeYearMonth == null)
            {
                typeYearMonth = new T_BI_BSCHECKTYPE_YEAR();
                typeYearMonth.YEAR = dtMax.Year;
                typeYearMonth.MONTH = dtMax.Month;
                typeYearMonth.MineType = MineType;
                typeYearMonth.ORG_ID = ORG_ID;
            }
            //第一步：总计统计
            DateTime dtMin = Convert.ToDateTime(dtMax.ToString("yyyy-MM-01 00:00:00"));


            //ISFINISHINTTIME 是否按时完成；OKDATE 整改时限；LastDateUser 已整改时限；dtMax 当期月结束时间；dtMin 当月月开始时间
            Expression<Func<T_BS_RISK_SUBMIT_CONTENT, bool>> exWhereIN = e => e.IS_DELETED == false && e.ISFINISHINTTIME == true && e.CREATE_TIME > dtMin && e.CREATE_TIME < dtMax;

            // Hazards fall into three groups: in time (ISFINISHINTTIME true), overdue (OKDATE
            // later than LastDateUser) and not finished (OKDATE null). Each group counts records
            // created strictly after midnight on the first of dtMax's month and strictly before
            // dtMax. Both bounds are exclusive, so a record created exactly at that midnight is
            // not counted.
            Expression<Func<T_BS_RISK_SUBMIT_CONTENT, bool>> exWhereOut = e => e.IS_DELETED == false && e.OKDATE > e.LastDateUser && e.CREATE_TIME > dtMin && e.CREATE_TIME < dtMax;

            Expression<Func<T_BS_RISK_SUBMIT_CONTENT, bool>> exWhereNot = e => e.IS_DELETED == false && e.OKDATE == null && e.CREATE_TIME > dtMin && e.CREATE_TIME < dtMax;

            // The filter carries ORG_ID into each count and query below.
            BaseFilter filter = new BaseFilter(ORG_ID);

            // For any mine type other than Develop, all three conditions also require the linked
            // safe check's CHECKOBJECT to equal the mine type's integer value. Develop counts do
            // not need the link.
            if (MineType!= BSMineTypeEnum.Develop)
            {
                int iMineType = (int)MineType;
                exWhereIN = exWhereIN.And(e => e.SAFE_CHECK_ID != null && e.Nav_SafeCheck != null && e.Nav_SafeCheck.CHECKOBJECT != null && e.Nav_SafeCheck.CHECKOBJECT == iMineType);
                exWhereOut = exWhereOut.And(e => e.SAFE_CHECK_ID != null && e.Nav_SafeCheck != null && e.Nav_SafeCheck.CHECKOBJECT != null && e.Nav_SafeCheck.CHECKOBJECT == iMineType);
                exWhereNot = exWhereNot.And(e => e.SAFE_CHECK_ID != null && e.Nav_SafeCheck != null && e.Nav_SafeCheck.CHECKOBJECT != null && e.Nav_SafeCheck.CHECKOBJECT == iMineType);

                // Only the ID columns and the linked check's ID are selected. Nav_SafeCheck is
                // included so the CHECKOBJECT condition can follow the link, and the returned rows
                // are then counted.
                filter.SelectField = new List<string>() { "ID", "SAFE_CHECK_ID", "Nav_SafeCheck.ID" };
                try
                {
                    typeYearMonth.INTTIMECOUNT = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(exWhereIN, filter, new string[] { "Nav_SafeCheck" }).Count();
                    typeYearMonth.OUTTIMECOUNT = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(exWhereOut, filter, new string[] { "Nav_SafeCheck" }).Count();
                    typeYearMonth.NOTFINISHCOUN = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(exWhereNot, filter, new string[] { "Nav_SafeCheck" }).Count();
                }
                catch (Exception ex)
                {
                    // A failure is rethrown as a plain Exception whose message holds the original
                    // message and the stack trace text; the original exception is not attached as
                    // InnerException.
                    throw new Exception($"MsgDIY Message: {ex.Message}{(!string.IsNullOrEmpty(ex.StackTrace) ? "  " + "StackTrace: " + ex.StackTrace : "")}");
                }
            }
            else
            {
                try
                {
                    typeYearMonth.INTTIMECOUNT = GetCount<T_BS_RISK_SUBMIT_CONTENT>(exWhereIN, filter);
                    typeYearMonth.OUTTIMECOUNT = GetCount<T_BS_RISK_SUBMIT_CONTENT>(exWhereOut, filter);
                    typeYearMonth.NOTFINISHCOUN = GetCount<T_BS_RISK_SUBMIT_CONTENT>(exWhereNot, filter);
                }
                catch (Exception ex)
                {
                    throw new Exception($"MsgDIY Message: {ex.Message}{(!string.IsNullOrEmpty(ex.StackTrace) ? "  " + "StackTrace: " + ex.StackTrace : "")}");
                }
            }
            // ALLCOUNT is the sum of the three counts.
            typeYearMonth.ALLCOUNT = typeYearMonth.INTTIMECOUNT + typeYearMonth.OUTTIMECOUNT + typeYearMonth.NOTFINISHCOUN;

            // The completion percent is (in time + overdue) / all, to two decimals. For example,
            // 6, 2 and 2 give 80.00; no hazards gives 100; only unfinished hazards gives 0.
            if (typeYearMonth.ALLCOUNT == 0)
            {
                typeYearMonth.FINISHPERCENT = 100;
            }
            else if (typeYearMonth.INTTIMECOUNT + typeYearMonth.OUTTIMECOUNT == 0)
            {
                typeYearMonth.FINISHPERCENT = 0;
            }
            else
            {
                typeYearMonth.FINISHPERCENT = Math.Round(Convert.ToDecimal(100.00 * (typeYearMonth.INTTIMECOUNT + typeYearMonth.OUTTIMECOUNT) / (typeYearMonth.INTTIMECOUNT + typeYearMonth.OUTTIMECOUNT + typeYearMonth.NOTFINISHCOUN)), 2);
            }

        }


        /// <summary>
        /// 汇总分析-按检查对象汇总统计分析-年统计表
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("AddDepartmentSafeInfoYear")]
        public JsonActionResult<bool> AddDepartmentSafeInfoYear([FromBody]KeywordFilter filter)
        {
            // Repeats the work of AddSafeInfoYear once for each check object. Each object gets its
            // own summaries under code BI052_BSSafeCheckYear, its own per-check-type year rows and
            // its own monthly hazard rows, and each object is committed and logged separately.
            return SafeExecute(() =>
            {
                var dtNow = DateTime.Now;
                var caculateMonth = 3;
                GetParmInfo(filter.Parameter1, out dtNow, out caculateMonth);
                //统计行数
                int nCountResult = 0;

                //检查对象
                var listCheckObjectTem = GetEntities<T_BS_SAFE_CHECK>(e => e.CHECKOBJECT.HasValue && e.CHECKOBJECT.Value > 0 && e.CREATE_TIME.HasValue && e.CREATE_TIME.Value.Year == dtNow.Year).Select(e => e.CHECKOBJECT.Value).GroupBy(e => e);
                // Check objects are the distinct positive CHECKOBJECT values on checks created in
                // the reference year. When there are none, the action returns true without
                // stamping the task or writing a log entry.
                if (listCheckObjectTem == null || !listCheckObjectTem.Any())
                {
                    return true;
                }
                var listCheckObject = new List<int>();
                listCheckObjectTem.ForEach(e =>
                {
                    listCheckObject.Add(e.Key);
                });
                //前部
                List<T_BI_SUMMARY> listSummery = null;
                IEnumerable<T_BI_SUMMARY> listSummary = null;
                T_BI_SUMMARY modlSummer = null;
                //开始时间
                var dtYearBegin = Convert.ToDateTime(dtNow.Year.ToString() + "-01-01 00:00:00");

                List<Guid> listCheckTypeId = null;
                List<Guid> listCheckTypeIdByResult = null;
                IEnumerable<T_BS_SAFE_CHECK> listCheckMonthM = null;
                T_BI_BSSAFECHECKTYPE_YEAR modelPer = null;
                //返回的结果
                List<T_BI_BSSAFECHECKTYPE_YEAR> listCheckTypeResult = new List<T_BI_BSSAFECHECKTYPE_YEAR>();

                T_FM_SYNC_TASK task = null;
                // The task is stamped only once. It is saved with the first object's commit and
                // then set to null, so later commits skip it.
                task = GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                if (task != null)
                {
                    task.CURR_TASK_START_TIME = dtNow;
                    task.UPDATE_SUCCES_TIME = DateTime.Now;
                    task.SYNC_PARAM = "";
                }

                // All check types, sorted by NUM, supply the names and the order of the new
                // per-type rows.
                var listCheckType = GetEntities<T_BS_CHECK_TYPE>(e => true).OrderBy(e => e.NUM).ToList();
                int rowIndex = 0;

                foreach (var item in listCheckObject)
                {
                    listSummery = new List<T_BI_SUMMARY>();
                    modlSummer = null;
                    // The summary lookup is per object, by MineType and code, and both PART 1 and
                    // PART 3 are taken from its result.
                    listSummary = GetEntities<T_BI_SUMMARY>(e => (int)e.MineType == item && e.CODE == "BI052_BSSafeCheckYear");
                    if (listSummary != null && listSummary.Any())
                        modlSummer = listSummary.FirstOrDefault(e => e.PART == 1 && (int)e.MineType == item);
                    if (modlSummer == null)
                    {
                        modlSummer = new T_BI_SUMMARY();
                        modlSummer.ID = Guid.NewGuid();
                        modlSummer.CODE = "BI052_BSSafeCheckYear";
                        modlSummer.PART = 1;
                        modlSummer.NUM = 1;
                        modlSummer.ORG_ID = filter.OrgId;
                        // MineType is cast from the check object value, and Parameter9 holds that
                        // enum's description for display.
                        modlSummer.MineType = (BSMineTypeEditEnum)item;
                        modlSummer.Parameter1 = "计划检查数";
                        modlSummer.Parameter2 = "按时已办";
                        modlSummer.Parameter3 = "超时已办";
                        modlSummer.Parameter4 = "未完成数";
                        modlSummer.Parameter5 = "完成率";
                        modlSummer.Parameter6 = "及时完成率";
                        modlSummer.Parameter9 = modlSummer.MineType.GetDescription();
                    }
                    // These are the same four counts as the PART 1 summary in AddSafeInfoYear,
                    // limited to this check object.
                    modlSummer.Count1 = GetCount<T_BS_SAFE_CHECK>(e => !e.IS_DELETED && e.ENABLE_STATUS == (int)EnableStatus.Enabled
                                            && e.CHECKOBJECT.HasValue && e.CHECKOBJECT.Value == item
                                            && e.CREATE_TIME.HasValue && e.CREATE_TIME >= dtYearBegin);
                    modlSummer.Count2 = GetCount<T_BS_SAFE_CHECK>(e => !e.IS_DELETED && e.ENABLE_STATUS == (int)EnableStatus.Enabled
                                            && e.CHECKOBJECT.HasValue && e.CHECKOBJECT.Value == item
                                            && e.CREATE_TIME.HasValue && e.CREATE_TIME >= dtYearBegin
                                            && e.ISFINISHINTTIME);
                    modlSummer.Count3 = GetCount<T_BS_SAFE_CHECK>(e => !e.IS_DELETED && e.ENABLE_STATUS == (int)EnableStatus.Enabled
                                            && e.CHECKOBJECT.HasValue && e.CHECKOBJECT.Value == item
                                            && e.CREATE_TIME.HasValue && e.CREATE_TIME >= dtYearBegin
                                            && e.ISFINISHINTTIME == false && e.STATECHECK == SafeCheckState.Finished);
                    modlSummer.Count4 = GetCount<T_BS_SAFE_CHECK>(e => !e.IS_DELETED && e.ENABLE_STATUS == (int)EnableStatus.Enabled
                                            && e.CHECKOBJECT.HasValue && e.CHECKOBJECT.Value == item
                                            && e.CREATE_TIME.HasValue && e.CREATE_TIME >= dtYearBegin
                                            && e.STATECHECK != SafeCheckState.Finished);
                    if (modlSummer.Count1 < 1)
                    {
                        modlSummer.Parameter7 = "100%";
                        modlSummer.Parameter8 = "100%";

                    }
                    else
                    {
                        modlSummer.Parameter7 = Math.Round(100.00 * (modlSummer.Count2 + modlSummer.Count3) / modlSummer.Count1, 2).ToString() + "%";
                        modlSummer.Parameter8 = Math.Round(100.00 * modlSummer.Count2 / modlSummer.Count1, 2).ToString() + "%";

                    }

                    // Stored per-type rows for this object and year are matched by CHECK_TYPE_ID
                    // below, so a rerun updates them instead of adding more.
                    var listModelOld = GetEntities<T_BI_BSSAFECHECKTYPE_YEAR>(e => e.YEAR == dtNow.Year && (int)e.MineType == item);
                    // Unlike the summary counts, this list does not filter on ENABLE_STATUS. It
                    // requires a check type and a creation time in the reference year.
                    var listSafeCheckT = GetEntities<T_BS_SAFE_CHECK>(e => !e.IS_DELETED
                                            && e.CHECKOBJECT.HasValue && e.CHECKOBJECT.Value == item
                                            && e.CHECK_TYPE_ID.HasValue
                                            && e.CREATE_TIME.HasValue && e.CREATE_TIME.Value.Year == dtNow.Year);
                    if (listSafeCheckT != null && listSafeCheckT.Any())
                    {
                        //检查类型（按检查类型排序）
                        listCheckTypeIdByResult = new List<Guid>();
                        listCheckTypeId = new List<Guid>();
                        // The distinct check type IDs are put into listCheckType order, and any
                        // type missing from T_BS_CHECK_TYPE is dropped.
                        listSafeCheckT.Select(e => e.CHECK_TYPE_ID.Value).GroupBy(e => e).ForEach(e =>
                        {
                            listCheckTypeIdByResult.Add(e.Key);
                        });

                        for (int j = 0; j < listCheckType.Count; j++)
                        {
                            if (listCheckTypeIdByResult.Contains(listCheckType[j].ID))
                                listCheckTypeId.Add(listCheckType[j].ID);
                        }

                        List<T_BI_BSCHECKTYPE_YEAR> listModel = null;
                        IEnumerable<T_BI_BSCHECKTYPE_YEAR> listModelDel = null;
                        IEnumerable<T_BI_BSCHECKTYPE_YEAR> listModelDelLast = null;
                        // rowIndex restarts for each object and advances only for rows created
                        // here. New rows get 0, 1, 2 and so on in check-type order, while stored
                        // rows keep their ROW_NO.
                        rowIndex = 0;

                        //月份
                        foreach (var itemT in listCheckTypeId)
                        {
                            // listSafeCheckT is already limited to this object; this line narrows
                            // it to one check type.
                            listCheckMonthM = listSafeCheckT.Where(e => e.CHECKOBJECT.Value == item && e.CHECK_TYPE_ID.Value == itemT);
                            modelPer = listModelOld.FirstOrDefault(e => e.CHECK_TYPE_ID == itemT);
                            if (modelPer == null)
                            {
                                modelPer = new T_BI_BSSAFECHECKTYPE_YEAR();
                                modelPer.ID = Guid.NewGuid();
                                modelPer.ORG_ID = filter.OrgId;
                                modelPer.YEAR = dtNow.Year;
                                modelPer.CHECK_TYPE_ID = itemT;
                                modelPer.MineType = (BSMineTypeEnum)item;
                                modelPer.CREATE_TIME = DateTime.Now;
                                modelPer.NAME = listCheckType.FirstOrDefault(e => e.ID == itemT)?.NAME;
                                modelPer.ROW_NO = rowIndex;
                                rowIndex++;
                            }

                            // Months up to the reference month are written, and later months keep
                            // their stored value (or null on a new row). With a reference time in
                            // March, for example, January to March are set. COUNTTOTAL counts
                            // every check of the type in the year, including checks dated after
                            // the reference month.
                            modelPer.COUNTJANUARY = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 1);
                            if (dtNow.Month >= 2)
                                modelPer.COUNTFEBRUARY = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 2);
                            if (dtNow.Month >= 3)
                                modelPer.COUNTMARCH = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 3);
                            if (dtNow.Month >= 4)
                                modelPer.COUNTAPRIL = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 4);
                            if (dtNow.Month >= 5)
                                modelPer.COUNTMAY = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 5);
                            if (dtNow.Month >= 6)
                                modelPer.COUNTJUNE = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 6);
                            if (dtNow.Month >= 7)
                                modelPer.COUNTJULY = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 7);
                            if (dtNow.Month >= 8)
                                modelPer.COUNTAUGUST = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 8);
                            if (dtNow.Month >= 9)
                                modelPer.COUNTSEPTEMBER = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 9);
                            if (dtNow.Month >= 10)
                                modelPer.COUNTOCTOBER = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 10);
                            if (dtNow.Month >= 11)
                                modelPer.COUNTNOVEMBER = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 11);
                            if (dtNow.Month == 12)
                                modelPer.COUNTDECEMBER = listCheckMonthM.Count(e => e.CREATE_TIME.Value.Month == 12);
                            modelPer.COUNTTOTAL = listCheckMonthM.Count();

                            // listCheckTypeResult is not cleared between objects. Each commit
                            // therefore saves the rows of every object handled so far, and each
                            // logged count includes them.
                            listCheckTypeResult.Add(modelPer);
                        }

                        //频次
                        listModel = new List<T_BI_BSCHECKTYPE_YEAR>();
                        T_BI_BSCHECKTYPE_YEAR typeYearMonth = null;
                        DateTime dtMax;
                        // Uses the same month window as AddSafeInfoYear, counted for this object's
                        // mine type.
                        for (int i = 0; i < caculateMonth; i++)
                        {
                            dtMax = dtNow;

                            if (i > 0)
                            {
                                dtMax = Convert.ToDateTime(dtNow.ToString("yyyy-MM-01 00:00:00"));
                                dtMax = dtMax.AddMonths(-1 * (i - 1)).AddSeconds(-1);
                            }
                            typeYearMonth = new T_BI_BSCHECKTYPE_YEAR();
                            typeYearMonth.ORG_ID = filter.OrgId.Value;
                            SetVal(dtMax, filter.OrgId.Value, ref typeYearMonth, (BSMineTypeEnum)item);
                            listModel.Add(typeYearMonth);
                        }

                        //安检行业汇总
                        T_BI_SUMMARY modelSummery03 = null;
                        if (listSummary != null && listSummary.Any())
                            modelSummery03 = listSummary.FirstOrDefault(e => e.PART == 3 && (int)e.MineType == item);
                        if (modelSummery03 == null)
                        {
                            modelSummery03 = new T_BI_SUMMARY();
                            modelSummery03.ID = Guid.NewGuid();
                            modelSummery03.CODE = "BI052_BSSafeCheckYear";
                            modelSummery03.PART = 3;
                            modelSummery03.NUM = 1;
                            modelSummery03.ORG_ID = filter.OrgId;
                            modelSummery03.MineType = (BSMineTypeEditEnum)item;
                            modelSummery03.Parameter1 = "隐患数";
                            modelSummery03.Parameter2 = "超整改数";
                            modelSummery03.Parameter3 = "按期整改数";
                            modelSummery03.Parameter4 = "整改率";
                        }
                        else
                        {
                            // A reused PART 3 summary is zeroed before the sums below, for the
                            // same reason as in AddSafeInfoYear.
                            modelSummery03.Count1 = 0;
                            modelSummery03.Count2 = 0;
                            modelSummery03.Count3 = 0;
                        }
                        //by 月
                        foreach (var e in listModel)
                        {
                            if (e.YEAR == dtNow.Year)
                            {
                                modelSummery03.Count1 = modelSummery03.Count1 + e.INTTIMECOUNT + e.OUTTIMECOUNT + e.NOTFINISHCOUN;
                                modelSummery03.Count2 = modelSummery03.Count2 + e.OUTTIMECOUNT;
                                modelSummery03.Count3 = modelSummery03.Count3 + e.INTTIMECOUNT;
                            }
                        }
                        //by 增加月
                        if (dtNow.Month >= caculateMonth)
                        {
                            // Older months come from stored rows of this object's mine type only,
                            // with the same window rule as in AddSafeInfoYear.
                            var dataRowTest = GetEntities<T_BI_BSCHECKTYPE_YEAR>(e => e.MineType == (BSMineTypeEnum)item && e.YEAR == dtNow.Year && e.MONTH <= dtNow.Month - caculateMonth);
                            if (dataRowTest != null && dataRowTest.Any())
                            {
                                foreach (var e in dataRowTest)
                                {
                                    modelSummery03.Count1 = modelSummery03.Count1 + e.INTTIMECOUNT + e.OUTTIMECOUNT + e.NOTFINISHCOUN;
                                    modelSummery03.Count2 = modelSummery03.Count2 + e.OUTTIMECOUNT;
                                    modelSummery03.Count3 = modelSummery03.Count3 + e.INTTIMECOUNT;
                                }
                            }

                            listModelDel = GetEntities<T_BI_BSCHECKTYPE_YEAR>(e => e.MineType == (BSMineTypeEnum)item && e.YEAR == dtNow.Year && e.MONTH < dtNow.Month && e.MONTH >= dtNow.Month - caculateMonth);
                        }
                        else
                        {
                            listModelDelLast = GetEntities<T_BI_BSCHECKTYPE_YEAR>(e => e.MineType == (BSMineTypeEnum)item && e.YEAR == dtNow.Year - 1 && e.MONTH > 12 - (caculateMonth - dtNow.Month));
                        }

                        if (modelSummery03.Count1 < 1)
                        {
                            modelSummery03.Parameter7 = "100%";
                        }
                        else
                        {
                            modelSummery03.Parameter7 = Math.Round(100.00 * (modelSummery03.Count2 + modelSummery03.Count3) / modelSummery03.Count1, 2).ToString() + "%";
                        }
                        // PART 3 goes in first and PART 1 second.
                        listSummery.Add(modelSummery03);

                        //前部信息
                        listSummery.Add(modlSummer);

                        List<Guid> listDelID = null;
                        List<Guid> listDelIDLast = null;
                        // Only the IDs of the reread month rows are kept, and they go to the
                        // delete calls in the commit.
                        if (listModelDel != null && listModelDel.Any())
                            listDelID = listModelDel.Select(e => e.ID).ToList();
                        if (listModelDelLast != null && listModelDelLast.Any())
                            listDelIDLast = listModelDelLast.Select(e => e.ID).ToList();

                        // Each check object gets its own UnifiedCommit call and its own log entry.
                        UnifiedCommit(() =>
                        {
                            if (task != null)
                                UpdateEntityNoCommit(task);
                            if (listCheckTypeResult != null && listCheckTypeResult.Any())
                                BantchSaveEntityNoCommit<T_BI_BSSAFECHECKTYPE_YEAR>(listCheckTypeResult);
                            if (listSummery != null && listSummery.Any())
                                BantchSaveEntityNoCommit<T_BI_SUMMARY>(listSummery);
                            if (listModel != null && listModel.Any())
                                BantchSaveEntityNoCommit<T_BI_BSCHECKTYPE_YEAR>(listModel);
                            if (listDelID != null && listDelID.Any())
                                BantchDeleteEntityNoCommit<T_BI_BSSAFECHECKTYPE_YEAR>(listDelID);
                            if (listDelIDLast != null && listDelIDLast.Any())
                                BantchDeleteEntityNoCommit<T_BI_BSSAFECHECKTYPE_YEAR>(listDelIDLast);
                        }
                        );
                        // Cleared so the next object starts its own summary lookup.
                        modlSummer = null;
                        task = null;

                        // This object's logged count adds up the lengths of the lists passed to
                        // its saves and deletes.
                        nCountResult = ((listCheckTypeResult != null && listCheckTypeResult.Any()) ? listCheckTypeResult.Count : 0)
                                            + ((listSummery != null && listSummery.Any()) ? listSummery.Count : 0)
                                            + ((listModel != null && listModel.Any()) ? listModel.Count : 0)
                                            + ((listDelID != null && listDelID.Any()) ? listDelID.Count() : 0)
                                            + ((listDelIDLast != null && listDelIDLast.Any()) ? listDelIDLast.Count() : 0);

                        //记录同步日志
                        SyncLogDetailService.InsertSyncLogDetail(Request?.HttpContext?.Items, Request?.HttpContext?.TraceIdentifier, filter.OrgId, nCountResult, filter.Parameter1, SyncLogType.SQLLog, null);
                    }
                }

                // Returns true once every check object has been handled.
                return true;
            });

        }
        /// <summary>
        /// Parses Parameter1 into the reference time and the month window. Pieces split on "|" are
        /// read one by one: a piece containing caculateMonth gives the number after "=" once spaces
        /// are removed, and any other piece is parsed as a date. For example,
        /// "&lt;date&gt;|caculateMonth = 6" yields that date and 6. A piece that fails to parse
        /// falls back to the current time or to 3.
        /// </summary>
        private void GetParmInfo(string parm, out DateTime dtNow, out int caculateMonth)
        {
            dtNow = DateTime.Now;
            caculateMonth = 3;
            if (!string.IsNullOrEmpty(parm))
            {
                if (parm.Contains("|"))
                {
                    var parmT = parm.Split("|").ToList();
                    // Each piece overwrites the value before it. A later date piece that fails to
                    // parse resets dtNow to the current time even when an earlier piece had set
                    // it.
                    foreach (var item in parmT)
                    {
                        if (item.Contains("caculateMonth"))
                        {
                            try
                            {
                                // A piece with no "=" has no index 1 after the split; the
                                // IndexOutOfRangeException lands in the catch and gives 3.
                                caculateMonth = int.Parse(item.Replace(" ", "").Split("=")[1]);
                            }
                            catch
                            {
                                caculateMonth = 3;
                            }
                        }
                        else
                        {
                            try
                            {
                                dtNow = Convert.ToDateTime(item);
                            }
                            catch
                            {
                                dtNow = DateTime.Now;
                            }
                        }

                    }
                }
                else
                {
                    if (parm.Contains("caculateMonth"))
                    {
                        try
                        {
                            caculateMonth = int.Parse(parm.Replace(" ", "").Split("=")[1]);
                        }
                        catch
                        {
                            caculateMonth = 3;
                        }
                    }
                    else
                    {
                        try
                        {
                            dtNow = Convert.ToDateTime(parm);
                        }
                        catch
                        {
                            dtNow = DateTime.Now;
                        }
                    }
                }
            }
            //统计月份范围最多覆盖本年及上一年
            if (caculateMonth > dtNow.Month + 12)
            {
                // The window is capped at the reference month plus 12; for example, a reference
                // time in March with 20 gives 15. Zero or negative values are left unchanged, and
                // with zero the callers' month loops build no rows.
                caculateMonth = dtNow.Month + 12;
            }
        }
    }
}
