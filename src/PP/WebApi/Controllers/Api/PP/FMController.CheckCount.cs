/*
 * Builds a month-by-month count of safety checks per check type for each company, team, department
 * and top-level production area over the last N months, and saves the counts as
 * T_BI_HOME_BSRISKREASON rows. Departments, checks and check types are read once, and each query
 * is wrapped so that a failure or an empty result ends the job early with true. One shared
 * in-memory riskList holds both the stored rows and any new ones; each level looks up or creates
 * the row for a department, type and month, then overwrites its COUNT. Teams must run before
 * departments, because both roll up the counts of direct children that were already stamped with
 * this run's CODE. At the end only rows carrying the new CODE are batch-saved, together with the
 * sync task's timestamps.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;


namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 自动化统计FM信息
    /// </summary>
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        /// <summary>
        /// 定时任务：监管记录的数据补齐，生成每月的核查记录
        /// </summary>
        [HttpPost, Route("CaculateCheckCount")]
        public JsonActionResult<bool> CaculateCheckCount([FromBody]KeywordFilter filter)
        {
            // The inner try catches and logs any exception from the job itself, so the lambda
            // returns true whether counting succeeded or failed.
            return SafeExecute(() =>
            {
                try
                {
                    // Parameter1 sets how many calendar months to count, including the current
                    // one; 6 is used when it is missing or cannot be parsed.
                    var months = 6;
                    if (!string.IsNullOrEmpty(filter.Parameter1))
                    {
                        try
                        {
                            // A value of 0 or less parses fine but leaves every month loop empty,
                            // so no COUNT is written, even though dtMin is still computed from it.
                            months = int.Parse(filter.Parameter1);
                        }
                        catch
                        {
                            months = 6;
                        }
                    }
                    //计算最小月份开始时间范围
                    var dtMonth = DateTime.Now;
                    // Going back months-1 months makes the current month the last of the window;
                    // run in month 3 with months 6, this lands in month 10 of the previous year.
                    dtMonth = dtMonth.AddMonths((months - 1) * -1);
                    // Formatting with day 01 and midnight, then converting back, snaps the start
                    // to the first instant of that month, so whole months are counted.
                    var dtMin = Convert.ToDateTime(dtMonth.ToString("yyyy-MM-01 00:00:00"));
                    //查询所有部门
                    var monthFilter = new BaseFilter(filter.OrgId);
                    monthFilter.SelectField = new List<string>() { "ID", "NAME", "DEPARTMENT_TYPE", "PARENT_ID" };
                    IEnumerable<T_FM_DEPARTMENT> all = null;
                    try
                    {
                        // A failed query leaves all null and is handled like an empty result: the
                        // job returns true before touching the sync task.
                        all = GetEntities<T_FM_DEPARTMENT>(e => e.IS_DELETED == false && e.ENABLE_STATUS == 0, monthFilter);
                    }
                    catch
                    {
                        //继续
                    }
                    if (all == null || !all.Any())
                    {
                        return true;
                    }
                    //查询基础检查类型数据
                    var safeTypeFilter = new BaseFilter(filter.OrgId);
                    safeTypeFilter.SelectField = new List<string>() { "ID", "DEPARTMENTID", "CREATE_TIME", "ENABLE_STATUS", "STATUSPLAN", "CHECK_TYPE_ID" };
                    // Only the check query sets IgnoreDataRule; the department and check type
                    // queries keep the filter's default rules.
                    safeTypeFilter.IgnoreDataRule = true;
                    IEnumerable<T_BS_SAFE_CHECK> check = null;
                    try
                    {
                        // Requiring CHECK_TYPE_ID, DEPARTMENTID and CREATE_TIME to have values is
                        // what lets the later lambdas read DEPARTMENTID.Value and group by
                        // CREATE_TIME year and month. Checks older than dtMin are never loaded, so
                        // they count in no month.
                        check = GetEntities<T_BS_SAFE_CHECK>(e => e.CHECK_TYPE_ID.HasValue && e.DEPARTMENTID.HasValue && e.CREATE_TIME.HasValue
                        && e.ENABLE_STATUS == 0 && e.CREATE_TIME.Value >= dtMin, safeTypeFilter);
                    }
                    catch
                    {
                        //继续
                    }
                    if (check == null || !check.Any())
                    {
                        return true;
                    }
                    //检查类型数据
                    var searchFilter = new BaseFilter(filter.OrgId);
                    searchFilter.SelectField = new List<string>() { "ID", "NAME", "IS_DELETED", "ENABLE_STATUS" };
                    IEnumerable<T_BS_CHECK_TYPE> safeCheckType = null;
                    try
                    {
                        // No predicate is passed and IS_DELETED/ENABLE_STATUS are only selected,
                        // not filtered, so every returned type is counted. A type still yields
                        // rows only where some check of it exists in the window.
                        safeCheckType = GetEntities<T_BS_CHECK_TYPE>(null, searchFilter);
                    }
                    catch
                    {
                    }
                    if (safeCheckType == null || !safeCheckType.Any())
                    {
                        return true;
                    }
                    //码表标识
                    var CODE = DateTime.Now.ToString("yyyyMMddHHmmss");
                    //更新记录更新时间
                    var taskSync = GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                    if (taskSync.SYNC_PARAM != null)
                    {
                        taskSync.SYNC_PARAM = "";
                    }
                    // UPDATE_SUCCES_TIME is stamped before counting starts, while TASK_END_TIME is
                    // set only after all four levels finish. Both are saved in the same commit as
                    // the counts.
                    taskSync.UPDATE_SUCCES_TIME = DateTime.Now;
                    //检查计划类型码值
                    var CaculateType = BSCaculateType.FMBasic;
                    // perSOURCEID carries the current check type ID; stored rows match it through
                    // SOURCEID.
                    Guid perSOURCEID = Guid.Empty;
                    var count = 0; //核查

                    // numd is the 1-based position of a department within its level. numn1 keeps
                    // rising across every department and type pair of a level and is passed only
                    // when a new row is built. numj1 holds the children's roll-up for one month.
                    var numd = 0;
                    var numn1 = 0;
                    var numj1 = 0;
                    List<Guid> listSubDepID = new List<Guid>();
                    //查询部门已经核查的数据
                    var nowYear = dtMin.Year;
                    // Only YEAR is compared here, so rows of earlier months in dtMin's year are
                    // loaded too, but months outside the window are never looked up. New rows are
                    // appended to this list, so later levels find them and later rows are not
                    // created twice.
                    var riskList = GetEntities<T_BI_HOME_BSRISKREASON>(e =>e.YEAR>=nowYear && e.TYPE == CaculateType).ToList();
                    //年月列
                    var listYear = new List<int>();
                    var listMonth = new List<int>();
                    List<DateTime> listTime = new List<DateTime>();
                    var calMonth = DateTime.Now;
                    // listYear, listMonth and listTime are parallel lists indexed by j; j = 0 is
                    // dtMin's month and j = months-1 is the current month.
                    for (int j = 0; j < months; j++)
                    {
                        calMonth = dtMin.AddMonths(j);
                        listYear.Add(calMonth.Year);
                        listMonth.Add(calMonth.Month);
                        listTime.Add(calMonth);
                    }
                    var dt = DateTime.Now;
                    var dtStart = DateTime.Now;
                    T_BS_SAFE_CHECK check2 = null;
                    numd = 0;
                    numn1 = 0;

                    //统计公司
                    var objComps = all.Where(e => e.DEPARTMENT_TYPE == (int)FMDepartmentType.Company).OrderBy(e => e.NUM);
                    // Companies are taken in NUM order, so NUMD follows that order; a company's
                    // count covers only checks filed against its own ID.
                    foreach (var itemD in objComps)
                    {                    
                        numd++;
                        foreach (var typeItem in safeCheckType)
                        {
                            numn1++;
                            perSOURCEID = typeItem.ID;
                            // check2 is only an existence test: a type with no check for this
                            // company anywhere in the window is skipped, so no zero rows are made
                            // for it.
                            check2 = check.FirstOrDefault(e => e.CHECK_TYPE_ID == perSOURCEID && e.DEPARTMENTID == itemD.ID);
                            if (check2 == null)
                            {
                                continue;
                            }
                       
                            for (int j = 0; j < months; j++)
                            {
                                //公司层
                                var rowCompany1 = riskList.FirstOrDefault(e => e.DEPARTMENT_ID == itemD.ID && e.SOURCEID == perSOURCEID && e.YEAR == listYear[j] && e.MONTH == listMonth[j]);
                                // An existing row for this department, type, year and month is
                                // reused and overwritten; otherwise GetRiskReason builds one and
                                // it joins riskList.
                                if (rowCompany1 == null)
                                {
                                    rowCompany1 = GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, perSOURCEID, numn1, filter.OrgId, 0, listMonth[j], CaculateType);
                                    riskList.Add(rowCompany1);
                                }
                                // Checks are bucketed by the calendar month of CREATE_TIME. A
                                // month without checks gets COUNT 0, which overwrites any older
                                // value on a reused row.
                                count = check.Where(e => e.DEPARTMENTID == itemD.ID && e.CHECK_TYPE_ID == perSOURCEID
                                && e.CREATE_TIME.HasValue
                                && e.CREATE_TIME.Value.Year == listYear[j]
                                && e.CREATE_TIME.Value.Month == listMonth[j]
                                ).Count();
                                rowCompany1.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                rowCompany1.NUMD = numd;
                                rowCompany1.COUNT = count;
                                // CODE is the run's start time to the second. Stamping it marks
                                // the row as written by this run, which both the child roll-ups
                                // and the final save filter on.
                                rowCompany1.CODE = CODE;
                            }
                        }
                    }

                    //统计班组
                    numd = 0;
                    numn1 = 0;
                    var objTeams = all.Where(e => e.DEPARTMENT_TYPE == (int)FMDepartmentType.Team).OrderBy(e => e.NUM);
                    // Teams are counted in NUM order, and listSubDepID is rebuilt for each team
                    // from the departments whose PARENT_ID is its ID.
                    foreach (var itemD in objTeams)
                    {
                        numd++;
                        // Teams roll up their direct children the same way departments do. They are
                        // counted first, so a department's roll-up finds its teams' rows of this run.
                        listSubDepID = all.Where(e => e.PARENT_ID.HasValue && e.PARENT_ID.Value == itemD.ID).Select(e => e.ID).ToList();
                        foreach (var typeItem in safeCheckType)
                        {
                            numn1++;
                            perSOURCEID = typeItem.ID;
                            check2 = check.FirstOrDefault(e => e.CHECK_TYPE_ID == perSOURCEID && e.DEPARTMENTID == itemD.ID);
                            if (check2 == null)
                            {
                                // When the team has no check of this type, it is still counted if
                                // any direct child has one, so a parent appears whenever its
                                // children were checked.
                                if (listSubDepID != null && listSubDepID.Any())
                                {
                                    // DEPARTMENTID.Value is always present, because the check
                                    // query required DEPARTMENTID.HasValue.
                                    check2 = check.FirstOrDefault(e => e.CHECK_TYPE_ID == perSOURCEID && listSubDepID.Contains(e.DEPARTMENTID.Value));
                                    if (check2 == null)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            IEnumerable<T_BI_HOME_BSRISKREASON> subRecords;
                            for (int j = 0; j < months; j++)
                            {
                                var rowCompany1 = riskList.FirstOrDefault(e => e.DEPARTMENT_ID == itemD.ID && e.SOURCEID == perSOURCEID && e.YEAR == listYear[j] && e.MONTH == listMonth[j]);
                                if (rowCompany1 == null)
                                {
                                    rowCompany1 = GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, perSOURCEID, numn1, filter.OrgId, 0, listMonth[j], CaculateType);
                                    riskList.Add(rowCompany1);
                                }
                                count = check.Where(e => e.DEPARTMENTID == itemD.ID && e.CHECK_TYPE_ID == perSOURCEID
                                && e.CREATE_TIME.HasValue
                                && e.CREATE_TIME.Value.Year == listYear[j]
                                && e.CREATE_TIME.Value.Month == listMonth[j]
                                ).Count();
                                numj1 = 0;
                                if (listSubDepID != null && listSubDepID.Any())
                                {
                                    // Only child rows stamped with this run's CODE are summed. A
                                    // child skipped for this type in this run keeps an older CODE
                                    // and adds nothing, even if a stored row for it exists.
                                    subRecords = riskList.Where(e => e.CODE == CODE && e.SOURCEID == perSOURCEID && e.YEAR == listYear[j] && e.MONTH == listMonth[j] && listSubDepID.Contains(e.DEPARTMENT_ID));
                                    if (subRecords != null && subRecords.Any())
                                    {
                                        numj1 = subRecords.Sum(e => e.COUNT);
                                    }
                                }
                                rowCompany1.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                rowCompany1.NUMD = numd;
                                // COUNT is the team's own checks plus its children's COUNT values,
                                // so one level of rows feeds the next.
                                rowCompany1.COUNT = count + numj1;
                                rowCompany1.CODE = CODE;
                            }
                        }
                    }
                    //统计部门
                    numd = 0;
                    numn1 = 0;
                    var objDeps = all.Where(e => e.DEPARTMENT_TYPE == (int)FMDepartmentType.Department).OrderBy(e => e.NUM);
                    // Departments run after teams; any team directly under a department already
                    // has its rows of this run stamped with CODE, so the department's roll-up
                    // includes the team totals.
                    foreach (var itemD in objDeps)
                    {
                        numd++;
                        listSubDepID = all.Where(e => e.PARENT_ID.HasValue && e.PARENT_ID.Value == itemD.ID).Select(e => e.ID).ToList();
                        foreach (var typeItem in safeCheckType)
                        {
                            numn1++;
                            perSOURCEID = typeItem.ID;
                            check2 = check.FirstOrDefault(e => e.CHECK_TYPE_ID == perSOURCEID && e.DEPARTMENTID == itemD.ID);
                            if (check2 == null)
                            {
                                if (listSubDepID != null && listSubDepID.Any())
                                {
                                    check2 = check.FirstOrDefault(e => e.CHECK_TYPE_ID == perSOURCEID && listSubDepID.Contains(e.DEPARTMENTID.Value));
                                    if (check2 == null)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            IEnumerable<T_BI_HOME_BSRISKREASON> subRecords;
                            for (int j = 0; j < months; j++)
                            {
                                var rowCompany1 = riskList.FirstOrDefault(e => e.DEPARTMENT_ID == itemD.ID && e.SOURCEID == perSOURCEID && e.YEAR == listYear[j] && e.MONTH == listMonth[j]);
                                if (rowCompany1 == null)
                                {
                                    rowCompany1 = GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, perSOURCEID, numn1, filter.OrgId, 0, listMonth[j], CaculateType);
                                    riskList.Add(rowCompany1);
                                }
                                count = check.Where(e => e.DEPARTMENTID == itemD.ID && e.CHECK_TYPE_ID == perSOURCEID
                                && e.CREATE_TIME.HasValue
                                && e.CREATE_TIME.Value.Year == listYear[j]
                                && e.CREATE_TIME.Value.Month == listMonth[j]
                                ).Count();
                                numj1 = 0;
                                if (listSubDepID != null && listSubDepID.Any())
                                {
                                    subRecords = riskList.Where(e => e.CODE == CODE && e.SOURCEID == perSOURCEID && e.YEAR == listYear[j] && e.MONTH == listMonth[j] && listSubDepID.Contains(e.DEPARTMENT_ID));
                                    if (subRecords != null && subRecords.Any())
                                    {
                                        numj1 = subRecords.Sum(e => e.COUNT);
                                    }
                                }
                                rowCompany1.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                rowCompany1.NUMD = numd;
                                // Example: a department with 2 checks of a type in month j, whose
                                // two teams were given COUNT 3 and 1 in this run, gets COUNT 2 + 3
                                // + 1 = 6.
                                rowCompany1.COUNT = count + numj1;
                                rowCompany1.CODE = CODE;
                            }
                        }
                    }
                    //统计生产区域
                    numd = 0;
                    numn1 = 0;
                    // Only production areas with no parent are counted, and no ordering is
                    // applied, so NUMD follows the order in which the departments were returned.
                    var objBuildings = all.Where(e => e.DEPARTMENT_TYPE == (int)FMDepartmentType.Building && e.PARENT_ID == null);
                    foreach (var itemD in objBuildings)
                    {
                        numd++;
                        listSubDepID = all.Where(e => e.PARENT_ID.HasValue && e.PARENT_ID.Value == itemD.ID).Select(e => e.ID).ToList();
                        foreach (var typeItem in safeCheckType)
                        {
                            numn1++;
                            perSOURCEID = typeItem.ID;
                            check2 = check.FirstOrDefault(e => e.CHECK_TYPE_ID == perSOURCEID && e.DEPARTMENTID == itemD.ID);
                            if (check2 == null)
                            {
                                if (listSubDepID != null && listSubDepID.Any())
                                {
                                    check2 = check.FirstOrDefault(e => e.CHECK_TYPE_ID == perSOURCEID && listSubDepID.Contains(e.DEPARTMENTID.Value));
                                    if (check2 == null)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            for (int j = 0; j < months; j++)
                            {
                                var rowCompany1 = riskList.FirstOrDefault(e => e.DEPARTMENT_ID == itemD.ID && e.SOURCEID == perSOURCEID && e.YEAR == listYear[j] && e.MONTH == listMonth[j]);
                                if (rowCompany1 == null)
                                {
                                    rowCompany1 = GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, perSOURCEID, numn1, filter.OrgId, 0, listMonth[j], CaculateType);
                                    riskList.Add(rowCompany1);
                                }
                                // The count for an area holds its own checks of the type in month
                                // j and those of its direct sub-units.
                                count = check.Where(e => (e.DEPARTMENTID == itemD.ID || listSubDepID.Contains(e.DEPARTMENTID.Value)) && e.CREATE_TIME.HasValue
                                && e.CHECK_TYPE_ID == perSOURCEID
                                && e.CREATE_TIME.Value.Year == listYear[j]
                                && e.CREATE_TIME.Value.Month == listMonth[j]
                                ).Count();
                                rowCompany1.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                rowCompany1.NUMD = numd;
                                // Unlike teams and departments, an area sums the raw checks of
                                // itself and its direct children rather than their rows' COUNT.
                                // Checks filed deeper in the tree therefore do not reach the area.
                                rowCompany1.COUNT = count;
                                rowCompany1.CODE = CODE;
                            }
                        }
                    }
                    //更新到数据库
                    var UpdateResult = riskList.Where(e => e.CODE == CODE);
                    // UpdateResult is a lazy query over riskList. It is evaluated in the commit
                    // callback and holds every row stamped with this run's CODE, both reused and
                    // newly created. Rows of months or types skipped in this run are left out and
                    // keep their stored values.
                    taskSync.TASK_END_TIME = DateTime.Now;
                    // The sync task update and the batch save of the rows both use the NoCommit
                    // variants inside the UnifiedCommit callback, so committing them is left to
                    // UnifiedCommit.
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
                    // The stack trace is logged when present; otherwise the request path and
                    // message are logged. The filter is always logged as JSON, so a failed run can
                    // be reproduced with the same Keyword and Parameter1.
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        Logger.LogError("错误日志：[StackTrace]" + ex.StackTrace);
                    else
                        Logger.LogError("【" + HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message);
                    Logger.LogError("filter：" + filter.ToJson());
                }
                // The lambda returns true whether or not the job succeeded, so a failure shows up
                // only in the log.
                return true;

            });
        }
    }
}
