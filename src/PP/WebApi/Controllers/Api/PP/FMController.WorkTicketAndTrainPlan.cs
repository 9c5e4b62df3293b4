/*
 * Two POST actions each rebuild one per-organisation summary table. The first loads departments,
 * crucial-license jobs from the last twelve calendar months, and notification tasks finished late.
 * It flags each job as late or on time, then groups the jobs by month and department into
 * completion rows placed in the factory, workshop and team hierarchy. The second counts, per
 * responsible department, this year's in-progress training plan details and the archived training
 * notices linked to them. Each action swaps the organisation's old rows for new ones in one
 * UnifiedCommit and wraps any error in a new exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities;
using NORNEZA.MS.Domain.Entities.FO;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.WebApi.Models;
using NORNEZA.Utility;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.MS.Domain.Entities.BI;
using System.Data;
using NORNEZA.MS.Domain.Entities.SE;


namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        /// <summary>
        /// 更新工单完成管理表
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost("GetWorkTicketCompletionTask")]
        public bool GetWorkTicketCompletionTask(KeywordFilter filter)
        {
            try
            {
                List<T_FM_WORK_TICKET_COMPLETION> completions = new List<T_FM_WORK_TICKET_COMPLETION>();
                var baseFilter = new BaseFilter(filter.GetOrgId());
                DateTime startTime = DateTime.Now;
                // Going back eleven months and then cutting to the first of that month gives
                // twelve month windows, the current one included; for example 2024-05-20 becomes
                // 2023-06-20 and then 2023-06-01 00:00:00.
                startTime = startTime.AddMonths(-11);
                startTime = Convert.ToDateTime(startTime.Year.ToString() + "-" + startTime.Month.ToString() + "-01 00:00:00");
                // The range ends at the last second of today, so the current month's window
                // reaches up to today.
                DateTime endTime = Convert.ToDateTime(DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + " 23:59:59");

                // baseFilter is reused for each query, with SelectField set again before each one;
                // Nav_Parent.Nav_Parent is loaded so that a team can reach the factory two levels
                // above it.
                baseFilter.SelectField = new List<string> { "ID","NAME",
                    "DEPARTMENT_TYPE",
                    "Nav_Parent.NAME",
                    "Nav_Parent.Nav_Parent",
                    "PARENT_ID"
                };
                var deps = GetEntities<T_FM_DEPARTMENT>(t => t.IS_DELETED == false, baseFilter);

                baseFilter.SelectField = new List<string> {
                        "ID","IS_PUBLISH","DEPARTMENT_ID","CREATE_TIME","IS_OVERTIME"
                    };
                // Jobs without a department are left out, so every group below has a department
                // key.
                var allJob = GetEntities<T_FO_CRUCIAL_LICENSE_JOB>(i => i.CREATE_TIME >= startTime && i.IS_DELETED == false && i.DEPARTMENT_ID != null, baseFilter).ToList();
                var jobIds = allJob.Select(t => t.ID).ToList();

                baseFilter.SelectField = new List<string> {
                        "ID","NOTICE_STATUS","CREATE_TIME","SOURCE_DATA_ID"
                    };
                // Only tasks marked as completed after the deadline count, and only those whose
                // source record is one of the loaded jobs.
                var noticeTasks = GetEntities<T_FM_NOTIFICATION_TASK>(t => t.IS_DELETED == false && t.CREATE_TIME >= startTime && t.NOTICE_STATUS == (int)NoticeStatusEnum.超期办理完成 && jobIds.Contains(t.SOURCE_DATA_ID.Value), baseFilter).ToList();
                // IS_OVERTIME is set only in memory for the counts below; the jobs are not written
                // back in this method.
                foreach (var item in allJob)
                {
                    var task = noticeTasks.FirstOrDefault(t => t.SOURCE_DATA_ID == item.ID);
                    if (task == null)
                    {
                        item.IS_OVERTIME = 0;
                    }
                    else
                    {
                        item.IS_OVERTIME = 1;
                    }
                }

                // i.Month - i.Month is zero, so each step adds one month, and AddDays(1 - i.Day)
                // keeps the day at 1; for example 2023-06-01 steps to 2023-07-01, and the loop
                // stops after the current month.
                for (DateTime i = startTime; i <= endTime; i = i.AddMonths(i.Month - i.Month + 1).AddDays(1 - i.Day))
                {
                    // Month end is the first day of the next month minus one day, at 23:59:59.
                    // For example, 2024-03-01 gives 2024-03-31 23:59:59.
                    DateTime monthEnd = i.AddMonths(i.Month - i.Month + 1).AddDays(1 - i.Day - 1).Date.Add(new TimeSpan(23, 59, 59));
                    // Jobs are assigned to a window by creation time, from the first instant of
                    // the month up to its last second.
                    List<T_FO_CRUCIAL_LICENSE_JOB> jobs = allJob.Where(t => t.CREATE_TIME >= i && t.CREATE_TIME <= monthEnd).ToList();
                    // Finish, on-time and late counts all test IS_PUBLISH against the published
                    // value (5), and waiting is its complement, so finish + waiting = total and
                    // on-time + late = finish.
                    var result = jobs.GroupBy(m => m.DEPARTMENT_ID).Select(group => new {
                        departmetId = group.Key,
                        totalCount = group.Count(),
                        finishCount = group.Where(m => m.IS_PUBLISH == (int)PublishEnum.已发布).Count(),
                        waitingCount = group.Where(m => m.IS_PUBLISH != (int)PublishEnum.已发布).Count(),
                        onTimeCount = group.Where(m=>m.IS_OVERTIME==0&& m.IS_PUBLISH == (int)PublishEnum.已发布).Count(),
                        overFinishCount = group.Where(m => m.IS_OVERTIME == 1 && m.IS_PUBLISH== (int)PublishEnum.已发布).Count(),
                    }).ToList();
                    // Only departments that have jobs in this month get a row, so a month with no
                    // jobs adds nothing.
                    foreach (var item in result)
                    {
                        // When the department is not among the loaded non-deleted ones, the row
                        // keeps its month and counts but no department fields.
                        var dep = deps.FirstOrDefault(t => t.ID == item.departmetId);
                        T_FM_WORK_TICKET_COMPLETION completion = new T_FM_WORK_TICKET_COMPLETION();
                        completion.MONTH = i;
                        completion.MONTHStr = i.Year.ToString()+"年"+ i.Month.ToString()+ "月";
                        completion.TOTAL_COUNT = item.totalCount;
                        completion.FINISH_COUNT = item.finishCount;
                        completion.OVER_FINISH_COUNT = item.overFinishCount;
                        completion.WAITTING_COUNT = item.waitingCount;
                        completion.ONTIME_COUNT = item.onTimeCount;
                        completion.ORG_ID = filter.GetOrgId();
                        completion.START_TIME = i;
                        completion.END_TIME = monthEnd;
                        if (dep != null)
                        {
                            // A factory fills only the top level. A workshop shifts its own ID
                            // into the shop fields and its parent into the factory fields. A team
                            // shifts up two levels.
                            if (dep.DEPARTMENT_TYPE == (int)DepartmentTypeEnum.厂部)
                            {
                                completion.DEPARTMENT_ID = item.departmetId;
                                completion.DEPARTMENT_NAME = dep?.NAME;
                            }
                            if (dep.DEPARTMENT_TYPE == (int)DepartmentTypeEnum.车间)
                            {
                                completion.DEPARTMENT_ID = dep?.PARENT_ID;
                                completion.DEPARTMENT_NAME = dep?.Nav_Parent?.NAME;

                                completion.SHOP_DEPARTMENT_ID = item.departmetId;
                                completion.SHOP_DEPARTMENT_NAME = dep?.NAME;
                            }
                            if (dep.DEPARTMENT_TYPE == (int)DepartmentTypeEnum.班组)
                            {
                                // This uses the grandparent loaded through the
                                // Nav_Parent.Nav_Parent select field; the name is null when there
                                // is no grandparent.
                                completion.DEPARTMENT_ID = dep?.Nav_Parent?.PARENT_ID;
                                completion.DEPARTMENT_NAME = dep?.Nav_Parent?.Nav_Parent?.NAME;

                                completion.SHOP_DEPARTMENT_ID = dep?.PARENT_ID;
                                completion.SHOP_DEPARTMENT_NAME = dep?.Nav_Parent?.NAME;

                                completion.TEAM_ID = item.departmetId;
                                completion.TEAM_NAME = dep?.NAME;
                            }
                        }
                        completions.Add(completion);
                    }
                }
                
                // The delete and the insert share one commit, so the organisation's rows are
                // replaced as a whole.
                UnifiedCommit(() =>
                {
                    // The old rows are cleared only when there are new rows, so a run with no jobs
                    // keeps the previous rows.
                    if (completions.Any()&&completions.Count > 0)
                    {
                        //先删除
                        DeleteEntityNoCommit<T_FM_WORK_TICKET_COMPLETION>(t => t.ORG_ID == filter.GetOrgId());
                        //后新增
                        BantchAddEntityNoCommit<T_FM_WORK_TICKET_COMPLETION>(completions);
                    }
                });

            }
            catch (Exception ex)
            {
                // When a stack trace exists, the message is passed on with the original exception
                // inside. Otherwise the request path and message are rethrown.
                if (!string.IsNullOrEmpty(ex.StackTrace))
                    throw new Exception("错误日志：[Message]" + ex.Message, ex);
                throw new Exception("【" + HttpContext.Request.Path + "】" + "错误日志：[Message]" + ex.Message);
            }
            // true comes back only after the commit has finished without throwing.
            return true;
        }


        /// <summary>
        /// 年度培训计划完成率
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost("PlanFinishPrecent")]
        public bool PlanFinishPrecent(KeywordFilter filter)
        {
            try
            {
                List< T_BI_TRAIN_PLAN_COUNT > items=new List< T_BI_TRAIN_PLAN_COUNT >();
                var baseFilter = new BaseFilter(filter.GetOrgId());
                //年度培训计划中，进行中状态，找到其中的任务
                baseFilter.SelectField = new List<string> { "ID", "MOON" ,"RESPONSIBILITY_DEP_ID"};
                // Only ID, MOON and RESPONSIBILITY_DEP_ID are loaded, taken from details of plans
                // for the current year whose status is in progress.
                var datas = GetEntities<T_SE_YEAR_TRAIN_PLAN_DETAIL>(t => t.Nav_YearTrainPlan.PLAN_YEAR ==DateTime.Now.Year 
                && t.Nav_YearTrainPlan.STATUS == (int)YearPlanStatusEnum.进行中, baseFilter);
                //找到完成的培训通知单
                var trainNotifies = GetEntities<T_SE_TRAIN_NOTIFY>(t => t.TRAIN_PLAN_DETAIL_ID != null && t.STATUS == (int)PFStandardStatus.Archived,new BaseFilter(filter.GetOrgId()));
                // This holds one entry per responsible department. A null RESPONSIBILITY_DEP_ID is
                // kept as its own key.
                var deps=datas.Select(t => t.RESPONSIBILITY_DEP_ID).Distinct().ToList();
                // The full department list is used only to look up display names.
                var allDeps = GetEntities<T_FM_DEPARTMENT>(t => t.IS_DELETED==false, new BaseFilter(filter.GetOrgId()));
                foreach (var dep in deps)
                {
                    // These are the IDs of the plan details that belong to the current department,
                    // used to match notices.
                    var planDetailIds = datas.Where(t => t.RESPONSIBILITY_DEP_ID == dep).Select(t=>t.ID).ToList();
                    // Each archived notice counts on its own, so a detail with two notices adds
                    // two, and activeCount can exceed planCount.
                    var dataFinish = trainNotifies.Where(t => planDetailIds.Contains(t.TRAIN_PLAN_DETAIL_ID.Value));
                    var result = new T_BI_TRAIN_PLAN_COUNT();
                    // The name is null when the department is missing from the list or when the
                    // key itself is null.
                    result.DepName = allDeps.FirstOrDefault(t => t.ID == dep)?.NAME;
                    // Each key comes from datas, so planCount is at least 1 and the division never
                    // divides by zero; for example 3 notices for 4 details give 0.75.
                    result.planCount = datas.Where(t => t.RESPONSIBILITY_DEP_ID == dep).Count();
                    result.activeCount = dataFinish.Count();
                    //不转为百分数
                    result.finishPrecent = (double)result.activeCount / (double)result.planCount;
                    result.ORG_ID = filter.GetOrgId();
                    items.Add(result);
                }
              
                
                // The organisation's old rows are deleted in the same commit as the inserts.
                UnifiedCommit(() =>
                {
                    // Unlike the completion table, the delete runs even when items is empty, so an
                    // organisation with no in-progress plan is left with no rows.
                    DeleteEntityNoCommit<T_BI_TRAIN_PLAN_COUNT>(t => t.ORG_ID == filter.GetOrgId());
                    BantchAddEntityNoCommit<T_BI_TRAIN_PLAN_COUNT>(items);
                });

            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.StackTrace))
                    throw new Exception("错误日志：[Message]" + ex.Message, ex);
                throw new Exception("【" + HttpContext.Request.Path + "】" + "错误日志：[Message]" + ex.Message);
            }
            // true comes back only once the delete and insert have been committed.
            return true;
        }
    }
}
