/*
 * Builds three hazard statistics tables for a BI home page in one POST action and saves them in a
 * single commit. Parameter1 can override the reference date and the number of months looked back.
 * Mines and their sub-departments two levels down are collected first, and all three statistics
 * group hazard records through that mapping. The action computes monthly per-mine rectification
 * rates for the recent months, yearly rectified and unrectified counts per mine, and the eight
 * most frequent check contents of the year. It then updates the sync task's timing fields,
 * commits, and writes a detail log with the number of rows touched.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums.BI;
using NORNEZA.MS.Domain.Enums.BS;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace NORNEZA.SC.WebApi.Controllers.Api.BI
{
    [Route("api/PP/BIHome")]
    [TypeFilter(typeof(CustomActionFilterAttribute))]
    public class BIHomeController : AuthorizeApiController<T_BI_HRISK_COUNT>
    {
        /// <summary>
        /// Receives the sync log detail service from the constructor and is used once, after the
        /// commit, to record how many rows were written.
        /// </summary>
        private IFMSyncLogDetailService SyncLogDetailService { get; set; }

        public BIHomeController(IFMSyncLogDetailService syncLogDetailService)
        {
            SyncLogDetailService = syncLogDetailService;
        }

        [HttpPost]
        [Route("InsertBIHomeSafe")]
        public JsonActionResult<bool> InsertBIHomeSafe([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // dtStart is taken before any work so the task record shows when this run began;
                // dtNow is only the default reference date and may be overridden from Parameter1.
                DateTime dtStart = DateTime.Now;
                DateTime dtNow = DateTime.Now;
                int iYearMonthCount = 6;
                // Parameter1 is either one date text, or pipe-separated items such as "a date
                // text|caculateMonth=3". The item holding caculateMonth sets the month count, and
                // every other non-empty item is parsed as a date, so the last parsable date wins.
                if (!string.IsNullOrEmpty(filter.Parameter1))
                {
                    if (filter.Parameter1.Contains("|") &&  filter.Parameter1.Contains("caculateMonth"))
                    {
                        var arr1 = filter.Parameter1.Split("|");
                        foreach (string item in arr1)
                        {
                            if (string.IsNullOrEmpty(item)) continue;
                            if (item.Contains("caculateMonth"))
                            {
                                try
                                {
                                    // The value after "=" becomes the month count; with no value
                                    // the index throws, and the catch falls back to 6.
                                    iYearMonthCount = int.Parse(item.Split("=", StringSplitOptions.RemoveEmptyEntries)[1]);
                                }
                                catch { iYearMonthCount = 6; }
                            }
                            else
                            {
                                try
                                {
                                    dtNow = Convert.ToDateTime(item);
                                }
                                catch { dtNow = DateTime.Now; }
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            dtNow = Convert.ToDateTime(filter.Parameter1);
                        }
                        catch { dtNow = DateTime.Now; }
                    }
                }
                // A count over 12 stops the run with false before anything is read or saved, and
                // no log is written.
                if (iYearMonthCount > 12) return false;
                //同步日志记录
                //--根据任务模块类型获取模块
                var model = GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                if (model != null)
                {
                    model.CURR_TASK_START_TIME = dtStart;
                    model.UPDATE_SUCCES_TIME = DateTime.Now;
                    // SYNC_PARAM is cleared so earlier parameters are not kept on the task.
                    model.SYNC_PARAM = "";//记录下日志的时候，不要记录过去的日志
                }

                //获取当前时间之前的若干个月（默认6个月）
                DateTime dtMin = DateTime.Now;
                // dtMin is the first day of the current real month, moved back by the month count.
                // If the current month is month 8 and the count is 6, dtMin falls on month 2, and
                // the loop below covers months 2 through 7, so the current month is left out. This
                // window uses DateTime.Now, not dtNow.
                dtMin = Convert.ToDateTime(dtMin.ToString("yyyy-MM-01 00:00:00")).AddMonths(-1 * iYearMonthCount);
                //1. 最近若干个月，每个月各生产单位的隐患整改率数据统计
                List<T_BI_HRISKCHANGE_PEC> listChangePec = new List<T_BI_HRISKCHANGE_PEC>();
                //2. 当年各生产单位的已整改、未整改数量数据统计，一个生产单位仅创建一行
                List<T_BI_HRISK_COUNT> listRiskCount = new List<T_BI_HRISK_COUNT>();
                //3.  隐患检查内容排行
                List<T_BI_HRISK_TOP> listRiskTop = new List<T_BI_HRISK_TOP>();
                //1.2.1 获取最近几个月的清单
                 Expression<Func<T_BI_HRISKCHANGE_PEC, bool>> changePecWhere = (e) => !e.IS_DELETED;
                // If the window, which ends at the current real month, stays inside one year,
                // only months from dtMin onward are loaded. Otherwise every row from dtMin's year
                // onward is loaded, and the monthly loop below picks the exact months.
                if (dtMin.Year == DateTime.Now.Year)
                {
                    changePecWhere = changePecWhere.And(e => e.YEAR == dtMin.Year && e.MONTH >= dtMin.Month);
                }
                else
                {
                    changePecWhere = changePecWhere.And(e => e.YEAR >= dtMin.Year);
                }
                var listRiskCountChange = GetEntities(changePecWhere).ToList();
                //1.1.2  获取所有的部门信息
                var dictDepListPec = new Dictionary<T_FM_DEPARTMENT, List<Guid>>();
                // Departments are ordered by type, so mines keep that order in listMine and in the
                // per-mine rows built below.
                var listDeps = GetEntities<T_FM_DEPARTMENT>(e => !e.IS_DELETED).OrderBy(e => e.DEPARTMENT_TYPE).ToList();
                List<T_FM_DEPARTMENT> listMine = new List<T_FM_DEPARTMENT>();
                foreach (var item in listDeps)
                {
                    if (item.DEPARTMENT_TYPE == (int)FMDepartmentType.矿山)
                    {
                        listMine.Add(item);
                    }
                }
                //循环生产单位，再根据生产单位获取部门（这里部门类型按照最高级矿山来获取）
                foreach (T_FM_DEPARTMENT mine in listMine)
                {
                    // Each mine's list holds its direct children, their children and the mine
                    // itself. Departments three or more levels below a mine are not included, so
                    // their hazards are never counted.
                    var listChildDeps = listDeps.Where(e => e.PARENT_ID == mine.ID);
                    List<Guid> listItemVal = new List<Guid>();
                    if (listChildDeps != null && listChildDeps.Any())
                    {
                        listItemVal = listChildDeps.Select(e => e.ID).ToList();
                        var listGrandChildDeps = listDeps.Where(e => e.PARENT_ID.HasValue && listItemVal.Contains(e.PARENT_ID.Value));
                        if (listGrandChildDeps != null && listGrandChildDeps.Any())
                        {
                            listItemVal.AddRange(listGrandChildDeps.Select(e => e.ID).ToList());
                        }
                    }
                    listItemVal.Add(mine.ID);//下级部门和本级部门的值
                    dictDepListPec.Add(mine, listItemVal);
                }
                // Hazard records created from dtMin onward are fetched once; each month and mine
                // then picks its share in memory.
                var listSubmitContentPec = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => !e.IS_DELETED && e.DEPARTMENT_ID.HasValue && e.CREATE_TIME.HasValue && e.CREATE_TIME >= dtMin);
                DateTime dtSearchMin = dtMin;
                DateTime dtSearchMax = dtMin;
                for (int i = 0; i < iYearMonthCount; i++)
                {
                    dtSearchMin = dtMin.AddMonths(i);
                    // dtSearchMax is one second before the next month starts, so both bounds below
                    // are inclusive and cover the whole month.
                    dtSearchMax = dtMin.AddMonths(i + 1).AddSeconds(-1);
                    foreach (var item in dictDepListPec)
                    {
                        // An existing row for the same year, month and department is reused, so
                        // rerunning the action updates rows instead of adding duplicates.
                        var riskChangeModel = listRiskCountChange.FirstOrDefault(e => e.YEAR == dtSearchMin.Year && e.MONTH == dtSearchMin.Month && e.DEPARTMENT_ID == item.Key.ID);
                        if (riskChangeModel == null)
                        {
                            riskChangeModel = new T_BI_HRISKCHANGE_PEC();
                            riskChangeModel.ID = Guid.NewGuid();
                            riskChangeModel.ORG_ID = filter.OrgId;
                            riskChangeModel.DEPARTMENT_ID = item.Key.ID;
                            riskChangeModel.DEPARTMENT_NAME = item.Key.NAME;
                            riskChangeModel.YEAR = dtSearchMin.Year;
                            riskChangeModel.MONTH = dtSearchMin.Month;
                            // The month is zero-padded, so month 3 is written as 03 between the
                            // year and the month suffix.
                            riskChangeModel.YEARMONTH = riskChangeModel.YEAR + "年" + (riskChangeModel.MONTH <= 9 ? "0" + riskChangeModel.MONTH : (object)riskChangeModel.MONTH) + "月";
                            if (item.Key.MineType.HasValue) riskChangeModel.MINETYPE = (FMProductionUnit)item.Key.MineType.Value;
                            try { riskChangeModel.DEPARTMENT_TYPE = (FMDepartmentType)item.Key.DEPARTMENT_TYPE; }
                            catch { riskChangeModel.DEPARTMENT_TYPE = FMDepartmentType.矿山; }
                        }
                        // Both counts are reset before counting, so a reused row gets fresh values
                        // rather than adding onto the old ones.
                        riskChangeModel.COUNT = 0;
                        riskChangeModel.COUNT_DEL = 0;
                        var listCount1 = listSubmitContentPec.Where(e => dtSearchMin <= e.CREATE_TIME && e.CREATE_TIME <= dtSearchMax && item.Value.Contains(e.DEPARTMENT_ID.Value));
                        if (listCount1 != null && listCount1.Any())
                        {
                            riskChangeModel.COUNT = listCount1.Count();
                            foreach (var item3 in listCount1)
                            {
                                // Records in either of these two states count toward COUNT_DEL,
                                // which is the numerator of the rate computed below.
                                if (item3.RiskContentState == (int)RiskContentState.有效 || item3.RiskContentState == (int)RiskContentState.失效)
                                    riskChangeModel.COUNT_DEL += 1;
                            }
                        }
                        listChangePec.Add(riskChangeModel);
                    }
                }
                foreach (var item in listChangePec)
                {
                    // When there are no hazards, the stored rate is 0 but the display text is
                    // "100.00%".
                    if (item.COUNT == 0)
                    {
                        item.CHANGE_PERCENT = 0;
                        item.CHANGE_PERCENT_SHOW = "100.00%";
                    }
                    else
                    {
                        // Rectified over total as a percentage, rounded to two decimals. For
                        // example, 3 rectified out of 4 gives 75 and "75%", none rectified 0 and
                        // "0%".
                        item.CHANGE_PERCENT = Math.Round(Convert.ToDecimal(100.0 * item.COUNT_DEL / item.COUNT), 2);
                        item.CHANGE_PERCENT_SHOW = item.CHANGE_PERCENT.ToString() + "%";
                    }
                }
                // The yearly step uses dtNow's year, so a date passed in Parameter1 moves only
                // this step and the top list, not the monthly window.
                var listSubmitContentPec2 = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => !e.IS_DELETED && e.DEPARTMENT_ID.HasValue && e.CREATE_TIME.HasValue && e.CREATE_TIME.Value.Year == dtNow.Year);
                var listCount2 = GetEntities<T_BI_HRISK_COUNT>(e => e.YEAR == dtNow.Year && !e.IS_DELETED);
                foreach (var item in dictDepListPec)
                {
                    // As in the monthly step, the existing row of this year for the mine is
                    // reused, so there is only one row per mine per year.
                    var riskCountModel = listCount2.FirstOrDefault(e => e.DEPARTMENT_ID.HasValue && !e.IS_DELETED && e.DEPARTMENT_ID.Value == item.Key.ID);
                    if (riskCountModel == null)
                    {
                        riskCountModel = new T_BI_HRISK_COUNT();
                        riskCountModel.ID = Guid.NewGuid();
                        riskCountModel.ORG_ID = filter.OrgId;
                        riskCountModel.YEAR = dtNow.Year;
                        try { riskCountModel.MINETYPE = item.Key.MineType == null ? (FMProductionUnit?)null : (FMProductionUnit)item.Key.MineType.Value; }
                        catch { }
                        try { riskCountModel.DEPARTMENT_TYPE = FMDepartmentType.矿山; }
                        catch { }
                        riskCountModel.DEPARTMENT_ID = item.Key.ID;
                        riskCountModel.DEPARTMENT_NAME = item.Key.NAME;
                    }
                    // Counts are rebuilt from scratch. Any record not in the two states above is
                    // counted as unrectified, including a record whose state is null.
                    riskCountModel.COUNT_CHANGE = 0;
                    riskCountModel.COUNT_UNCHANGE = 0;
                    // The whole-year hazard list is loaded once and filtered by department here,
                    // the mine and its sub-departments as in the monthly step.
                    var listCount1 = listSubmitContentPec2.Where(e => item.Value.Contains(e.DEPARTMENT_ID.Value));
                    if (listCount1 != null && listCount1.Any())
                    {
                        foreach (var item3 in listCount1)
                        {
                            if (item3.RiskContentState.HasValue && (item3.RiskContentState == (int)RiskContentState.有效 || item3.RiskContentState == (int)RiskContentState.失效))
                                riskCountModel.COUNT_CHANGE += 1;
                            else
                                riskCountModel.COUNT_UNCHANGE += 1;
                        }
                    }
                    listRiskCount.Add(riskCountModel);
                }
                //获取前8条类型，开始处理
                List<Guid> listTopID = new List<Guid>();
                // The IDs of this year's existing top rows are kept so the old rows can be deleted
                // in the same commit that saves the new ones; the new rows get fresh IDs, so none
                // of them is deleted.
                var listTop = GetEntities<T_BI_HRISK_TOP>(e => e.YEAR == dtNow.Year && !e.IS_DELETED);
                if (listTop != null && listTop.Any())
                {
                    listTopID = listTop.Select(e => e.ID).ToList();
                }
                // Records with a null CHECKCONTENT are skipped because the text is used as a
                // dictionary key below.
                var listSubmitContentPec4 = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => !e.IS_DELETED && e.DEPARTMENT_ID.HasValue && e.CREATE_TIME.HasValue && e.CREATE_TIME.Value.Year == dtNow.Year && e.CHECKCONTENT != null);
                Dictionary<string,int> dict1 = new Dictionary<string, int>();
                foreach (var item in listSubmitContentPec4)
                {
                    if (dict1.ContainsKey(item.CHECKCONTENT))
                    {
                        dict1[item.CHECKCONTENT] += 1;
                    }
                    else
                    {
                        dict1.Add(item.CHECKCONTENT, 1);
                    }
                }
                foreach (var item in dict1)
                {
                    T_BI_HRISK_TOP model1 = new T_BI_HRISK_TOP();
                    model1.ID = Guid.NewGuid();
                    model1.ORG_ID = filter.OrgId;
                    model1.DEPARTMENT_TYPE = FMDepartmentType.岗位;
                    // Top rows are org-wide for the year, so no department or main record is set.
                    model1.DEPARTMENT_ID = Guid.Empty;
                    model1.MAINID = Guid.Empty;
                    model1.YEAR = dtNow.Year;
                    model1.CHECKCONTENT = item.Key;
                    model1.COUNT = item.Value;
                    listRiskTop.Add(model1);
                }
                // Only the eight highest counts are kept. RemoveAt(8) is called repeatedly, since
                // j is stepped back after each removal, until eight items remain; with 11 items it
                // runs three times.
                if (listRiskTop.Count > 8)
                {
                    listRiskTop = listRiskTop.OrderByDescending(e => e.COUNT).ToList() ;
                    for (int i = listRiskTop.Count,j=8; j < i; j++)
                    {
                        listRiskTop.RemoveAt(j);
                        i--;
                        j--;
                    }
                }

                if (model != null)
                    model.TASK_END_TIME = DateTime.Now;
                // All updates, inserts and the delete of the old top rows are committed together,
                // so a failure part way does not leave a partly replaced set.
                UnifiedCommit(() =>
                {
                    if (model != null) UpdateEntityNoCommit(model);
                    if (listChangePec.Count > 0) BantchSaveEntityNoCommit(listChangePec);
                    if (listRiskCount.Count > 0) BantchSaveEntityNoCommit(listRiskCount);
                    if (listRiskTop.Count > 0) BantchSaveEntityNoCommit(listRiskTop);
                    if (listTopID.Count > 0) BantchDeleteEntityNoCommit<T_BI_HRISK_TOP>(listTopID);
                });
                //插入日志
                int iCountInsertLog = (listChangePec != null && listChangePec.Any() ? listChangePec.Count : 0) +
                    (listRiskCount != null && listRiskCount.Any() ? listRiskCount.Count : 0) +
                    (listRiskTop != null && listRiskTop.Any() ? listRiskTop.Count : 0) +
                    (listTopID != null && listTopID.Any() ? listTopID.Count : 0);
                // The log is written after the commit, together with the raw Parameter1 text of
                // this request.
                SyncLogDetailService.InsertSyncLogDetail(HttpContext.Items, HttpContext.TraceIdentifier, filter.OrgId, iCountInsertLog, filter.Parameter1);
                return true;
            });
        }
    }
}
