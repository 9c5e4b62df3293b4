/*
 * Builds monthly completion statistics for two kinds of job records and replaces the stored
 * statistic rows with them. The first method loads departments and users once and gives each
 * general event record its creator's department. It then walks the months from January 1 to today,
 * groups each month's records by department and turns each group into a row placed in the
 * department hierarchy. All rows are collected in one list and written in a single commit. The
 * second method walks six monthly windows ending at the current time, prints each window's bounds
 * to the console, then uses the same guarded commit with a delete of every row.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.SE;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 产线管理
    /// </summary>
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {

        /// <summary>
        /// 计算月完成统计
        /// </summary>
        [HttpGet, Route("CountJobCompetionStatistic")]
        [ControllerCode(true)]
        public bool CountJobCompetionStatistic([FromQuery] KeywordFilter filter)
        {
            try
            {
                // Collects the rows of both record kinds for all months; nothing is written until
                // the commit after the loop.
                List<T_FM_JOB_ACTIVITY_COMPLETION> completions = new List<T_FM_JOB_ACTIVITY_COMPLETION>();
                // The same filter object serves every query below; SelectField is reassigned
                // before each GetEntities call so each call gets its own field list.
                var baseFilter = new BaseFilter(filter.GetOrgId());
                // The range runs from January 1 of the current year at midnight to today at
                // 23:59:59, e.g. on 2024-05-20 it is 2024-01-01 00:00:00 to 2024-05-20 23:59:59.
                DateTime startTime = Convert.ToDateTime(DateTime.Now.Year.ToString() + "-01-01 00:00:00");
                DateTime end = Convert.ToDateTime(DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + " 23:59:59");
                // Nav_Parent.NAME and Nav_Parent.Nav_Parent are loaded so the hierarchy mapping
                // below can read the parent's and grandparent's ids and names.
                baseFilter.SelectField = new string[] { "ID", "NAME", "DEPARTMENT_TYPE", "Nav_Parent.NAME", "Nav_Parent.Nav_Parent", "PARENT_ID" };
                var departments= GetEntities<T_FM_DEPARTMENT>(t => !t.IS_DELETED, baseFilter);
                baseFilter.SelectField = new string[] { "ID", "DEPARTMENT_ID" };
                var users = GetEntities<T_FM_USER>(t => !t.IS_DELETED, baseFilter);
                //一般作业活动
                baseFilter.SelectField = new string[] { "ID", "FORM_STATUS", "CREATER_ID", "Nav_CreateUser", "CREATE_TIME" };
                // Only the lower bound is applied here; each month's upper bound is applied in the
                // loop. Records without a creator are excluded because their department comes from
                // the creator.
                var eventRecords = GetEntities<T_FO_JOB_EVENT_RECORD>(i => i.CREATE_TIME >= startTime && i.IS_DELETED == false && i.CREATER_ID != null, baseFilter).ToList();
                //关键作业活动
                baseFilter.SelectField = new string[] { "ID", "IS_PUBLISH","DEPARTMENT_ID", "CREATE_TIME" };
                // Crucial jobs carry their own DEPARTMENT_ID, so those without one are left out
                // instead of being looked up through a user.
                var crucialJobs = GetEntities<T_FO_CRUCIAL_LICENSE_JOB>(i => i.CREATE_TIME >= startTime && i.IS_DELETED == false && i.DEPARTMENT_ID != null, baseFilter).ToList();

                foreach (var item in eventRecords)
                {
                    // When the creator is not in the user list, DEPARTMENT_ID becomes null and
                    // such records are counted together in a null-keyed group.
                    var user = users.FirstOrDefault(t => t.ID == item.CREATER_ID);
                    item.DEPARTMENT_ID = user?.DEPARTMENT_ID;

                }

                // i.Month - i.Month + 1 is always 1, and AddDays(1 - i.Day) uses the old i, whose
                // day is 1, so each step moves to the first of the next month, e.g. 2024-01-01 to
                // 2024-02-01. The current month is the last one visited.
                for (DateTime i = startTime; i <= end; i = i.AddMonths(i.Month - i.Month + 1).AddDays(1 - i.Day))
                {
                    // monthEnd is the last day of the month at 23:59:59. Example: i = 2024-03-01
                    // gives 2024-03-31 23:59:59.
                    DateTime monthEnd = i.AddMonths(i.Month - i.Month + 1).AddDays(1 - i.Day - 1).Date.Add(new TimeSpan(23, 59, 59));
                    // Both bounds are inclusive, so a record at exactly 23:59:59 on the last day
                    // still counts for that month.
                    var list = eventRecords.Where(t => t.CREATE_TIME >= i && t.CREATE_TIME <= monthEnd).ToList();
                    // A status of 2 counts as waiting and every other status as finished, so the
                    // two counts always add up to the total.
                    var list1 = list.GroupBy(m => m.DEPARTMENT_ID)
                .Select(group => new
                {
                    departmentId = group.Key,
                    totalCount = group.Count(),
                    waitingCount = group.Count(t => t.FORM_STATUS == 2),
                    finishCount = group.Count(t => t.FORM_STATUS != 2),
                })
                .ToList();
                    foreach (var item in list1)
                    {
                        // A null key or an id absent from the department list yields null, and the
                        // row then keeps month and counts but no department fields.
                        var department = departments.FirstOrDefault(t => t.ID == item.departmentId);
                        var entity = new T_FM_JOB_ACTIVITY_COMPLETION();
                        entity.MONTH = i;
                        // Year and month are not zero-padded, e.g. March 2024 becomes 2024年3月.
                        entity.MONTHStr = i.Year.ToString() + "年" + i.Month.ToString() + "月";
                        entity.TOTAL_COUNT = item.totalCount;
                        entity.WAITTING_COUNT = item.waitingCount;
                        entity.FINISH_COUNT = item.finishCount;
                        entity.FORM_NAME = "一般作业活动记录";
                        entity.ORG_ID = filter.GetOrgId();
                        entity.START_TIME = i;
                        entity.END_TIME = monthEnd;
                        // The row's department, shop and team fields are filled from the record's
                        // department and its ancestors; a type other than the three checked leaves
                        // all of them unset.
                        if (department != null)
                        {
                            if (department.DEPARTMENT_TYPE == (int)DepartmentTypeEnum.厂部)
                            {
                                entity.DEPARTMENT_ID = item.departmentId;
                                entity.DEPARTMENT_NAME = department?.NAME;
                            }
                            // The department's parent becomes DEPARTMENT_ID and the department
                            // itself becomes the shop level.
                            if (department.DEPARTMENT_TYPE == (int)DepartmentTypeEnum.车间)
                            {
                                entity.DEPARTMENT_ID = department?.PARENT_ID;
                                entity.DEPARTMENT_NAME = department?.Nav_Parent?.NAME;
                                entity.SHOP_DEPARTMENT_ID = item.departmentId;
                                entity.SHOP_DEPARTMENT_NAME = department?.NAME;
                            }
                            // The grandparent becomes DEPARTMENT_ID, the parent the shop and the
                            // department itself the team; a missing parent leaves the upper fields
                            // null through the ?. chain.
                            if (department.DEPARTMENT_TYPE == (int)DepartmentTypeEnum.班组)
                            {
                                entity.DEPARTMENT_ID = department?.Nav_Parent?.PARENT_ID;
                                entity.DEPARTMENT_NAME = department?.Nav_Parent?.Nav_Parent?.NAME;
                                entity.SHOP_DEPARTMENT_ID = department?.PARENT_ID;
                                entity.SHOP_DEPARTMENT_NAME = department?.Nav_Parent?.NAME;
                                entity.TEAM_ID = item.departmentId;
                                entity.TEAM_NAME = department?.NAME;
                            }

                        }
                        completions.Add(entity);
                    }


                    // Crucial jobs use the same monthly windows and inclusive bounds as the event
                    // records above.
                    var list2 = crucialJobs.Where(t => t.CREATE_TIME >= i && t.CREATE_TIME <= monthEnd).ToList();
                    // Here finished means published (PublishEnum.已发布); any other IS_PUBLISH value
                    // counts as waiting.
                    var list3 = list2.GroupBy(m => m.DEPARTMENT_ID)
                .Select(group => new
                {
                    departmentId = group.Key,
                    totalCount = group.Count(),
                    finishCount = group.Count(t => t.IS_PUBLISH == (int)PublishEnum.已发布),
                    waitingCount = group.Count(t => t.IS_PUBLISH != (int)PublishEnum.已发布),
                })
                .ToList();
                    foreach (var item in list3)
                    {
                        // The hierarchy mapping repeats the one for event records, so a change to
                        // one block needs the same change in the other.
                        var department = departments.FirstOrDefault(t => t.ID == item.departmentId);
                        var entity = new T_FM_JOB_ACTIVITY_COMPLETION();
                        entity.MONTH = i;
                        entity.MONTHStr = i.Year.ToString() + "年" + i.Month.ToString() + "月";
                        entity.TOTAL_COUNT = item.totalCount;
                        entity.WAITTING_COUNT = item.waitingCount;
                        entity.FINISH_COUNT = item.finishCount;
                        entity.FORM_NAME = "关键/许可作业活动记录";
                        entity.ORG_ID = filter.GetOrgId();
                        entity.START_TIME = i;
                        entity.END_TIME = monthEnd;
                        if (department != null)
                        {
                            if (department.DEPARTMENT_TYPE == (int)DepartmentTypeEnum.厂部)
                            {
                                entity.DEPARTMENT_ID = item.departmentId;
                                entity.DEPARTMENT_NAME = department?.NAME;
                            }
                            if (department.DEPARTMENT_TYPE == (int)DepartmentTypeEnum.车间)
                            {
                                entity.DEPARTMENT_ID = department?.PARENT_ID;
                                entity.DEPARTMENT_NAME = department?.Nav_Parent?.NAME;
                                entity.SHOP_DEPARTMENT_ID = item.departmentId;
                                entity.SHOP_DEPARTMENT_NAME = department?.NAME;
                            }
                            if (department.DEPARTMENT_TYPE == (int)DepartmentTypeEnum.班组)
                            {
                                entity.DEPARTMENT_ID = department?.Nav_Parent?.PARENT_ID;
                                entity.DEPARTMENT_NAME = department?.Nav_Parent?.Nav_Parent?.NAME;
                                entity.SHOP_DEPARTMENT_ID = department?.PARENT_ID;
                                entity.SHOP_DEPARTMENT_NAME = department?.Nav_Parent?.NAME;
                                entity.TEAM_ID = item.departmentId;
                                entity.TEAM_NAME = department?.NAME;
                            }
                        }
                        completions.Add(entity);
                    }
                }


                // The organisation's rows are deleted and replaced in one commit, but only when
                // at least one row was produced; if nothing falls in the range, the old statistics
                // are kept.
                UnifiedCommit(() =>
                {
                    if (completions != null && completions.Any() && completions.Count > 0)
                    {
                        // The delete matches every row of the organisation whatever its month, so
                        // after the commit the table holds for this organisation only the rows
                        // computed here.
                        DeleteEntityNoCommit<T_FM_JOB_ACTIVITY_COMPLETION>(t => t.ORG_ID == filter.GetOrgId());
                        BantchAddEntityNoCommit(completions);
                    }
                });


            }
            catch (Exception ex)
            {
                // The rethrown exception holds the message and the original exception when a
                // stack trace exists; the request path is added only when the stack trace is
                // empty.
                if (!string.IsNullOrEmpty(ex.StackTrace)) throw new Exception("错误日志：[Message]" + ex.Message, ex);
                else throw new Exception("【" + this.HttpContext.Request.Path + "】" + "错误日志：[Message]" + ex.Message);
            }
            // Reached only when no exception was thrown; failures leave through the rethrow in the
            // catch block instead of returning false.
            return true;
        }



        /// <summary>
        /// 计算月完成统计
        /// </summary>
        [HttpGet, Route("CountJobCompetionStatistic2")]
        [ControllerCode(true)]
        public bool CountJobCompetionStatistic2([FromQuery] KeywordFilter filter)
        {
            try
            {
                List<T_FM_JOB_ACTIVITY_COMPLETION> completions = new List<T_FM_JOB_ACTIVITY_COMPLETION>();
                var baseFilter = new BaseFilter(filter.GetOrgId());
                // Example: at 2024-07-15 10:00 the window runs from 2024-02-15 10:00 to 2024-07-15
                // 10:00, keeping the time of day.
                DateTime startTime = DateTime.Now.AddMonths(-5);
                DateTime endTime = startTime.AddMonths(5);
                // Stepping by AddMonths(1) never lands on a later day than endTime in the same
                // month, so the loop runs six times.
                while (startTime <= endTime)
                {
                    // For startTime 2024-02-15 this is 2024-03-15 minus 15 days, giving 2024-02-29
                    // 23:59:59.
                    DateTime monthEnd = startTime.AddMonths(startTime.Month - startTime.Month + 1).AddDays(1 - startTime.Day - 1).Date.Add(new TimeSpan(23, 59, 59));
                    // Each window's start and computed month end are written to the console only;
                    // nothing is stored.
                    Console.WriteLine("开始时间："+startTime.ToString() + "----" + monthEnd);
                    startTime = startTime.AddMonths(1);
                }

                UnifiedCommit(() =>
                {
                    if (completions != null && completions.Any() && completions.Count > 0)
                    {
                        // The predicate matches every row, so unlike the first method this delete
                        // is not limited to the organisation from the filter.
                        DeleteEntityNoCommit<T_FM_JOB_ACTIVITY_COMPLETION>(t => true);
                        BantchAddEntityNoCommit(completions);
                    }
                });


            }
            catch (Exception ex)
            {
                // Same rethrow rule as in the first method: the inner exception is kept only when
                // a stack trace exists.
                if (!string.IsNullOrEmpty(ex.StackTrace)) throw new Exception("错误日志：[Message]" + ex.Message, ex);
                else throw new Exception("【" + this.HttpContext.Request.Path + "】" + "错误日志：[Message]" + ex.Message);
            }
            return true;
        }
    }
}
