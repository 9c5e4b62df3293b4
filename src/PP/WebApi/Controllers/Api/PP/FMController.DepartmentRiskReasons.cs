/*
 * Recomputes monthly hidden-danger statistics for each department over a recent window of months
 * and saves them as T_BI_HOME_BSRISKREASON rows. Each department gets an on-time count, an overdue
 * count, a not-rectified count and a rectification percentage. Source data is read once: enabled
 * departments, risk submission contents, and safe-check details with CHECKRESULT 20 created since
 * the window start. Existing result rows are loaded into one list that serves both as the lookup
 * cache and as the set to save, and GetRiskReason creates any missing rows, which are appended to
 * it. Departments are processed by type in a fixed order (2, 1, 0, then parentless 3) because
 * higher levels sum rows already filled for their sub-departments, and the percentage pass runs
 * last over all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NORNEZA.Infrastructure.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Utility;
using Microsoft.Extensions.Logging;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.WebApi.Models;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Api;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 安全风险管理接口
    /// </summary>
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        #region 
        /// <summary>
        /// 计算统一的方法
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>

        [HttpPost("ExecCalcuteDepAndRiskReason")]
        public bool ExecCalcuteDepAndRiskReason(BaseFilter filter)
        {
            // Any exception in the body is logged by the outer catch and the method still returns
            // true, so the return value never signals failure; a failure before the final commit
            // means nothing is written.
            try
            {
                // Window length in months, counting the current month; it stays 6 unless
                // Parameter1 holds text that parses as an integer.
                int NUM = 6;

                if (!string.IsNullOrEmpty(filter.Parameter1))
                {
                    try
                    {
                        // int.Parse throws on non-numeric or out-of-range text, and the inner
                        // catch turns that back into the default of 6. Zero or negative values are
                        // accepted and leave the month lists empty, so no counts are computed and
                        // only the task record and the loaded rows are written back.
                        NUM = int.Parse(filter.Parameter1);
                    }
                    catch (Exception e)
                    {
                        NUM = 6;
                    }

                }
                // First instant of the window: day 1 at midnight of the month NUM-1 months back,
                // produced by formatting with a fixed day and time and parsing the text again.
                // Example: with NUM = 6 and a run on any day of month M, dtMin is day 1 of month
                // M-5 at 00:00:00, so the window covers M-5 through M.
                DateTime dtMin = Convert.ToDateTime(DateTime.Now.AddMonths(-1 * (NUM - 1)).ToString("yyyy-MM-01 00:00:00"));
                BaseFilter bf = new BaseFilter(filter.OrgId);


                // This filter is used only for the department query; it restricts the columns to
                // those read later (ID, type, parent, ordering NUM and PATH) and sets
                // IgnoreDataRule.
                bf.SelectField = new List<string>() { "ID", "NAME", "DEPARTMENT_TYPE", "PARENT_ID", "NUM", "PATH" };
                bf.IgnoreDataRule = true;


                //获取组织机构（有效）
                IEnumerable<T_FM_DEPARTMENT> listDep = null;
                try
                {
                    // Errors from the department query are swallowed; the null that remains is
                    // handled like an empty result just below.
                    listDep = this.GetEntities<T_FM_DEPARTMENT>(e => !e.IS_DELETED && e.ENABLE_STATUS == 0, bf);
                }
                catch { }
                if (listDep == null || !listDep.Any())
                {

                    // With no enabled departments there is nothing to aggregate, so the method
                    // returns before the sync task is loaded, and that task is left unstamped.
                    return true;
                }

                //【一】查询 安全风险已整改的隐患，关联的安全检查 明细ID
                var listSubComplete = this.GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.DEPARTMENT_ID.HasValue && e.CREATE_TIME.HasValue && e.CREATE_TIME.Value >= dtMin);

                // IDs of safe-check details that already have a risk submission. Those details are
                // already counted through their submissions, so the detail query excludes them to
                // avoid counting them twice in the not-rectified totals.
                var listDetailID = listSubComplete.Where(e => e.SAFE_CHECK_DETAIL_ID.HasValue).Select(e => e.SAFE_CHECK_DETAIL_ID.Value);
                // Base condition for safe-check details: not deleted, CHECKRESULT equal to 20, a
                // department set, and created inside the same window as the submissions.
                Expression<Func<T_BS_SAFE_CHECK_DETAIL, bool>> req = e => !e.IS_DELETED && e.CHECKRESULT.HasValue && e.CHECKRESULT.Value == 20 && e.CREATE_TIME.HasValue && e.CREATE_TIME.Value >= dtMin && e.DEPARTMENT_ID.HasValue;
                if (listDetailID != null && listDetailID.Any())
                {
                    // The exclusion is added only when there are linked detail IDs; otherwise the
                    // base condition is used unchanged.
                    req = req.And(e => !listDetailID.Contains(e.ID));


                }
                //查询 安全检查明细已整改的隐患
                var listSubDetail = this.GetEntities<T_BS_SAFE_CHECK_DETAIL>(req);



                // Timestamp code written to every row touched in this run, so all rows produced by
                // one run share the same CODE.
                var CODE = DateTime.Now.ToString("yyyyMMddHHmmss");
                // Indicator codes handled for each department: 5 on time, 10 overdue, 15 not
                // rectified, and 20. Code 20 has no case in the switches below, but perVal is left
                // at 20 after the loops and becomes the SOURCEVAL of the percentage rows.
                List<int> perVals = new List<int>() { 5, 10, 15, 20 };
                List<string> PERReasons = new List<string>() { "按时整改隐患", "超期整改隐患", "未整改隐患", "隐患整改率" };
                // Sync task identified by filter.Keyword; its parameter is cleared and it is saved
                // together with the result rows at the end.
                var taskSync = this.GetEntity<T_FM_SYNC_TASK>(filter.Keyword);
                if (taskSync.SYNC_PARAM != null)
                {
                    taskSync.SYNC_PARAM = "";
                }
                // Stamped before the computation starts, while TASK_END_TIME is set after it; both
                // stamps reach storage only if the run gets to the final save.
                taskSync.UPDATE_SUCCES_TIME = DateTime.Now;

                int perVal = 0;

                int DoRiskCompleteTotal = 0;//整改按时隐患数量
                int DoRiskNotCompleteTotal = 0;//整改逾期隐患数量
                int DoSubDepartmentTotal = 0;
                int numD = 0;//部门序号
                List<Guid> listSubDepID = new List<Guid>();
                DateTime dtMinEd = DateTime.Now.AddMinutes(1);
                int perValNum = perVals.Count;

                // Every row read and written here is a Month1 row, keyed by department type,
                // department, year, month, SOURCEID Guid.Empty, NUMS and SOURCEVAL.
                var CaculateType = BSCaculateType.Month1;
                int year = dtMin.Year;

                // Loads existing rows from the window's first year on and materialises them as a
                // List, so lookups and Add calls run in memory. Because the whole list is saved at
                // the end, a row found here is updated in place rather than inserted again. Only
                // YEAR is filtered, so rows for earlier months of that year are also loaded and,
                // if their COUNT is not negative, saved back unchanged.
                var UpdateResult = this.GetEntities<T_BI_HOME_BSRISKREASON>(e => e.YEAR >= year && e.TYPE == CaculateType).ToList();


                List<int> listYear = new List<int>();
                List<int> listMonth = new List<int>();

                List<DateTime> listDtFillThree = new List<DateTime>();

                DateTime dtStart = DateTime.Now;
                // Expands the window into parallel year and month lists indexed by j. Example: NUM
                // = 3 starting in November gives years [Y, Y, Y+1] and months [11, 12, 1], so a
                // window that crosses a year boundary keeps the correct year for each month.
                for (var i = 0; i < NUM; i++)
                {
                    dtStart = dtMin.AddMonths(i);
                    listYear.Add(dtStart.Year);

                    listMonth.Add(dtStart.Month);
                    listDtFillThree.Add(dtStart);

                }

                DateTime dtAddSw = DateTime.Now;
                DateTime dtAddSwNew = DateTime.Now;
                numD = 0;





                //二：部门下的指标查询
                var listDepJgZyxG = listDep.Where(e => e.DEPARTMENT_TYPE == 2).OrderBy(e => e.NUM);


                // Type 2 departments come first because the type 1 and type 0 passes later sum
                // their rows. Ordering by NUM gives each department its rank numD, which is stored
                // as NUMD on its rows.
                foreach (var itemD in listDepJgZyxG)
                {
                    numD++;

                    // Only 5, 10 and 15 have cases; for 20 the switch does nothing in every pass.
                    for (var perValY = 0; perValY < perValNum; perValY++)
                    {
                        perVal = perVals[perValY];
                        switch (perVal)
                        {
                            case 5://按时整改的隐患
                                for (int j = 0; j < NUM; j++)
                                {
                                    // Looks up this department's on-time row (NUMS 1) for month j.
                                    // A row added here is visible to every later lookup in this
                                    // run, including the sub-department sums in the other passes.
                                    var tempFactor5 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 1 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor5 == null)
                                    {

                                        // A missing row is created by GetRiskReason with the same
                                        // key values the lookup used, plus the organisation, and
                                        // is appended to the list that gets saved.
                                        tempFactor5 = this.GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, Guid.Empty, 1, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor5);
                                    }

                                    // Counts the department's own submissions created within
                                    // calendar month j that are not flagged overdue. The month
                                    // runs from day 1 at 00:00:00 to one second before the first
                                    // of the next month, e.g. 23:59:59 on the 30th for a 30-day
                                    // month.
                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1)) && !e.OVERDUE_FLAG).Count();
                                    tempFactor5.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor5.NUMD = numD;
                                    tempFactor5.COUNT = DoRiskCompleteTotal;
                                    tempFactor5.CODE = CODE;

                                }

                                break;
                            case 10://逾期整改的隐患
                                for (int j = 0; j < NUM; j++)
                                {
                                    // Type 2 is written here as a literal, as it is in case 15; it
                                    // equals itemD.DEPARTMENT_TYPE because this pass visits only
                                    // type 2, so the key is the same as in the other cases.
                                    var tempFactor10 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == 2 && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 2 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor10 == null)
                                    {

                                        tempFactor10 = this.GetRiskReason(2, listYear[j], itemD.ID, Guid.Empty, 2, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor10);
                                    }

                                    // Same month range, but counting only submissions with
                                    // OVERDUE_FLAG set; DoRiskCompleteTotal is reused as a scratch
                                    // counter.
                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1)) && e.OVERDUE_FLAG).Count();
                                    tempFactor10.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor10.NUMD = numD;
                                    tempFactor10.COUNT = DoRiskCompleteTotal;
                                    tempFactor10.CODE = CODE;
                                }
                                break;
                            case 15://未整改项
                                for (int j = 0; j < NUM; j++)
                                {
                                    var tempFactor15 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == 2 && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 3 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor15 == null)
                                    {

                                        tempFactor15 = this.GetRiskReason(2, listYear[j], itemD.ID, Guid.Empty, 3, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor15);
                                    }
                                    //未整改的上报隐患数
                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1))).Count();
                                    //未整改的检查隐患数
                                    DoRiskNotCompleteTotal = 0;
                                    // With no unlinked details at all, the detail part of the
                                    // not-rectified count stays zero.
                                    if (listSubDetail != null && listSubDetail.Any())
                                    {
                                        DoRiskNotCompleteTotal = listSubDetail.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1))).Count();
                                    }
                                    tempFactor15.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor15.NUMD = numD;
                                    // Not-rectified count = all of the department's submissions in
                                    // the month, whether flagged overdue or not, plus the month's
                                    // details that have no submission. Example: 4 submissions (3
                                    // on time, 1 overdue) and 2 unlinked details give 6, while the
                                    // other two rows get 3 and 1.
                                    tempFactor15.COUNT = DoRiskCompleteTotal + DoRiskNotCompleteTotal;
                                    tempFactor15.CODE = CODE;

                                }

                                break;
                            default: break;
                        }

                    }
                }



                //三：二级部门数据明细和整改原因

                numD = 0;
                // Type 1 departments are processed after type 2 so their sub-department sums see
                // this run's counts; numD restarts, so ranks are counted within each type.
                var listDepEj = listDep.Where(e => e.DEPARTMENT_TYPE == 1).OrderBy(e => e.NUM);


                foreach (var itemD in listDepEj)
                {
                    numD++;
                    // Sub-departments are the departments whose PATH text contains this
                    // department's ID, other than the department itself, so matches are not
                    // limited to direct children.
                    listSubDepID = listDep.Where(e => e.PATH.Contains(itemD.ID.ToString()) && e.ID != itemD.ID).Select(e => e.ID).ToList();


                    for (var perValY = 0; perValY < perValNum; perValY++)
                    {
                        perVal = perVals[perValY];

                        switch (perVal)
                        {
                            case 5://按时整改的隐患
                                for (int j = 0; j < NUM; j++)
                                {
                                    var tempFactor5 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 1 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor5 == null)
                                    {
                                        tempFactor5 = this.GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, Guid.Empty, 1, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor5);
                                    }

                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1)) && !e.OVERDUE_FLAG).Count();

                                    DoSubDepartmentTotal = 0;
                                    if (listSubDepID != null && listSubDepID.Any())

                                    {
                                        // Sums the COUNT of rows already in UpdateResult for those
                                        // sub-departments with the same year, month and SOURCEVAL.
                                        // Type 2 sub-departments were refreshed above; any other
                                        // sub-department contributes whatever its row holds at
                                        // this moment.
                                        DoSubDepartmentTotal = UpdateResult.Where(e => listSubDepID.Contains(e.DEPARTMENT_ID) && e.YEAR == listYear[j] && e.MONTH == listMonth[j] && e.SOURCEVAL == 5).Sum(e => e.COUNT);
                                    }
                                    tempFactor5.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor5.NUMD = numD;
                                    // Stored value = own on-time submissions + sub-department
                                    // on-time counts. Example: own 2, with sub-departments holding
                                    // 3 and 1, gives 6.
                                    tempFactor5.COUNT = DoRiskCompleteTotal + DoSubDepartmentTotal;
                                    tempFactor5.CODE = CODE;
                                }
                                break;
                            case 10://逾期整改的隐患
                                for (int j = 0; j < NUM; j++)
                                {
                                    var tempFactor10 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 2 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor10 == null)
                                    {
                                        tempFactor10 = this.GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, Guid.Empty, 2, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor10);
                                    }

                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1)) && e.OVERDUE_FLAG).Count();
                                    DoSubDepartmentTotal = 0;
                                    if (listSubDepID != null && listSubDepID.Any())

                                    {
                                        // Same sub-department sum, taken from the overdue rows.
                                        DoSubDepartmentTotal = UpdateResult.Where(e => listSubDepID.Contains(e.DEPARTMENT_ID) && e.YEAR == listYear[j] && e.MONTH == listMonth[j] && e.SOURCEVAL == 10).Sum(e => e.COUNT);
                                    }
                                    tempFactor10.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor10.NUMD = numD;
                                    tempFactor10.COUNT = DoRiskCompleteTotal + DoSubDepartmentTotal;
                                    tempFactor10.CODE = CODE;
                                }
                                break;
                            case 15://未整改项
                                for (int j = 0; j < NUM; j++)
                                {
                                    var tempFactor15 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 3 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor15 == null)
                                    {
                                        tempFactor15 = this.GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, Guid.Empty, 3, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor15);
                                    }
                                    //未整改的上报隐患数
                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1))).Count();
                                    //未整改的检查隐患数
                                    DoRiskNotCompleteTotal = 0;
                                    if (listSubDetail != null && listSubDetail.Any())
                                    {
                                        DoRiskNotCompleteTotal = listSubDetail.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1))).Count();
                                    }

                                    DoSubDepartmentTotal = 0;
                                    if (listSubDepID != null && listSubDepID.Any())

                                    {
                                        // Sub-department not-rectified rows already include their
                                        // own detail counts, so only this department's details are
                                        // added separately.
                                        DoSubDepartmentTotal = UpdateResult.Where(e => listSubDepID.Contains(e.DEPARTMENT_ID) && e.YEAR == listYear[j] && e.MONTH == listMonth[j] && e.SOURCEVAL == 15).Sum(e => e.COUNT);
                                    }
                                    tempFactor15.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor15.NUMD = numD;
                                    // Sum of three parts: this department's submissions for the
                                    // month, its unlinked details for the month, and its
                                    // sub-departments' not-rectified rows.
                                    tempFactor15.COUNT = DoRiskCompleteTotal + DoRiskNotCompleteTotal + DoSubDepartmentTotal;
                                    tempFactor15.CODE = CODE;
                                }
                                break;
                            default: break;
                        }

                    }
                }




                //四：三级部门数据明细和整改原因

                numD = 0;
                // Type 0 departments run third. A type 1 or type 2 child therefore already holds
                // this run's count, and a type 1 child's count includes its own sub-departments.
                var listDepSanJi = listDep.Where(e => e.DEPARTMENT_TYPE == 0).OrderBy(e => e.NUM);


                foreach (var itemD in listDepSanJi)
                {

                    numD++;
                    // Only direct children are matched, on PARENT_ID. Unlike the type 1 pass,
                    // deeper descendants contribute only through their parent's already summed
                    // row.
                    listSubDepID = listDep.Where(e => e.PARENT_ID.HasValue && e.PARENT_ID.Value == itemD.ID).Select(e => e.ID).ToList();


                    for (var perValY = 0; perValY < perValNum; perValY++)
                    {
                        perVal = perVals[perValY];

                        switch (perVal)
                        {
                            case 5://按时整改的隐患
                                for (int j = 0; j < NUM; j++)
                                {
                                    var tempFactor5 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 1 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor5 == null)
                                    {
                                        tempFactor5 = this.GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, Guid.Empty, 1, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor5);
                                    }

                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1)) && !e.OVERDUE_FLAG).Count();
                                    DoSubDepartmentTotal = 0;
                                    if (listSubDepID != null && listSubDepID.Any())

                                    {
                                        // The sum is taken from the children's current rows in
                                        // UpdateResult for the same year, month and SOURCEVAL;
                                        // children of types handled earlier hold this run's
                                        // values.
                                        DoSubDepartmentTotal = UpdateResult.Where(e => listSubDepID.Contains(e.DEPARTMENT_ID) && e.YEAR == listYear[j] && e.MONTH == listMonth[j] && e.SOURCEVAL == 5).Sum(e => e.COUNT);
                                    }
                                    tempFactor5.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor5.NUMD = numD;
                                    tempFactor5.COUNT = DoRiskCompleteTotal + DoSubDepartmentTotal;
                                    tempFactor5.CODE = CODE;
                                }
                                break;
                            case 10://逾期整改的隐患
                                for (int j = 0; j < NUM; j++)
                                {

                                    var tempFactor10 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 2 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor10 == null)
                                    {
                                        tempFactor10 = this.GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, Guid.Empty, 2, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor10);
                                    }

                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1)) && e.OVERDUE_FLAG).Count();
                                    DoSubDepartmentTotal = 0;
                                    if (listSubDepID != null && listSubDepID.Any())

                                    {
                                        DoSubDepartmentTotal = UpdateResult.Where(e => listSubDepID.Contains(e.DEPARTMENT_ID) && e.YEAR == listYear[j] && e.MONTH == listMonth[j] && e.SOURCEVAL == 10).Sum(e => e.COUNT);
                                    }
                                    tempFactor10.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor10.NUMD = numD;
                                    tempFactor10.COUNT = DoRiskCompleteTotal + DoSubDepartmentTotal;
                                    tempFactor10.CODE = CODE;
                                }
                                break;
                            case 15://未整改项
                                for (int j = 0; j < NUM; j++)
                                {
                                    var tempFactor15 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 3 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor15 == null)
                                    {
                                        tempFactor15 = this.GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, Guid.Empty, 3, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor15);
                                    }
                                    //未整改的上报隐患数
                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1))).Count();
                                    //未整改的检查隐患数
                                    DoRiskNotCompleteTotal = 0;
                                    if (listSubDetail != null && listSubDetail.Any())
                                    {
                                        DoRiskNotCompleteTotal = listSubDetail.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1))).Count();
                                    }

                                    DoSubDepartmentTotal = 0;
                                    if (listSubDepID != null && listSubDepID.Any())

                                    {
                                        DoSubDepartmentTotal = UpdateResult.Where(e => listSubDepID.Contains(e.DEPARTMENT_ID) && e.YEAR == listYear[j] && e.MONTH == listMonth[j] && e.SOURCEVAL == 15).Sum(e => e.COUNT);
                                    }
                                    tempFactor15.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor15.NUMD = numD;
                                    tempFactor15.COUNT = DoRiskCompleteTotal + DoRiskNotCompleteTotal + DoSubDepartmentTotal;
                                    tempFactor15.CODE = CODE;
                                }
                                break;
                            default: break;
                        }

                    }
                }




                //五：无上级的类型3部门数据明细和整改原因
                numD = 0;
                // Type 3 departments without a parent, taken in the order the department query
                // returned, since no OrderBy is applied. Only their not-rectified rows add
                // children's counts.
                var listDepRyNg = listDep.Where(e => e.DEPARTMENT_TYPE == 3 && !e.PARENT_ID.HasValue);


                foreach (var itemD in listDepRyNg)
                {
                    numD++;
                    // Direct children, matched on PARENT_ID; in this pass the list is used only by
                    // case 15.
                    listSubDepID = listDep.Where(e => e.PARENT_ID.HasValue && e.PARENT_ID.Value == itemD.ID).Select(e => e.ID).ToList();

                    for (var perValY = 0; perValY < perValNum; perValY++)
                    {
                        perVal = perVals[perValY];

                        switch (perVal)
                        {
                            case 5://按时整改的隐患
                                for (int j = 0; j < NUM; j++)
                                {
                                    var tempFactor5 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 1 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor5 == null)
                                    {

                                        tempFactor5 = this.GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, Guid.Empty, 1, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor5);
                                    }

                                    // Own on-time submissions only; unlike the type 1 and type 0
                                    // passes, no sub-department total is added.
                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1)) && !e.OVERDUE_FLAG).Count();

                                    tempFactor5.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor5.NUMD = numD;
                                    tempFactor5.COUNT = DoRiskCompleteTotal;
                                    tempFactor5.CODE = CODE;
                                }
                                break;
                            case 10://逾期整改的隐患
                                for (int j = 0; j < NUM; j++)
                                {
                                    var tempFactor10 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 2 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor10 == null)
                                    {
                                        tempFactor10 = this.GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, Guid.Empty, 2, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor10);
                                    }
                                    //逾期整改的隐患数量

                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1)) && e.OVERDUE_FLAG).Count();

                                    tempFactor10.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor10.NUMD = numD;
                                    // Overdue count is the department's own submissions only, with
                                    // no sub-department sum.
                                    tempFactor10.COUNT = DoRiskCompleteTotal;
                                    tempFactor10.CODE = CODE;
                                }
                                break;
                            case 15://未整改项
                                for (int j = 0; j < NUM; j++)
                                {
                                    var tempFactor15 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 3 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                                    if (tempFactor15 == null)
                                    {
                                        tempFactor15 = this.GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, Guid.Empty, 3, filter.OrgId, perVal, listMonth[j], CaculateType);

                                        UpdateResult.Add(tempFactor15);
                                    }
                                    //未整改的上报隐患数
                                    DoRiskCompleteTotal = listSubComplete.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1))).Count();
                                    //未整改的检查隐患数
                                    DoRiskNotCompleteTotal = 0;
                                    if (listSubDetail != null && listSubDetail.Any())
                                    {
                                        DoRiskNotCompleteTotal = listSubDetail.Where(e => e.DEPARTMENT_ID == itemD.ID && e.CREATE_TIME >= new DateTime(listYear[j], listMonth[j], 1) && (e.CREATE_TIME <= new DateTime(listYear[j], listMonth[j], 1).AddMonths(1).AddSeconds(-1))).Count();
                                    }

                                    DoSubDepartmentTotal = 0;
                                    if (listSubDepID != null && listSubDepID.Any())

                                    {
                                        // Children contribute this run's values only if their type
                                        // was handled in an earlier pass; any other child adds
                                        // whatever its row currently holds.
                                        DoSubDepartmentTotal = UpdateResult.Where(e => listSubDepID.Contains(e.DEPARTMENT_ID) && e.YEAR == listYear[j] && e.MONTH == listMonth[j] && e.SOURCEVAL == 15).Sum(e => e.COUNT);
                                    }
                                    tempFactor15.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                                    tempFactor15.NUMD = numD;
                                    tempFactor15.COUNT = DoRiskCompleteTotal + DoRiskNotCompleteTotal + DoSubDepartmentTotal;
                                    tempFactor15.CODE = CODE;
                                }
                                break;
                            default: break;
                        }
                    }

                }


                //六：各部门按月的整改率
                int X5Count = 0;
                int N5Count = 0;

                // Percentage pass over every enabled department, including types that no pass
                // above visited. A department with no count rows for the month gets a rate of 100.
                foreach (var itemD in listDep)
                {
                    //整改率 
                    for (int j = 0; j < NUM; j++)
                    {
                        // Collects this department's count rows for month j with SOURCEVAL 5, 10
                        // or 15; the percentage row handled below has a SOURCEVAL outside that
                        // range, so it is never picked up.
                        var tempLin1 = UpdateResult.Where(kv => kv.SOURCEVAL >= 5 && kv.SOURCEVAL <= 15 && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);

                        N5Count = 0;
                        // X5Count sums all three count rows.
                        X5Count = tempLin1.Sum(e => e.COUNT);
                        // N5Count sums only the on-time and overdue rows, and stays zero when
                        // X5Count is zero.
                        if (X5Count > 0) N5Count = tempLin1.Where(e => !(e.SOURCEVAL == 15)).Sum(e => e.COUNT);

                        // The rate row (NUMS 4) is keyed with SOURCEVAL = perVal, which still
                        // holds the value from the last iteration of the loops above: 20 if any
                        // department was processed in those passes, 0 otherwise.
                        var tempLin4 = UpdateResult.FirstOrDefault(kv => (int)kv.DEPARTMENT_TYPE == itemD.DEPARTMENT_TYPE && kv.YEAR == listYear[j] && kv.DEPARTMENT_ID == itemD.ID && kv.SOURCEID == Guid.Empty && kv.NUMS == 4 && kv.SOURCEVAL == perVal && kv.MONTH == listMonth[j] && kv.TYPE == CaculateType);
                        if (tempLin4 == null)
                        {
                            tempLin4 = this.GetRiskReason(itemD.DEPARTMENT_TYPE, listYear[j], itemD.ID, Guid.Empty, 4, filter.OrgId, perVal, listMonth[j], CaculateType);
                            UpdateResult.Add(tempLin4);
                        }

                        // numD becomes the first non-zero NUMD among the tempLin1 rows, or 0 if
                        // there is none. Each step checks the value already taken before
                        // overwriting it, so a leading zero is skipped. The result is the
                        // department's rank within its own type pass.
                        numD = 0;
                        foreach (var tempLin3 in tempLin1)
                        {
                            if (numD != 0)
                            {
                                break;
                            }
                            numD = tempLin3.NUMD;
                        }

                        tempLin4.DEPARTMENT_TYPE = (FMDepartmentType)itemD.DEPARTMENT_TYPE;
                        tempLin4.NUMD = numD;
                        tempLin4.COUNT = 0;
                        tempLin4.CODE = CODE;
                        // Rate is 100 when there are no counted items and 0 when nothing was
                        // rectified; otherwise it is N5Count*100/X5Count rounded to two decimals.
                        // Example: on time 3, overdue 1, not rectified 6 gives X5Count 10, N5Count
                        // 4 and 40.00. The rate row itself carries COUNT 0.
                        if (X5Count == 0) tempLin4.PERCENT = Decimal.Parse("100");
                        else if (N5Count == 0) tempLin4.PERCENT = Decimal.Zero;
                        else
                            tempLin4.PERCENT = (decimal)Math.Round(N5Count * 100.0 / X5Count, 2);
                    }

                }



                // Rows with a negative COUNT are left out of the save; all other rows in the list
                // are written, whether loaded or created.
                var UpdateResultSave = UpdateResult.Where(e => e.COUNT >= 0);
                taskSync.TASK_END_TIME = DateTime.Now;


                // Result rows and the sync task are saved in a single UnifiedCommit callback after
                // all computation, so an exception anywhere above leaves both unwritten.
                this.UnifiedCommit(() =>
                {
                    this.UpdateEntity(UpdateResultSave, true);
                    this.UpdateEntityNoCommit(taskSync);
                });


            }
            catch (Exception e)
            {

                // Logs the stack trace when there is one, otherwise the request path and the
                // message; the exception is not rethrown.
                if (!string.IsNullOrEmpty(e.StackTrace)) this.Logger.LogError($"错误日志：[StackTrace]{e.StackTrace}");
                else this.Logger.LogError($"【{this.HttpContext.Request.Path}】错误日志：[Message]{e.Message}");
            }

            // Reached both after a successful save and after a logged failure.
            return true;
        }
        #endregion
    }
}
