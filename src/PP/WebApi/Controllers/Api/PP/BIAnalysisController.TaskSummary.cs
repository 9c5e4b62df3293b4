/*
 * Rebuilds three stored BI summary tables for one organization from the notification tasks created
 * in the past year. The handler loads those tasks and the enabled, non-deleted departments once,
 * then cuts the tasks into nested creation-date slices. Each slice is grouped by department, by
 * workshop, by class and, for department-tagged tasks, by module name, giving rows with total,
 * finished, overdue-finished and unfinished counts plus two whole-number percentage strings. A
 * month loop then builds one row per calendar month of the current year for two departments found
 * by name. Last, the IDs of the existing rows in all three tables are read, and inside one commit
 * block they are deleted before the new lists are saved, so a call replaces the stored summaries.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using static NORNEZA.MS.Domain.Enums.BI.BIEnums;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 数据分析-计划数据
    /// </summary>
    public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
    {
        /// <summary>
        /// POST endpoint that recomputes and stores the summaries. Of the request body only OrgId
        /// is read; it scopes the task query, the department query, the rows written and the rows
        /// deleted.
        /// </summary>
        [HttpPost("AddTaskInfo")]
        public JsonActionResult<bool> AddTaskInfo([FromBody] KeywordPageFilter pageFilter)
        {
            // The whole rebuild runs inside the lambda handed to SafeExecute, and the boolean the
            // lambda returns is the action's payload.
            return SafeExecute(() =>
            {
                // Nothing below sets this to false, so a completed run returns true and a failed
                // one leaves through the catch block as an exception.
                var result = true;
                try
                {
                    // Gathers department, workshop and class rows in one list; DEPARTMENT_TYPE
                    // tells the level apart and TYPE tells the time window apart, so one
                    // department can appear once per window.
                    List<T_BI_SYSTEM_RUN_SUMMARY> departSummary = new();
                    // Gathers one row per module name per window. These rows carry no department
                    // fields, only the module name, organization, window and counts.
                    List<T_BI_MOULD_RUN_SUMMARY> mouldSummary = new();
                    //获取时间范围
                    var dt = DateTime.Now.Date;
                    // Lower bound of the seven-day window. Today's midnight minus seven days, so
                    // with today the 10th the window runs from the 3rd at 00:00 through the end of
                    // the 10th, which spans eight calendar days.
                    var week = dt.AddDays(-7).Date;
                    // AddMonths clamps to the last valid day, so on 31 March this gives the end of
                    // February at 00:00 rather than an invalid 31 February.
                    var month = dt.AddMonths(-1).Date;
                    // Three calendar months back from today's midnight, with the same clamping as
                    // the one-month bound.
                    var threeMonth = dt.AddMonths(-3).Date;
                    // Six calendar months back from today's midnight; the first narrower slice of
                    // each task list below uses this bound.
                    var sixMonth = dt.AddMonths(-6).Date;
                    // One year back, the widest bound. The database query uses it, so every slice
                    // and every monthly figure below comes from this one load and no later query
                    // reads tasks again.
                    var year = dt.AddYears(-1).Date;
                    // Moves the upper bound to 23:59:59 of today so that tasks created at any time
                    // today pass the "<=" test.
                    dt = dt.AddDays(1).AddSeconds(-1);
                    // Built from the organization only. It receives the field list below and is
                    // used just for the department query.
                    var departFilter = new BaseFilter(pageFilter.OrgId);
                    // Loads every task of the organization created between a year ago at midnight
                    // and the end of today. It gets its own filter, so the field list set on
                    // departFilter on the next line does not touch it.
                    var data = GetEntities<T_BI_NOTIFICATION_TASK_NEW>(t => t.CREATE_DATE >= year && t.CREATE_DATE <= dt, new BaseFilter(pageFilter.OrgId)).ToList();
                    // Lists the department fields to load; later code reads only ID, NAME and
                    // PARENT_ID.
                    departFilter.SelectField = new List<string> { "ID", "PARENT_ID", "NAME", "Nav_Parent", "DEPARTMENT_TYPE" };
                    // Departments that are not deleted and have ENABLE_STATUS 0. A task whose
                    // department is missing from this list still gets a row, but with a null name
                    // and parent.
                    var departs = GetEntities<T_FM_DEPARTMENT>(t => t.IS_DELETED == false && t.ENABLE_STATUS == 0, departFilter).ToList();
                    // Tasks that name both a department and a module. Requiring the department ID
                    // lets later blocks call Key.Value without a null key, and requiring the
                    // module name keeps null out of the module groups.
                    var dept1 = data.Where(t => t.DEPT_DEPARTMENT_ID != null && t.MOUDLE_NAME != null).ToList();//数据
                    // The narrower slices are nested subsets of dept1, each with a later lower
                    // bound and the same upper bound; a task created this week therefore appears
                    // in all five department windows.
                    var dept1ToYear = dept1.Where(t => t.CREATE_DATE >= sixMonth).ToList();
                    // Tasks from the three-month bound onward.
                    var dept1ToThreeMonth = dept1.Where(t => t.CREATE_DATE >= threeMonth).ToList();
                    // Tasks from the one-month bound onward.
                    var dept1ToMonth = dept1.Where(t => t.CREATE_DATE >= month).ToList();
                    // Tasks from the seven-day bound onward.
                    var dept1ToWeek = dept1.Where(t => t.CREATE_DATE >= week).ToList();

                    // Tasks that name a workshop and a module, sliced below with the same four
                    // bounds as dept1.
                    var shop1 = data.Where(t => t.SHOP_DEPARTMENT_ID != null && t.MOUDLE_NAME != null).ToList();//数据
                    // Workshop tasks from the six-month bound onward.
                    var shop1ToYear = shop1.Where(t => t.CREATE_DATE >= sixMonth).ToList();
                    var shop1ToThreeMonth = shop1.Where(t => t.CREATE_DATE >= threeMonth).ToList();
                    var shop1ToMonth = shop1.Where(t => t.CREATE_DATE >= month).ToList();
                    var shop1ToWeek = shop1.Where(t => t.CREATE_DATE >= week).ToList();

                    // Class-level tasks need only a class department ID; the module name is not
                    // checked here, and no module rows are built from this list.
                    var group1 = data.Where(t => t.CLASS_DEPARTMENT_ID != null).ToList();//数据
                    // Class tasks from the six-month bound onward.
                    var group1ToYear = group1.Where(t => t.CREATE_DATE >= sixMonth).ToList();
                    var group1ToThreeMonth = group1.Where(t => t.CREATE_DATE >= threeMonth).ToList();
                    var group1ToMonth = group1.Where(t => t.CREATE_DATE >= month).ToList();
                    var group1ToWeek = group1.Where(t => t.CREATE_DATE >= week).ToList();

                    // With no department tasks this block adds nothing, so neither department rows
                    // nor module rows exist for the ALL window.
                    if (dept1.Any())
                    {
                        //各部门(全部)
                        var dept1Groups = dept1.GroupBy(t => t.DEPT_DEPARTMENT_ID).ToList();
                        // This groups the full one-year set and writes TYPE ALL.
                        dept1Groups.ForEach(t =>
                        {
                            // One row per distinct department ID in the one-year set.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Cannot throw, because dept1 only holds tasks whose department ID is
                            // set.
                            departSummaryItem.DEPARTMENT_ID = t.Key.Value;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // A linear search of the loaded departments for each group; a
                            // department that is deleted or disabled gives null here and a null
                            // name below.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            departSummaryItem.TYPE = FilterTimeType.ALL;
                            // Every member of a group shares its key, so this is the group size.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key);
                            // Status 1 is counted as finished on time.
                            departSummaryItem.FINISH_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key && m.NOTICE_STATUS == 1);
                            // Status 2 is counted apart as finished overdue.
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key && m.NOTICE_STATUS == 2);
                            // Whatever is not status 1 or 2 falls here. Example: 6 tasks, 4 with
                            // status 1 and 1 with status 2, give 1 unfinished.
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Department-level rows leave PARENT_DEPARTMENT_ID unset, unlike the
                            // workshop and class rows.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.DEPT;
                            // Share of tasks finished either way, in percent. With 6 total, 4 on
                            // time and 1 overdue this is 5 / 6 × 100 ≈ 83.33. The zero check only
                            // matters if a group were empty, which GroupBy does not produce.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            // The "0" format drops the fraction by rounding to a whole number, so
                            // 83.33 is stored as "83".
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            // Only on-time tasks count here; with the same 4 of 6 this is about
                            // 66.67, stored as "67".
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Each row is added once per window, so later windows add further rows
                            // for the same department rather than replacing these.
                            departSummary.Add(departSummaryItem);
                        });
                        //各工序(全部)
                        var dept1GroupByModuleCode = dept1.GroupBy(t => t.MOUDLE_NAME).ToList();
                        // Groups the one-year department tasks by module name; module names never
                        // reach here as null because of the dept1 filter.
                        dept1GroupByModuleCode.ForEach(t =>
                        {
                            // One module row per distinct module name in the slice.
                            T_BI_MOULD_RUN_SUMMARY mouldSummaryItem = new T_BI_MOULD_RUN_SUMMARY();
                            mouldSummaryItem.MOUDLE_NAME = t.Key;
                            mouldSummaryItem.ORG_ID = pageFilter.OrgId;
                            mouldSummaryItem.TYPE = FilterTimeType.ALL;
                            // Equal to the group size, since each member has the key's module
                            // name.
                            mouldSummaryItem.TOTAL_QTY = t.Count(m => m.MOUDLE_NAME == t.Key);
                            mouldSummaryItem.FINISH_QTY = t.Count(m => (m.MOUDLE_NAME == t.Key) && m.NOTICE_STATUS == 1);
                            mouldSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.MOUDLE_NAME == t.Key) && m.NOTICE_STATUS == 2);
                            // Remainder after on-time and overdue tasks, as for the department
                            // rows.
                            mouldSummaryItem.UNFINISH_QTY = mouldSummaryItem.TOTAL_QTY - mouldSummaryItem.FINISH_QTY - mouldSummaryItem.OVER_FINISH_QTY;
                            // Same formula as the department rows: 3 finished on time and 1
                            // overdue out of 8 give 50, stored as "50".
                            var finishrate = mouldSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(mouldSummaryItem.FINISH_QTY + mouldSummaryItem.OVER_FINISH_QTY) / mouldSummaryItem.TOTAL_QTY * 100;
                            mouldSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            // On-time share alone; 3 of 8 gives 37.5, which the "0" format turns
                            // into a whole number.
                            var normalfinishrate = mouldSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(mouldSummaryItem.FINISH_QTY) / mouldSummaryItem.TOTAL_QTY * 100;
                            mouldSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            mouldSummary.Add(mouldSummaryItem);
                        });
                    }
                    // Workshop rows for the ALL window; skipped when no task names a workshop.
                    if (shop1.Any())
                    {
                        // Groups by workshop ID; the shop1 filter keeps null keys out, so the cast
                        // below does not throw.
                        var shop1Groups = shop1.GroupBy(t => t.SHOP_DEPARTMENT_ID).ToList();
                        shop1Groups.ForEach(t =>
                        {
                            // One workshop row per distinct workshop ID.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // The explicit cast unwraps the nullable key the same way Key.Value
                            // does.
                            departSummaryItem.DEPARTMENT_ID = (Guid)t.Key;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Finds the workshop among the loaded departments to fill in its name
                            // and parent.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            // The parent ID comes from the department record; it is null when the
                            // workshop is not among the enabled departments.
                            departSummaryItem.PARENT_DEPARTMENT_ID = depart?.PARENT_ID;
                            departSummaryItem.TYPE = FilterTimeType.ALL;
                            // Counts the whole group, as every member carries this workshop ID.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.SHOP_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => (m.SHOP_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.SHOP_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Marks these rows as workshop-level so they can share the list with
                            // department and class rows.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.FACTORY;
                            // Same finished-either-way percentage: 2 on time and 2 overdue out of
                            // 5 gives 80.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Goes into the same list as department rows; only DEPARTMENT_TYPE
                            // separates them.
                            departSummary.Add(departSummaryItem);
                        });
                    }
                    // Class rows for the ALL window. Here the module name plays no part, so a
                    // class task without a module still counts.
                    if (group1.Any())
                    {
                        // Groups by class ID; null keys are excluded by the group1 filter.
                        var group1Groups = group1.GroupBy(t => t.CLASS_DEPARTMENT_ID).ToList();
                        group1Groups.ForEach(t =>
                        {
                            // One class row per distinct class ID.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            departSummaryItem.DEPARTMENT_ID = (Guid)t.Key;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Finds the class record for its name and parent; it can be missing if
                            // the class is disabled or deleted.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            // The parent ID lets a reader link a class row to the row of its
                            // parent.
                            departSummaryItem.PARENT_DEPARTMENT_ID = depart?.PARENT_ID;
                            departSummaryItem.TYPE = FilterTimeType.ALL;
                            // Counts every task of the class in the one-year set.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.CLASS_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => (m.CLASS_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.CLASS_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Marks these rows as class-level.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.GROUP_CLASS;
                            // Finished-either-way share, computed the same way as for departments
                            // and workshops.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Added to the shared list after the department and workshop rows of
                            // the same window.
                            departSummary.Add(departSummaryItem);
                        });
                    }

                    //半年内通知工单任务
                    if (dept1ToYear.Any())
                    {
                        //各部门
                        var dept1ToYearGroups = dept1ToYear.GroupBy(t => t.DEPT_DEPARTMENT_ID).ToList();
                        // Department rows for the slice that starts at the six-month bound, stored
                        // with TYPE PASTYEAR.
                        dept1ToYearGroups.ForEach(t =>
                        {
                            // A new row per department, separate from that department's ALL row.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Safe to unwrap, since this slice is a subset of dept1.
                            departSummaryItem.DEPARTMENT_ID = t.Key.Value;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Looks up the department again for its name; the lookup does not
                            // differ from the ALL window.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            // The window label is the only field that tells this row apart from
                            // the same department's rows in other windows.
                            departSummaryItem.TYPE = FilterTimeType.PASTYEAR;
                            // Counts only tasks inside this slice, so it is at most the
                            // department's ALL total.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key && m.NOTICE_STATUS == 2);
                            // Unfinished count for this slice alone.
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.DEPT;
                            // A department with 10 tasks in the slice, 7 on time and 2 overdue,
                            // gets 90 here.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            // With the same numbers, the on-time share is 70.
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended after all ALL rows, so rows in the list are ordered by
                            // window, then by level.
                            departSummary.Add(departSummaryItem);
                        });
                        //各工序(半年)
                        var dept1GroupByModuleCode = dept1ToYear.GroupBy(t => t.MOUDLE_NAME).ToList();
                        // Module rows for the same six-month slice, labelled PASTYEAR.
                        dept1GroupByModuleCode.ForEach(t =>
                        {
                            // One module row per module name found in this slice.
                            T_BI_MOULD_RUN_SUMMARY mouldSummaryItem = new T_BI_MOULD_RUN_SUMMARY();
                            mouldSummaryItem.MOUDLE_NAME = t.Key;
                            mouldSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Window label for these module rows.
                            mouldSummaryItem.TYPE = FilterTimeType.PASTYEAR;
                            // Size of the module's group in this slice.
                            mouldSummaryItem.TOTAL_QTY = t.Count(m => m.MOUDLE_NAME == t.Key);
                            mouldSummaryItem.FINISH_QTY = t.Count(m => (m.MOUDLE_NAME == t.Key) && m.NOTICE_STATUS == 1);
                            mouldSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.MOUDLE_NAME == t.Key) && m.NOTICE_STATUS == 2);
                            // Remainder after the two finished statuses.
                            mouldSummaryItem.UNFINISH_QTY = mouldSummaryItem.TOTAL_QTY - mouldSummaryItem.FINISH_QTY - mouldSummaryItem.OVER_FINISH_QTY;
                            // A module with 4 tasks, all status 1, gets "100" for both rates.
                            var finishrate = mouldSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(mouldSummaryItem.FINISH_QTY + mouldSummaryItem.OVER_FINISH_QTY) / mouldSummaryItem.TOTAL_QTY * 100;
                            mouldSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = mouldSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(mouldSummaryItem.FINISH_QTY) / mouldSummaryItem.TOTAL_QTY * 100;
                            mouldSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Added to the module list after the ALL module rows.
                            mouldSummary.Add(mouldSummaryItem);
                        });
                    }
                    // Workshop rows for the six-month slice.
                    if (shop1ToYear.Any())
                    {
                        // Groups by workshop ID within the slice.
                        var shop1ToYearGroups = shop1ToYear.GroupBy(t => t.SHOP_DEPARTMENT_ID).ToList();
                        shop1ToYearGroups.ForEach(t =>
                        {
                            // One row per workshop present in this slice; a workshop with no tasks
                            // here gets no PASTYEAR row.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Cast is safe because shop1 excludes null workshop IDs.
                            departSummaryItem.DEPARTMENT_ID = (Guid)t.Key;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Fetches the workshop record for name and parent.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            departSummaryItem.PARENT_DEPARTMENT_ID = depart?.PARENT_ID;
                            // Labels the row with the PASTYEAR window.
                            departSummaryItem.TYPE = FilterTimeType.PASTYEAR;
                            // Counts the workshop's tasks in this slice.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.SHOP_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => (m.SHOP_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.SHOP_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Workshop level, as in the ALL block.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.FACTORY;
                            // Percentage of tasks with status 1 or 2.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the shared department list.
                            departSummary.Add(departSummaryItem);
                        });
                    }
                    // Class rows for the six-month slice.
                    if (group1ToYear.Any())
                    {
                        // Groups by class ID within the slice.
                        var group1ToYearGroups = group1ToYear.GroupBy(t => t.CLASS_DEPARTMENT_ID).ToList();
                        group1ToYearGroups.ForEach(t =>
                        {
                            // One row per class present in the slice.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Cast is safe because group1 excludes null class IDs.
                            departSummaryItem.DEPARTMENT_ID = (Guid)t.Key;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Fetches the class record for name and parent.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            departSummaryItem.PARENT_DEPARTMENT_ID = depart?.PARENT_ID;
                            // Labels the row with the PASTYEAR window.
                            departSummaryItem.TYPE = FilterTimeType.PASTYEAR;
                            // Counts the class's tasks in the slice.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.CLASS_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => (m.CLASS_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.CLASS_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Class level.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.GROUP_CLASS;
                            // Finished-either-way percentage.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the shared list.
                            departSummary.Add(departSummaryItem);
                        });
                    }

                    // Department and module rows for the three-month slice; skipped as a whole
                    // when no department task falls inside it.
                    if (dept1ToThreeMonth.Any())
                    {
                        //各部门(3个月)
                        var dept1ToThreeMonthGroups = dept1ToThreeMonth.GroupBy(t => t.DEPT_DEPARTMENT_ID).ToList();
                        // One row per department with tasks since the three-month bound.
                        dept1ToThreeMonthGroups.ForEach(t =>
                        {
                            // A fresh row, independent of the longer windows.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Non-null by the dept1 filter.
                            departSummaryItem.DEPARTMENT_ID = t.Key.Value;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Department record for the name.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            // Window label for three months.
                            departSummaryItem.TYPE = FilterTimeType.PASTTHREEMONTH;
                            // Group size within the three-month slice.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key && m.NOTICE_STATUS == 2);
                            // Unfinished remainder for the slice.
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Department level.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.DEPT;
                            // With 3 tasks, 1 on time and 1 overdue, this is about 66.67, stored
                            // as "67".
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            // On-time share; 1 of 3 is about 33.33, stored as "33".
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the shared list.
                            departSummary.Add(departSummaryItem);
                        });
                        //各工序(3个月)
                        var dept1GroupByModuleCodeThreeMonth = dept1ToThreeMonth.GroupBy(t => t.MOUDLE_NAME).ToList();
                        // One row per module name in the three-month slice.
                        dept1GroupByModuleCodeThreeMonth.ForEach(t =>
                        {
                            // A fresh module row for this window.
                            T_BI_MOULD_RUN_SUMMARY mouldSummaryItem = new T_BI_MOULD_RUN_SUMMARY();
                            mouldSummaryItem.MOUDLE_NAME = t.Key;
                            mouldSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Window label for three months.
                            mouldSummaryItem.TYPE = FilterTimeType.PASTTHREEMONTH;
                            // Group size for the module.
                            mouldSummaryItem.TOTAL_QTY = t.Count(m => m.MOUDLE_NAME == t.Key);
                            mouldSummaryItem.FINISH_QTY = t.Count(m => (m.MOUDLE_NAME == t.Key) && m.NOTICE_STATUS == 1);
                            mouldSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.MOUDLE_NAME == t.Key) && m.NOTICE_STATUS == 2);
                            // Remainder after both finished statuses.
                            mouldSummaryItem.UNFINISH_QTY = mouldSummaryItem.TOTAL_QTY - mouldSummaryItem.FINISH_QTY - mouldSummaryItem.OVER_FINISH_QTY;
                            // Finished-either-way percentage.
                            var finishrate = mouldSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(mouldSummaryItem.FINISH_QTY + mouldSummaryItem.OVER_FINISH_QTY) / mouldSummaryItem.TOTAL_QTY * 100;
                            mouldSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            // On-time percentage.
                            var normalfinishrate = mouldSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(mouldSummaryItem.FINISH_QTY) / mouldSummaryItem.TOTAL_QTY * 100;
                            mouldSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the module list.
                            mouldSummary.Add(mouldSummaryItem);
                        });
                    }
                    // Workshop rows for the three-month slice.
                    if (shop1ToThreeMonth.Any())
                    {
                        //各车间(三个月)
                        var shop1ToThreeMonthGroups = shop1ToThreeMonth.GroupBy(t => t.SHOP_DEPARTMENT_ID).ToList();
                        // One row per workshop with tasks in the slice.
                        shop1ToThreeMonthGroups.ForEach(t =>
                        {
                            // A fresh workshop row for this window.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Cast is safe by the shop1 filter.
                            departSummaryItem.DEPARTMENT_ID = (Guid)t.Key;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Workshop record for name and parent.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            departSummaryItem.PARENT_DEPARTMENT_ID = depart?.PARENT_ID;
                            // Window label for three months.
                            departSummaryItem.TYPE = FilterTimeType.PASTTHREEMONTH;
                            // Group size for the workshop.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.SHOP_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => (m.SHOP_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.SHOP_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Workshop level.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.FACTORY;
                            // Finished-either-way percentage.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the shared list.
                            departSummary.Add(departSummaryItem);
                        });
                    }
                    // Class rows for the three-month slice.
                    if (group1ToThreeMonth.Any())
                    {
                        //各班组(三个月)
                        var group1ToThreeMonthGroups = group1ToThreeMonth.GroupBy(t => t.CLASS_DEPARTMENT_ID).ToList();
                        // One row per class with tasks in the slice.
                        group1ToThreeMonthGroups.ForEach(t =>
                        {
                            // A fresh class row for this window.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Cast is safe by the group1 filter.
                            departSummaryItem.DEPARTMENT_ID = (Guid)t.Key;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Class record for name and parent.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            departSummaryItem.PARENT_DEPARTMENT_ID = depart?.PARENT_ID;
                            // Window label for three months.
                            departSummaryItem.TYPE = FilterTimeType.PASTTHREEMONTH;
                            // Group size for the class.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.CLASS_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => (m.CLASS_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.CLASS_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Class level.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.GROUP_CLASS;
                            // Finished-either-way percentage.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the shared list.
                            departSummary.Add(departSummaryItem);
                        });
                    }

                    // Department and module rows for the one-month slice.
                    if (dept1ToMonth.Any())
                    {
                        //各部门(一个月)
                        var dept1ToMonthGroups = dept1ToMonth.GroupBy(t => t.DEPT_DEPARTMENT_ID).ToList();
                        // One row per department with tasks since the one-month bound.
                        dept1ToMonthGroups.ForEach(t =>
                        {
                            // A fresh department row for this window.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Non-null by the dept1 filter.
                            departSummaryItem.DEPARTMENT_ID = t.Key.Value;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Department record for the name.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            // Window label for one month.
                            departSummaryItem.TYPE = FilterTimeType.PASTMONTH;
                            // Group size in the one-month slice.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Department level.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.DEPT;
                            // With 2 tasks, both overdue, this gives "100" while the on-time rate
                            // below gives "0".
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            // On-time percentage.
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the shared list.
                            departSummary.Add(departSummaryItem);
                        });
                        //各工序(一个月)
                        var dept1GroupByModuleCodeMonth = dept1ToMonth.GroupBy(t => t.MOUDLE_NAME).ToList();
                        // One row per module name in the one-month slice.
                        dept1GroupByModuleCodeMonth.ForEach(t =>
                        {
                            // A fresh module row for this window.
                            T_BI_MOULD_RUN_SUMMARY mouldSummaryItem = new T_BI_MOULD_RUN_SUMMARY();
                            mouldSummaryItem.MOUDLE_NAME = t.Key;
                            mouldSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Window label for one month.
                            mouldSummaryItem.TYPE = FilterTimeType.PASTMONTH;
                            // Group size for the module.
                            mouldSummaryItem.TOTAL_QTY = t.Count(m => m.MOUDLE_NAME == t.Key);
                            mouldSummaryItem.FINISH_QTY = t.Count(m => (m.MOUDLE_NAME == t.Key) && m.NOTICE_STATUS == 1);
                            mouldSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.MOUDLE_NAME == t.Key) && m.NOTICE_STATUS == 2);
                            // Remainder after both finished statuses.
                            mouldSummaryItem.UNFINISH_QTY = mouldSummaryItem.TOTAL_QTY - mouldSummaryItem.FINISH_QTY - mouldSummaryItem.OVER_FINISH_QTY;
                            // Finished-either-way percentage.
                            var finishrate = mouldSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(mouldSummaryItem.FINISH_QTY + mouldSummaryItem.OVER_FINISH_QTY) / mouldSummaryItem.TOTAL_QTY * 100;
                            mouldSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            // On-time percentage.
                            var normalfinishrate = mouldSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(mouldSummaryItem.FINISH_QTY) / mouldSummaryItem.TOTAL_QTY * 100;
                            mouldSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the module list.
                            mouldSummary.Add(mouldSummaryItem);
                        });
                    }
                    // Workshop rows for the one-month slice.
                    if (shop1ToMonth.Any())
                    {
                        //各车间(一个月)
                        var shop1ToMonthGroups = shop1ToMonth.GroupBy(t => t.SHOP_DEPARTMENT_ID).ToList();
                        // One row per workshop with tasks in the slice.
                        shop1ToMonthGroups.ForEach(t =>
                        {
                            // A fresh workshop row for this window.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Cast is safe by the shop1 filter.
                            departSummaryItem.DEPARTMENT_ID = (Guid)t.Key;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Workshop record for name and parent.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            departSummaryItem.PARENT_DEPARTMENT_ID = depart?.PARENT_ID;
                            // Window label for one month.
                            departSummaryItem.TYPE = FilterTimeType.PASTMONTH;
                            // Group size for the workshop.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.SHOP_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => (m.SHOP_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.SHOP_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Workshop level.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.FACTORY;
                            // Finished-either-way percentage.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the shared list.
                            departSummary.Add(departSummaryItem);
                        });
                    }
                    // Class rows for the one-month slice.
                    if (group1ToMonth.Any())
                    {
                        //各班组(一个月)
                        var group1ToMonthGroups = group1ToMonth.GroupBy(t => t.CLASS_DEPARTMENT_ID).ToList();
                        // One row per class with tasks in the slice.
                        group1ToMonthGroups.ForEach(t =>
                        {
                            // A fresh class row for this window.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Cast is safe by the group1 filter.
                            departSummaryItem.DEPARTMENT_ID = (Guid)t.Key;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Class record for name and parent.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            departSummaryItem.PARENT_DEPARTMENT_ID = depart?.PARENT_ID;
                            // Window label for one month.
                            departSummaryItem.TYPE = FilterTimeType.PASTMONTH;
                            // Group size for the class.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.CLASS_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => (m.CLASS_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.CLASS_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Class level.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.GROUP_CLASS;
                            // Finished-either-way percentage.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the shared list.
                            departSummary.Add(departSummaryItem);
                        });
                    }

                    // Department and module rows for the seven-day slice, the narrowest window.
                    if (dept1ToWeek.Any())
                    {
                        //各部门(7天)
                        var dept1ToWeekGroups = dept1ToWeek.GroupBy(t => t.DEPT_DEPARTMENT_ID).ToList();
                        // One row per department with tasks since the seven-day bound.
                        dept1ToWeekGroups.ForEach(t =>
                        {
                            // A fresh department row for this window.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Non-null by the dept1 filter.
                            departSummaryItem.DEPARTMENT_ID = t.Key.Value;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Department record for the name.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            // Window label for the past week.
                            departSummaryItem.TYPE = FilterTimeType.PASTWEEK;
                            // Group size in the seven-day slice.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => m.DEPT_DEPARTMENT_ID == t.Key && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Department level.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.DEPT;
                            // A department whose only task this week is still open gets "0" for
                            // both rates.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            // On-time percentage.
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the shared list.
                            departSummary.Add(departSummaryItem);
                        });
                        //各工序(7天)
                        var dept1GroupByModuleCodeWeek = dept1ToWeek.GroupBy(t => t.MOUDLE_NAME).ToList();
                        // One row per module name in the seven-day slice.
                        dept1GroupByModuleCodeWeek.ForEach(t =>
                        {
                            // A fresh module row for this window.
                            T_BI_MOULD_RUN_SUMMARY mouldSummaryItem = new T_BI_MOULD_RUN_SUMMARY();
                            mouldSummaryItem.MOUDLE_NAME = t.Key;
                            mouldSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Window label for the past week.
                            mouldSummaryItem.TYPE = FilterTimeType.PASTWEEK;
                            // Group size for the module.
                            mouldSummaryItem.TOTAL_QTY = t.Count(m => m.MOUDLE_NAME == t.Key);
                            mouldSummaryItem.FINISH_QTY = t.Count(m => (m.MOUDLE_NAME == t.Key) && m.NOTICE_STATUS == 1);
                            mouldSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.MOUDLE_NAME == t.Key) && m.NOTICE_STATUS == 2);
                            // Remainder after both finished statuses.
                            mouldSummaryItem.UNFINISH_QTY = mouldSummaryItem.TOTAL_QTY - mouldSummaryItem.FINISH_QTY - mouldSummaryItem.OVER_FINISH_QTY;
                            // Finished-either-way percentage.
                            var finishrate = mouldSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(mouldSummaryItem.FINISH_QTY + mouldSummaryItem.OVER_FINISH_QTY) / mouldSummaryItem.TOTAL_QTY * 100;
                            mouldSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            // On-time percentage.
                            var normalfinishrate = mouldSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(mouldSummaryItem.FINISH_QTY) / mouldSummaryItem.TOTAL_QTY * 100;
                            mouldSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Last module rows added; the list is complete after this block.
                            mouldSummary.Add(mouldSummaryItem);
                        });
                    }
                    // Workshop rows for the seven-day slice.
                    if (shop1ToWeek.Any())
                    {
                        //各车间(7天)
                        var shop1ToWeekGroups = shop1ToWeek.GroupBy(t => t.SHOP_DEPARTMENT_ID).ToList();
                        // One row per workshop with tasks in the slice.
                        shop1ToWeekGroups.ForEach(t =>
                        {
                            // A fresh workshop row for this window.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Cast is safe by the shop1 filter.
                            departSummaryItem.DEPARTMENT_ID = (Guid)t.Key;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Workshop record for name and parent.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            departSummaryItem.PARENT_DEPARTMENT_ID = depart?.PARENT_ID;
                            // Window label for the past week.
                            departSummaryItem.TYPE = FilterTimeType.PASTWEEK;
                            // Group size for the workshop.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.SHOP_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => (m.SHOP_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.SHOP_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Workshop level.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.FACTORY;
                            // Finished-either-way percentage.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended to the shared list.
                            departSummary.Add(departSummaryItem);
                        });
                    }
                    // Class rows for the seven-day slice; after this block departSummary is
                    // complete.
                    if (group1ToWeek.Any())
                    {
                        //各班组(7天)
                        var group1ToWeekGroups = group1ToWeek.GroupBy(t => t.CLASS_DEPARTMENT_ID).ToList();
                        // One row per class with tasks in the slice.
                        group1ToWeekGroups.ForEach(t =>
                        {
                            // A fresh class row for this window.
                            T_BI_SYSTEM_RUN_SUMMARY departSummaryItem = new T_BI_SYSTEM_RUN_SUMMARY();
                            // Cast is safe by the group1 filter.
                            departSummaryItem.DEPARTMENT_ID = (Guid)t.Key;
                            departSummaryItem.ORG_ID = pageFilter.OrgId;
                            // Class record for name and parent.
                            var depart = departs.FirstOrDefault(m => m.ID == t.Key.Value);
                            departSummaryItem.DEPARTMENT_NAME = depart?.NAME;
                            departSummaryItem.PARENT_DEPARTMENT_ID = depart?.PARENT_ID;
                            // Window label for the past week.
                            departSummaryItem.TYPE = FilterTimeType.PASTWEEK;
                            // Group size for the class.
                            departSummaryItem.TOTAL_QTY = t.Count(m => m.CLASS_DEPARTMENT_ID == t.Key);
                            departSummaryItem.FINISH_QTY = t.Count(m => (m.CLASS_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 1);
                            departSummaryItem.OVER_FINISH_QTY = t.Count(m => (m.CLASS_DEPARTMENT_ID == t.Key) && m.NOTICE_STATUS == 2);
                            departSummaryItem.UNFINISH_QTY = departSummaryItem.TOTAL_QTY - departSummaryItem.FINISH_QTY - departSummaryItem.OVER_FINISH_QTY;
                            // Class level.
                            departSummaryItem.DEPARTMENT_TYPE = FMDepartmentType.GROUP_CLASS;
                            // Finished-either-way percentage.
                            var finishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY + departSummaryItem.OVER_FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = departSummaryItem.TOTAL_QTY == 0 ? 0 : (double)(departSummaryItem.FINISH_QTY) / departSummaryItem.TOTAL_QTY * 100;
                            departSummaryItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Last rows added to the shared list.
                            departSummary.Add(departSummaryItem);
                        });
                    }

                    //缓存历史数据
                    //按月缓存
                    List<T_BI_DEPARTMENT_MONTH_RUN> monthRuns = new List<T_BI_DEPARTMENT_MONTH_RUN>();
                    // Both departments are looked up by exact name among enabled, non-deleted
                    // departments. If either is missing, its ID is null and it gets no monthly
                    // rows.
                    var ksDepartId = departs.FirstOrDefault(t => t.NAME == "矿山部")?.ID;
                    // Second department for the monthly rows, found by exact name the same way as
                    // the first.
                    var xkDepartId = departs.FirstOrDefault(t => t.NAME == "选矿部")?.ID;
                    // Month number of today, 1 to 12, used to shift today's month onto each loop
                    // month.
                    var currentMonth = DateTime.Now.Month;
                    // Day of the month of today, used to step back to day 1 before shifting
                    // months.
                    var currentDate = DateTime.Now.Day;

                    // Walks January through December of the current year. Each pass adds at most
                    // one row per named department, so the list keeps month order with the two
                    // departments alternating.
                    for (int i = 1; i <= 12; i++)
                    {
                        // Gives day 1 of month i of the current year, at midnight. For example, if
                        // today is 31 March and i = 2, then AddDays(-30) gives 1 March and
                        // AddMonths(-1) gives 1 February. Going back to day 1 first keeps
                        // AddMonths from clamping a day the month lacks.
                        var monthStart = DateTime.Today.AddDays(1 - currentDate).AddMonths(i - currentMonth);
                        // Gives the last moment of month i. With the same example, AddMonths(0)
                        // gives 1 March and one tick less is the end of 28 February, so the whole
                        // first and last days fall inside the range.
                        var monthEnd = DateTime.Today.AddDays(1 - currentDate).AddMonths(i - currentMonth + 1).AddTicks(-1);

                        // Tasks of the first department created within month i. Months after the
                        // current one find nothing, since the loaded tasks end with today.
                        var ksfactorys = data.Where(t => t.CREATE_DATE >= monthStart && t.CREATE_DATE <= monthEnd && t.DEPT_DEPARTMENT_ID == ksDepartId).ToList();
                        // A month with tasks gets real counts; the department must also have been
                        // found, since a null ID would match tasks that have no department.
                        if (ksDepartId != null && ksfactorys.Any())
                        {
                            // One monthly row for the first department.
                            T_BI_DEPARTMENT_MONTH_RUN monthrunItem = new T_BI_DEPARTMENT_MONTH_RUN();
                            // Safe to unwrap, as the condition checked that the ID is set.
                            monthrunItem.DEPARTMENT_ID = (Guid)ksDepartId;
                            monthrunItem.ORG_ID = pageFilter.OrgId;
                            // Looked up again by ID, which gives back the record found by name.
                            var depart = departs.FirstOrDefault(m => m.ID == ksDepartId);
                            monthrunItem.DEPARTMENT_NAME = depart?.NAME;
                            // Stores day 1 of the month at midnight as the month key.
                            monthrunItem.MONTH = monthStart;
                            // Year and month joined as text; the December fallback below searches
                            // rows by this string.
                            monthrunItem.MONTHStr = monthStart.Year + "年" + monthStart.Month + "月";
                            // All of the department's tasks in the month, whatever their status.
                            var totalTask = ksfactorys.Count();
                            // Tasks with status 1 in the month.
                            var finishTask = ksfactorys.Where(t => t.NOTICE_STATUS == 1).Count();
                            // Tasks with status 2 in the month.
                            var overTask = ksfactorys.Where(t => t.NOTICE_STATUS == 2).Count();
                            // For 20 tasks with 15 on time and 3 overdue, this is 18 / 20 × 100 =
                            // 90; the on-time rate below is 75.
                            var finishrate = totalTask == 0 ? 0 : (double)(finishTask + overTask) / totalTask * 100;
                            monthrunItem.FINISH_RATE = finishrate.ToString("0");
                            var normalfinishrate = totalTask == 0 ? 0 : (double)(finishTask) / totalTask * 100;
                            monthrunItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended so that a later pass, in particular December's, can look
                            // this row up.
                            monthRuns.Add(monthrunItem);
                        }
                        else if (ksDepartId != null)
                        {
                            // An empty month still gets a row with both rates "0", so every
                            // department found always has twelve monthly rows.
                            T_BI_DEPARTMENT_MONTH_RUN monthrunItem = new T_BI_DEPARTMENT_MONTH_RUN();
                            // Safe to unwrap, as the else-if checked the ID.
                            monthrunItem.DEPARTMENT_ID = (Guid)ksDepartId;
                            monthrunItem.ORG_ID = pageFilter.OrgId;
                            // Department record for the name.
                            var depart = departs.FirstOrDefault(m => m.ID == ksDepartId);
                            monthrunItem.DEPARTMENT_NAME = depart?.NAME;
                            // Month key, as in the row with counts.
                            monthrunItem.MONTH = monthStart;
                            monthrunItem.MONTHStr = monthStart.Year + "年" + monthStart.Month + "月";

                            // Starts at "0"; only December can replace these below.
                            monthrunItem.FINISH_RATE = "0";
                            monthrunItem.NORMAL_FINISH_RATE = "0";
                            // For December only: when it has no tasks, it takes over November's
                            // rates, read from the row the previous pass added for this
                            // department.
                            if (i == 12)
                            {
                                // Builds the November label from December's year and the previous
                                // month number, in the same format as MONTHStr.
                                var item = monthRuns.FirstOrDefault(t => t.DEPARTMENT_ID == ksDepartId && t.MONTHStr == monthStart.Year + "年" + monthStart.AddMonths(-1).Month + "月");
                                // The November row exists whenever the department was found, since
                                // every pass adds one, so an empty December carries November's
                                // rates, which may themselves be "0".
                                if (item != null)
                                {
                                    monthrunItem.FINISH_RATE = item.FINISH_RATE;
                                    monthrunItem.NORMAL_FINISH_RATE = item.NORMAL_FINISH_RATE;
                                }
                            }
                            // Adds the empty month's row.
                            monthRuns.Add(monthrunItem);
                        }

                        // Same month filter for the second department.
                        var xhfactorys = data.Where(t => t.CREATE_DATE >= monthStart && t.CREATE_DATE <= monthEnd && t.DEPT_DEPARTMENT_ID == xkDepartId).ToList();
                        // Real counts when the department was found and had tasks in the month.
                        if (xkDepartId != null && xhfactorys.Any())
                        {
                            // One monthly row for the second department.
                            T_BI_DEPARTMENT_MONTH_RUN monthrunItem = new T_BI_DEPARTMENT_MONTH_RUN();
                            // Safe to unwrap, as the condition checked the ID.
                            monthrunItem.DEPARTMENT_ID = (Guid)xkDepartId;
                            monthrunItem.ORG_ID = pageFilter.OrgId;
                            // Department record for the name.
                            var depart = departs.FirstOrDefault(m => m.ID == xkDepartId);
                            monthrunItem.DEPARTMENT_NAME = depart?.NAME;
                            // Month key, day 1 at midnight.
                            monthrunItem.MONTH = monthStart;
                            // Text label in the same format as the first department's rows.
                            monthrunItem.MONTHStr = monthStart.Year + "年" + monthStart.Month + "月";
                            // All of the department's tasks in the month.
                            var totalTask = xhfactorys.Count();
                            // Tasks with status 1.
                            var finishTask = xhfactorys.Where(t => t.NOTICE_STATUS == 1).Count();
                            // Tasks with status 2.
                            var overTask = xhfactorys.Where(t => t.NOTICE_STATUS == 2).Count();
                            // Finished-either-way percentage for the month.
                            var finishrate = totalTask == 0 ? 0 : (double)(finishTask + overTask) / totalTask * 100;
                            monthrunItem.FINISH_RATE = finishrate.ToString("0");
                            // On-time percentage for the month.
                            var normalfinishrate = totalTask == 0 ? 0 : (double)(finishTask) / totalTask * 100;
                            monthrunItem.NORMAL_FINISH_RATE = normalfinishrate.ToString("0");
                            // Appended for the December lookup.
                            monthRuns.Add(monthrunItem);
                        }
                        else if (xkDepartId != null)
                        {
                            // Empty-month row for the second department, with the same "0" rates
                            // and December fallback as the first.
                            T_BI_DEPARTMENT_MONTH_RUN monthrunItem = new T_BI_DEPARTMENT_MONTH_RUN();
                            // Safe to unwrap, as the else-if checked the ID.
                            monthrunItem.DEPARTMENT_ID = (Guid)xkDepartId;
                            monthrunItem.ORG_ID = pageFilter.OrgId;
                            // Department record for the name.
                            var depart = departs.FirstOrDefault(m => m.ID == xkDepartId);
                            monthrunItem.DEPARTMENT_NAME = depart?.NAME;
                            // Month key.
                            monthrunItem.MONTH = monthStart;
                            // Text label used by the December lookup.
                            monthrunItem.MONTHStr = monthStart.Year + "年" + monthStart.Month + "月";

                            // Starts at "0"; only December can replace these.
                            monthrunItem.FINISH_RATE = "0";
                            monthrunItem.NORMAL_FINISH_RATE = "0";
                            // For December only, takes over November's rates when December has no
                            // tasks.
                            if (i == 12)
                            {
                                // Matches on this department's ID and the November label, so the
                                // first department's rows are never picked up.
                                var item = monthRuns.FirstOrDefault(t => t.DEPARTMENT_ID == xkDepartId && t.MONTHStr == monthStart.Year + "年" + monthStart.AddMonths(-1).Month + "月");
                                // The November row exists whenever this department was found.
                                if (item != null)
                                {
                                    // Copies the rate strings from the November row.
                                    monthrunItem.FINISH_RATE = item.FINISH_RATE;
                                    monthrunItem.NORMAL_FINISH_RATE = item.NORMAL_FINISH_RATE;
                                }
                            }
                            // Adds the empty month's row.
                            monthRuns.Add(monthrunItem);
                        }
                    }
                    // IDs of every stored system summary row reachable through the organization
                    // filter. They are read before the commit block, so the block itself only
                    // deletes and saves.
                    var deleteIds = GetEntities<T_BI_SYSTEM_RUN_SUMMARY>(t => true, new BaseFilter(pageFilter.OrgId)).Select(m => m.ID).ToList();
                    // IDs of every stored module summary row for the organization.
                    var deletemouIds = GetEntities<T_BI_MOULD_RUN_SUMMARY>(t => true, new BaseFilter(pageFilter.OrgId)).Select(m => m.ID).ToList();
                    // IDs of every stored monthly row for the organization.
                    var deletemonthIds = GetEntities<T_BI_DEPARTMENT_MONTH_RUN>(t => true, new BaseFilter(pageFilter.OrgId)).Select(m => m.ID).ToList();
                    // Within the block the three deletes come first and the three saves after, so
                    // old rows go before the new ones are written.
                    UnifiedCommit(() =>
                    {
                        // Deletes by ID only when there is something to delete; the list comes
                        // from ToList and is never null.
                        if (deleteIds != null && deleteIds.Any()) BantchDeleteEntityNoCommit<T_BI_SYSTEM_RUN_SUMMARY>(deleteIds);
                        if (deletemouIds != null && deletemouIds.Any()) BantchDeleteEntityNoCommit<T_BI_MOULD_RUN_SUMMARY>(deletemouIds);
                        if (deletemonthIds != null && deletemonthIds.Any()) BantchDeleteEntityNoCommit<T_BI_DEPARTMENT_MONTH_RUN>(deletemonthIds);
                        // Saves the department, workshop and class rows; skipped when no task had
                        // any department, workshop or class ID.
                        if (departSummary != null && departSummary.Any()) BantchSaveEntityNoCommit(departSummary);
                        // Saves the module rows; skipped when no task had both a department and a
                        // module.
                        if (mouldSummary != null && mouldSummary.Any()) BantchSaveEntityNoCommit(mouldSummary);
                        // Saves the monthly rows; empty only when neither named department was
                        // found.
                        if (monthRuns != null && monthRuns.Any()) BantchSaveEntityNoCommit(monthRuns);
                    });
                }
                catch (Exception ex)
                {
                    // The original exception is rethrown as the inner exception of one that carries
                    // its message; the request path is added only when there is no stack trace.
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        throw new Exception("错误日志：[Message]" + ex.Message, ex);
                    else
                        throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message);
                }
                // Reached only when the body and the commit block ran without an exception, so it
                // returns true.
                return result;
            });
        }
    }
}
