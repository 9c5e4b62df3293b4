/*
 * Builds, per organisation, a ranked list of the eight teams with the highest form completion
 * ratio and stores it in T_FM_DEPARTMENT_COMPLETION_SORT. CreateDepartmentCompletion and
 * CreateDepartmentCompletionSort read T_FM_DEPARTMENT_COMPLETION rows through the base controller
 * and group them in memory. CreateDepartmentCompletionNew counts rows of a calculation table with
 * raw SQL through Dapper. All three then compute the same finish-to-total ratio, sort, number the
 * top eight, and replace the org's stored rows inside one UnifiedCommit call. Two helpers sit
 * beside them: one climbs the department tree, the other builds a random hex colour string.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.DataProvider;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;
using TencentCloud.Common;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    [Route("api/PP/FMController")]
    [TypeFilter(typeof(CustomActionFilterAttribute))]
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        /// <summary>
        /// The logger and the three services are set once by the constructor from dependency
        /// injection and are not reassigned anywhere in the code shown.
        /// </summary>
        private readonly ILogger<FMController> Logger;
        private IFMNotificationTaskService NotificationTaskService { get; set; }
        private IPFCodeRuleService CodeRuleService { get; set; }
        private IFMNoticeService FMNoticeService { get; set; }
        /// <summary>
        /// Each injected argument is stored as given, with no null check.
        /// </summary>
        public FMController(IFMNotificationTaskService notificationTaskService, IPFCodeRuleService codeRuleService, IFMNoticeService noticeService, ILogger<FMController> logger)
        {
            NotificationTaskService = notificationTaskService;
            CodeRuleService = codeRuleService;
            FMNoticeService = noticeService;
            Logger = logger;
        }

        /// <summary>
        /// 班组填报完成率(班组统计)报表
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("CreateDepartmentCompletion")]
        public JsonActionResult<bool> CreateDepartmentCompletion([FromBody] KeywordFilter filter)
        {
            // SafeExecute receives the whole computation as a lambda, and the lambda's true value
            // is what the action hands back.
            return SafeExecute(() =>
            {
                List<T_FM_DEPARTMENT_COMPLETION_SORT> completions = new();

                //统计所有车间，工区的创新完成【数据总数】
                var filterTeam = new BaseFilter(filter.GetOrgId());
                // Loads the completion rows through a BaseFilter built from the request's org id.
                // The grouping below runs in memory on this result and keys on team id, team name,
                // department id and department name. Because the key already fixes team and
                // department, the id checks inside each Where match every row of the group, and
                // only FORM_NAME picks which rows feed each of the eight sums.
                var dataTeam = GetEntities<T_FM_DEPARTMENT_COMPLETION>(filter: filterTeam);

                //排序前8
                completions = dataTeam.GroupBy(t => new { TEAM_ID = t.TEAM_ID, TEAM_NAME = t.TEAM_NAME, DEPARTMENT_ID = t.DEPARTMENT_ID, DEPARTMENT_NAME = t.DEPARTMENT_NAME })
                     .Select(group => new T_FM_DEPARTMENT_COMPLETION_SORT
                     {
                         TEAM_ID = group.Key.TEAM_ID,
                         TEAM_NAME = group.Key.TEAM_NAME,
                         DEPARTMENT_ID = group.Key.DEPARTMENT_ID,
                         DEPARTMENT_NAME = group.Key.DEPARTMENT_NAME,
                         TEAM_FINISH_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "班前会议").Sum(m => m.FINISH_COUNT),
                         POST_FINISH_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "岗位当班").Sum(m => m.FINISH_COUNT),
                         HANDOVER_FINISH_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "岗位交接班").Sum(m => m.FINISH_COUNT),
                         TEAM_TOTAL_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "班前会议").Sum(m => m.TOTAL_COUNT),
                         POST_TOTAL_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "岗位当班").Sum(m => m.TOTAL_COUNT),
                         HANDOVER_TOTAL_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "岗位交接班").Sum(m => m.TOTAL_COUNT),
                         ACTIVITY_FINISH_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "班组安全活动记录").Sum(m => m.FINISH_COUNT),
                         ACTIVITY_TOTAL_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "班组安全活动记录").Sum(m => m.TOTAL_COUNT),
                     }).ToList();

                //计算百分比
                foreach (var item in completions)
                {
                    // Example: finish counts 3, 2, 1, 0 give countF = 6; totals 4, 3, 2, 1 give
                    // countT = 10; CALC is then 0.6.
                    int countF = item.TEAM_FINISH_COUNT + item.POST_FINISH_COUNT + item.HANDOVER_FINISH_COUNT + item.ACTIVITY_FINISH_COUNT;
                    int countT = item.TEAM_TOTAL_COUNT + item.POST_TOTAL_COUNT + item.HANDOVER_TOTAL_COUNT + item.ACTIVITY_TOTAL_COUNT;
                    // A team with no expected forms gets 0.0 instead of dividing by zero, so it
                    // sorts with the lowest ratios.
                    double pr = countT == 0 ? 0.0 : (double)countF / (double)countT;
                    item.CALC = pr;
                }

                // Only the eight highest ratios are kept. OrderByDescending is a stable sort, so
                // teams with equal CALC keep the order in which their groups were produced.
                var completionSorts = completions.OrderByDescending(t => t.CALC).Take(8).ToList();

                // NUM runs from 1 to at most 8 in descending CALC order, so rank 1 is the best
                // ratio.
                int rank = 1;
                foreach (var item in completionSorts)
                {
                    // ORG_ID is set only on the kept rows, and from the request filter, because
                    // the grouped rows carry no org id of their own.
                    item.ORG_ID = filter.OrgId;
                    item.NUM = rank;
                    rank++;
                }

                UnifiedCommit(() =>
                {
                    // Only this org's rows are deleted. Delete and insert are committed together,
                    // so readers see either the old top eight or the new ones.
                    DeleteEntityNoCommit<T_FM_DEPARTMENT_COMPLETION_SORT>(t => t.ORG_ID == filter.OrgId);
                    // When there are no groups, the org is left without rows after the delete.
                    if (completionSorts.Any() && completionSorts.Count > 0) BantchAddEntityNoCommit(completionSorts);
                });
                // True is returned whether zero or eight rows were written.
                return true;
            });
        }

        /// <summary>
        /// 增量统计-班组填报完成率(班组统计)报表
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("CreateDepartmentCompletionNew")]
        public JsonActionResult<bool> CreateDepartmentCompletionNew([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                DateTime end = DateTime.Now;
                DateTime start = DateTime.Now.AddDays(-1);
                // Reads only this org's rows whose work_time falls from 31 days before today up
                // to, but not including, yesterday. A null DEPARTMENT_ID or department_name falls
                // back to the PARTENT_ID or partent_name column. tagNum is 0 when date_row is
                // inside that same window and 1 otherwise. The outer query then counts rows per
                // team and department: type 1 feeds TEAM, 2 POST, 3 ACTIVITY and 4 HANDOVER.
                // tagNum 0 rows add to the *_TOTAL_COUNT columns and tagNum 1 rows add to
                // *_FINISH_COUNT. The aliases match the property names of
                // T_FM_DEPARTMENT_COMPLETION_SORT so Dapper can map them.
                string sql = $@"
                                WITH cte AS (
                                    SELECT 
                                        Team_Id,team_Name,
                                        CASE WHEN DEPARTMENT_ID IS NULL THEN PARTENT_ID ELSE DEPARTMENT_ID END AS DEPARTMENT_ID,
                                        CASE WHEN department_name IS NULL THEN partent_name ELSE department_name END AS departmentname,
                                        type,
                                        date_row,
                                        CASE when date_row >= DATE(CURRENT_DATE - INTERVAL '31 days') AND date_row < DATE(CURRENT_DATE - INTERVAL '1 days') then 0  ELSE 1 END AS tagNum
                                    FROM T_FM_DEPARTMENT_COMPLETION_NEW_CACl
                                    WHERE org_id = @OrgId
                                      AND work_time >= Date(CURRENT_DATE - INTERVAL '31 days')
                                      AND work_time < Date(CURRENT_DATE - INTERVAL '1 days')
                                )
                                SELECT 
                                    team_id AS TEAM_ID,
                                    team_Name AS TEAM_NAME,
                                    departmentname as  DEPARTMENT_NAME,
	                                department_id as  DEPARTMENT_ID,	
                                    SUM(CASE WHEN type = 1 AND tagNum = 0 THEN 1 else 0 end) AS TEAM_TOTAL_COUNT,
                                    SUM(CASE WHEN type = 2 AND tagNum = 0 THEN 1 else 0 end) AS POST_TOTAL_COUNT,
                                    SUM(CASE WHEN type = 3 AND tagNum = 0 THEN 1 else 0 end) AS ACTIVITY_TOTAL_COUNT,
                                    SUM(CASE WHEN type = 4 AND tagNum = 0 THEN 1 else 0 end) AS HANDOVER_TOTAL_COUNT,
                                    SUM(CASE WHEN type = 1 and tagNum = 1 THEN 1 else 0 end) AS TEAM_FINISH_COUNT,
                                    SUM(CASE WHEN type = 2 and tagNum = 1 THEN 1 else 0 end) AS POST_FINISH_COUNT,
                                    SUM(CASE WHEN type = 3 and tagNum = 1 THEN 1 else 0 end) AS ACTIVITY_FINISH_COUNT,
                                    SUM(CASE WHEN type = 4 and tagNum = 1 THEN 1 else 0 end) AS HANDOVER_FINISH_COUNT
                                FROM cte
                                GROUP BY team_id, team_Name,departmentname,department_id;
                                ";
                // Dapper is given the EF context's connection string, so this query runs outside
                // the context's change tracking.
                var  cs = this.DBContext.Database.GetDbConnection().ConnectionString;
                // The anonymous object's OrgId property is bound to the @OrgId parameter in the
                // SQL text.
                var results = DapperHelper.Query<T_FM_DEPARTMENT_COMPLETION_SORT>(cs, sql, new { filter.OrgId });
                foreach (var item in results)
                {
                    // Same ratio as in CreateDepartmentCompletion. Here every SQL row counts as
                    // one, so the sums are row counts rather than stored FINISH_COUNT or
                    // TOTAL_COUNT values.
                    int countF = item.TEAM_FINISH_COUNT + item.POST_FINISH_COUNT + item.HANDOVER_FINISH_COUNT + item.ACTIVITY_FINISH_COUNT;
                    int countT = item.TEAM_TOTAL_COUNT + item.POST_TOTAL_COUNT + item.HANDOVER_TOTAL_COUNT + item.ACTIVITY_TOTAL_COUNT;
                    double pr = countT == 0 ? 0.0 : (double)countF / (double)countT;
                    item.CALC = pr;
                }
                // The same top-eight cut and stable ordering for ties as the in-memory version.
                var  completionSorts = results.OrderByDescending(t => t.CALC).Take(8).ToList();
                int rank = 1;
                foreach (var item in completionSorts)
                {
                    item.ORG_ID = filter.OrgId;
                    item.NUM = rank;
                    rank++;
                }
                UnifiedCommit(() =>
                {
                    // This replaces the org's rows in one commit, as in
                    // CreateDepartmentCompletion.
                    DeleteEntityNoCommit<T_FM_DEPARTMENT_COMPLETION_SORT>(t => t.ORG_ID == filter.OrgId);
                    // When the query returns nothing, the delete still runs and the org is left
                    // with no rows.
                    if (completionSorts.Any() && completionSorts.Count > 0) BantchAddEntityNoCommit(completionSorts);
                });
                return true;
            });
        }

        /// <summary>
        /// Climbs the department tree by PARENT_ID until it reaches a node with DEPARTMENT_TYPE 0
        /// and returns that node. For example, a node of type 1 whose parent has type 0 returns the
        /// parent. Hitting DEPARTMENT_TYPE 3 first returns null.
        /// </summary>
        public T_FM_DEPARTMENT GetDepartmentId(Guid id)
        {
            var d = GetEntity<T_FM_DEPARTMENT>(t => t.ID == id);
            // The type 3 check comes before the type 0 check, so reaching such a node ends the
            // climb with null instead of continuing upward.
            if (d.DEPARTMENT_TYPE == 3)
            {
                //电厂
                return null;
            }
            else if (d.DEPARTMENT_TYPE == 0)
            {

                return d;
            }
            else
            {
                // Any type other than 0 or 3 recurses to the parent. If PARENT_ID is null, the
                // (Guid) cast throws InvalidOperationException.
                d = GetDepartmentId((Guid)d.PARENT_ID);
                return d;
            }
        }

        /// <summary>
        /// 风险生成数据处理
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>

        [HttpPost, Route("CreateRiskLevel")]
        public JsonActionResult<bool> CreateRiskLevel([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
           
                return true;
            });
        }


        /// <summary>
        /// 班组填报完成率(班组统计)报表
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost, Route("CreateDepartmentCompletionSort")]
        public JsonActionResult<bool> CreateDepartmentCompletionSort([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // The body repeats CreateDepartmentCompletion step for step, with a try around it
                // so any exception is rethrown with a message prefix.
                try
                {
                    List<T_FM_DEPARTMENT_COMPLETION_SORT> completions = new();

                    //统计所有车间，工区的创新完成【数据总数】
                    var filterTeam = new BaseFilter(filter.GetOrgId());
                    // Same org-scoped source and the same in-memory grouping by team and
                    // department as in CreateDepartmentCompletion.
                    var dataTeam = GetEntities<T_FM_DEPARTMENT_COMPLETION>(filter: filterTeam);

                    //排序前8
                    completions = dataTeam.GroupBy(t => new { TEAM_ID = t.TEAM_ID, TEAM_NAME = t.TEAM_NAME, DEPARTMENT_ID = t.DEPARTMENT_ID, DEPARTMENT_NAME = t.DEPARTMENT_NAME })
                         .Select(group => new T_FM_DEPARTMENT_COMPLETION_SORT
                         {
                             TEAM_ID = group.Key.TEAM_ID,
                             TEAM_NAME = group.Key.TEAM_NAME,
                             DEPARTMENT_ID = group.Key.DEPARTMENT_ID,
                             DEPARTMENT_NAME = group.Key.DEPARTMENT_NAME,
                             TEAM_FINISH_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "班前会议").Sum(m => m.FINISH_COUNT),
                             POST_FINISH_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "岗位当班").Sum(m => m.FINISH_COUNT),
                             HANDOVER_FINISH_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "岗位交接班").Sum(m => m.FINISH_COUNT),
                             TEAM_TOTAL_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "班前会议").Sum(m => m.TOTAL_COUNT),
                             POST_TOTAL_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "岗位当班").Sum(m => m.TOTAL_COUNT),
                             HANDOVER_TOTAL_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "岗位交接班").Sum(m => m.TOTAL_COUNT),
                             ACTIVITY_FINISH_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "班组安全活动记录").Sum(m => m.FINISH_COUNT),
                             ACTIVITY_TOTAL_COUNT = group.Where(x => x.TEAM_ID == group.Key.TEAM_ID && x.DEPARTMENT_ID == group.Key.DEPARTMENT_ID && x.FORM_NAME == "班组安全活动记录").Sum(m => m.TOTAL_COUNT),
                         }).ToList();

                    //计算百分比
                    foreach (var item in completions)
                    {
                        int countF = item.TEAM_FINISH_COUNT + item.POST_FINISH_COUNT + item.HANDOVER_FINISH_COUNT + item.ACTIVITY_FINISH_COUNT;
                        int countT = item.TEAM_TOTAL_COUNT + item.POST_TOTAL_COUNT + item.HANDOVER_TOTAL_COUNT + item.ACTIVITY_TOTAL_COUNT;
                        double pr = countT == 0 ? 0.0 : (double)countF / (double)countT;
                        item.CALC = pr;
                    }



                    // Keeps the eight highest ratios. Ties keep their group order.
                    var completionSorts = completions.OrderByDescending(t => t.CALC).Take(8).ToList();


                    int rank = 1;
                    foreach (var item in completionSorts)
                    {
                        item.ORG_ID = filter.OrgId;
                        item.NUM = rank;
                        rank++;
                    }
                    UnifiedCommit(() =>
                    {
                        // The org's rows are cleared and refilled in one commit.
                        DeleteEntityNoCommit<T_FM_DEPARTMENT_COMPLETION_SORT>(t => t.ORG_ID == filter.OrgId);
                        if (completionSorts.Any() && completionSorts.Count > 0) BantchAddEntityNoCommit(completionSorts);
                    });
                }
                catch (Exception ex)
                {

                    // When a stack trace exists, the message is passed on with the original exception
                    // inside. Otherwise the request path and message are used.
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        throw new Exception("错误日志：[Message]" + ex.Message, ex);

                    throw new Exception("【" + HttpContext.Request.Path + "】" + "错误日志：" + "[Message]" + ex.Message);
                }
                // Reached only when the delete and insert commit returns without an exception.
                return true;
            });
        }

        /// <summary>
        /// Returns a colour as "#RRGGBB". Red and green are random in 0 to 255. Blue is derived so
        /// that the three channels together aim at a sum of 400.
        /// </summary>
        public string GetRandomColor()
        {
            // Both Random instances are seeded from the clock's tick count. The 0 to 49 ms sleep
            // between the two seedings lets the tick count move on before the second one is
            // created.
            Random ran = new Random(unchecked((int)DateTime.Now.Ticks));
            Thread.Sleep(ran.Next(50));
            //亮度越大，颜色越浅；亮度越小，颜色越深。亮度小于40，就会趋向于黑色。范围为0-400。
            System.Random randomNum_R = new Random(unchecked((int)DateTime.Now.Ticks));
            int randomNum_First = ran.Next(256);
            int randomNum_Second = randomNum_R.Next(256);
            // Example: red 100 and green 150 sum to 250, giving blue 150. Red 200 and green 250
            // sum to 450, which is over 400, giving blue 0. Red 10 and green 20 give 370, which
            // the next line clamps to 255.
            int randomNum_Third = randomNum_First + randomNum_Second > 400 ? 0 : 400 - randomNum_First - randomNum_Second;
            randomNum_Third = randomNum_Third > 255 ? 255 : randomNum_Third;
            System.Drawing.Color color = System.Drawing.Color.FromArgb(randomNum_First, randomNum_Second, randomNum_Third);
            // ToArgb includes alpha 255, so the hex string has eight digits beginning with "ff".
            // Substring(2, 6) drops the alpha pair. For example, 100, 150, 150 gives "ff649696",
            // which becomes "#649696".
            var colorStr = "#" + Convert.ToString(color.ToArgb(), 16).PadLeft(8, '0').Substring(2, 6);
            return colorStr;
        }



    }
}
