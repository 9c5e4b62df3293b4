/*
 * Rebuilds per-organization dashboard summary tables. Each endpoint reads source records, counts
 * them per department, ranks the departments, and then, in one unified commit, deletes the
 * organization's existing rows and batch-inserts the new ones. UpdateRiskDeal tallies risk
 * submission contents into hidden-danger rectification rows. The two work-ticket endpoints tally
 * notification tasks linked to crucial license jobs into work-ticket completion rows, and differ
 * only in the filter they pass to their reads. BITask calls getRiskType and then
 * PlanFinishPrecent, and every endpoint rethrows failures with a wrapped message inside
 * SafeExecute.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.Utility;
using NORNEZA.Infrastructure.Core;
using System.Linq.Expressions;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 风控大屏Controller
    /// </summary>
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        [HttpPost]
        [Route("UpdateRiskDeal")]
        /// <summary>
        /// 生成查风险问题处理情况数据（每日1点执行）
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public JsonActionResult<bool> UpdateRiskDeal([FromBody] NORNEZA.Infrastructure.Core.KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                try
                {
                    // Base set for TOTAL_COUNT: contents not sent back (ISBACK false) that have a
                    // state and a linked department, projected to department id, department name
                    // and content id.
                    var riskContents = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.ISBACK != null && e.ISBACK == false && e.RiskContentState != null && e.Nav_Department != null, null, "Nav_Department").Select(e => new RiskInfo() { DEPARTMENT_ID = (Guid)e.DEPARTMENT_ID, DEPARTMENT_NAME = e.Nav_Department.NAME, ContentID = e.ID }).ToList();

                    // Contents in state 60 or 80 whose CHECKDATE is on or before LastDateUser;
                    // these feed FINISH_COUNT, which later drives the ranking.
                    var overFinishRisks = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.CHECKDATE != null && e.LastDateUser != null && e.CHECKDATE <= e.LastDateUser && e.ISBACK != null && e.ISBACK == false && e.RiskContentState != null && (e.RiskContentState == 60 || e.RiskContentState == 80) && e.Nav_Department != null, null, "Nav_Department").Select(e => new RiskInfo() { DEPARTMENT_ID = (Guid)e.DEPARTMENT_ID, DEPARTMENT_NAME = e.Nav_Department.NAME, ContentID = e.ID }).ToList();

                    // Same states as the previous query but with CHECKDATE after LastDateUser, so
                    // each content lands in exactly one of these two sets; these feed
                    // OVER_FINISH_COUNT.
                    var overTimeCoplete = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.CHECKDATE != null && e.LastDateUser != null && e.CHECKDATE > e.LastDateUser && e.ISBACK != null && e.ISBACK == false && e.RiskContentState != null && (e.RiskContentState == 60 || e.RiskContentState == 80) && e.Nav_Department != null, null, "Nav_Department").Select(e => new RiskInfo() { DEPARTMENT_ID = (Guid)e.DEPARTMENT_ID, DEPARTMENT_NAME = e.Nav_Department.NAME, ContentID = e.ID }).ToList();

                    // Pending contents for WAITTING_COUNT. Unlike riskContents, this query also
                    // accepts a null state, so a department's waiting count can include contents
                    // that its total does not.
                    var needCoplete = GetEntities<T_BS_RISK_SUBMIT_CONTENT>(e => e.ISBACK != null && e.ISBACK == false && (e.RiskContentState == null || (e.RiskContentState != 60 && e.RiskContentState != 80)) && e.Nav_Department != null, null, "Nav_Department").Select(e => new RiskInfo() { DEPARTMENT_ID = (Guid)e.DEPARTMENT_ID, DEPARTMENT_NAME = e.Nav_Department.NAME, ContentID = e.ID }).ToList();

                    var deptList = new List<RiskInfo>();
                    // Departments are taken only from riskContents, so a department whose contents
                    // all have a null state gets no row. If nothing matches, the loop is skipped
                    // and the commit below only deletes.
                    if (riskContents != null && riskContents.Count > 0)
                    {
                        deptList = riskContents.Distinct(e => e.DEPARTMENT_ID).ToList();
                    }
                    List<T_FM_HIDDEN_DANGER_RECTIFICATION> listResult = new List<T_FM_HIDDEN_DANGER_RECTIFICATION>();
                    for (int i = 0; i < deptList.Count; i++)
                    {
                        T_FM_HIDDEN_DANGER_RECTIFICATION model = new T_FM_HIDDEN_DANGER_RECTIFICATION();
                        model.ID = Guid.NewGuid();
                        model.TEAM_ID = deptList[i].DEPARTMENT_ID;
                        model.TEAM_NAME = deptList[i].DEPARTMENT_NAME;
                        model.NUM = 0;
                        // Each count filters the full list again by department id, so every
                        // department costs one scan of each of the four lists.
                        model.TOTAL_COUNT = riskContents.FindAll(e => e.DEPARTMENT_ID == model.TEAM_ID).Count();
                        model.FINISH_COUNT = overFinishRisks.FindAll(e => e.DEPARTMENT_ID == model.TEAM_ID).Count();
                        model.OVER_FINISH_COUNT = overTimeCoplete.FindAll(e => e.DEPARTMENT_ID == model.TEAM_ID).Count();
                        model.WAITTING_COUNT = needCoplete.FindAll(e => e.DEPARTMENT_ID == model.TEAM_ID).Count();
                        // Rows are stamped with the caller's organization, which is also the key
                        // the delete below uses to replace them.
                        model.ORG_ID = filter.GetOrgId();
                        listResult.Add(model);
                    }
                    //排序
                    foreach (var item in listResult)
                    {
                        // Competition ranking: rank is 1 plus the number of departments with
                        // strictly more finished items. For finish counts 5, 3, 3 and 1 the ranks
                        // are 1, 2, 2 and 4.
                        int num = listResult.FindAll(e => e.FINISH_COUNT > item.FINISH_COUNT).Count();
                        item.NUM = num + 1;
                    }
                    // Only two rows are kept. With counts 5, 3 and 3, OrderBy is stable, so the
                    // first rank-2 department in list order is kept and the other is dropped.
                    listResult = listResult.OrderBy(e => e.NUM).Take(2).ToList();
                    UnifiedCommit(() =>
                    {
                        // The delete and the insert share one commit, so the organization's
                        // previous rows are replaced as a whole rather than added to.
                        DeleteEntityNoCommit<T_FM_HIDDEN_DANGER_RECTIFICATION>(t => t.ORG_ID == filter.GetOrgId());
                        if (listResult.Any() && listResult.Count > 0)
                            BantchAddEntityNoCommit(listResult);
                    });
                }
                catch (Exception ex)
                {
                    // When the caught exception has a stack trace, it is kept as the inner
                    // exception. Otherwise the new message carries the request path and no inner
                    // exception.
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        throw new Exception("错误日志：[Message]" + ex.Message, ex);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message);
                }
                return true;
            });
        }

        /// <summary>
        /// Builds a top-ten work-ticket completion table. All three reads are scoped by a new
        /// BaseFilter made from the organization id rather than by the incoming filter.
        /// </summary>
        [HttpPost]
        [Route("CreateWorkTiketCompletion")]
        public JsonActionResult<bool> CreateWorkTiketCompletion([FromBody] NORNEZA.Infrastructure.Core.KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                try
                {
                    List<T_FM_WORK_TICKET_COMPLETION> completions = new List<T_FM_WORK_TICKET_COMPLETION>();

                    // Every crucial license job in the organization; only the ids are needed to
                    // match notification tasks.
                    var jobIds = GetEntities<T_FO_CRUCIAL_LICENSE_JOB>(i => true, new BaseFilter(filter.GetOrgId())).Select(t => t.ID).ToList();

                    // Notification tasks whose SOURCE_DATA_ID is one of those job ids, reduced to
                    // status and user so that department can be resolved through the user.
                    var datas = GetEntities<T_FM_NOTIFICATION_TASK>(t => jobIds.Contains((Guid)t.SOURCE_DATA_ID), new BaseFilter(filter.GetOrgId())).Select(m => new { NOTICE_STATUS = m.NOTICE_STATUS, USER_ID = m.USER_ID }).ToList();

                    var userIds = datas.Select(t => t.USER_ID).Distinct().ToList();

                    // Only users with ENABLE_STATUS 0 are loaded, along with their department
                    // name.
                    var users = GetEntities<T_FM_USER>(t => userIds.Contains(t.ID) && t.ENABLE_STATUS == 0, new BaseFilter(filter.GetOrgId()), "Nav_Department").Select(t => new
                    {
                        ID = t.ID,
                        DEPARTMENT_ID = t.DEPARTMENT_ID,
                        NAME = t.Nav_Department.NAME
                    }).ToList();


                    // Inner join: a task whose user is not in the loaded set is dropped, and each
                    // remaining task becomes one row tagged with its user's department.
                    var deptValue = datas.Join(users, a => a.USER_ID, b => b.ID, (a, b) => new
                    {
                        TeamId = b.DEPARTMENT_ID,
                        TeamName = b.NAME,
                        NoticeStatus = a.NOTICE_STATUS
                    });

                    // Status 1 counts as finished, 2 as overdue-finished and 0 as waiting, while
                    // other values count only in the total. Groups are ordered by finished plus
                    // overdue, so A with 4+1=5 ranks above B with 2+2=4, and ten at most are kept.
                    var value = deptValue.GroupBy(m => new { TeamId = m.TeamId, TeamName = m.TeamName }).Select(group => new
                    {
                        Key = group.Key,
                        totalCount = group.Count(),
                        finishCount = group.Count(i => i.NoticeStatus == 1),
                        overFinishCount = group.Count(i => i.NoticeStatus == 2),
                        waitingCount = group.Count(i => i.NoticeStatus == 0)
                    }).OrderByDescending(t => t.finishCount + t.overFinishCount).Take(10).ToList();

                    // Unlike UpdateRiskDeal's shared ranks, NUM runs 1, 2, 3 in sorted order, so
                    // tied departments still get distinct numbers.
                    int num = 1;
                    foreach (var item in value)
                    {
                        T_FM_WORK_TICKET_COMPLETION model = new T_FM_WORK_TICKET_COMPLETION();
                        model.TEAM_ID = item.Key.TeamId;
                        model.TEAM_NAME = item.Key.TeamName;
                        model.TOTAL_COUNT = item.totalCount;
                        model.FINISH_COUNT = item.finishCount;
                        model.OVER_FINISH_COUNT = item.overFinishCount;
                        model.WAITTING_COUNT = item.waitingCount;
                        model.ORG_ID = filter.GetOrgId();
                        model.NUM = num;
                        completions.Add(model);
                        num++;

                    }

                    UnifiedCommit(() =>
                    {
                        // Replaces this organization's completion rows in a single commit. If no
                        // groups were produced, the rows are simply cleared.
                        DeleteEntityNoCommit<T_FM_WORK_TICKET_COMPLETION>(t => t.ORG_ID == filter.GetOrgId());
                        if (completions.Any() && completions.Count > 0)
                            BantchAddEntityNoCommit(completions);
                    });
                }
                catch (Exception ex)
                {
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        throw new Exception("错误日志：[Message]" + ex.Message, ex);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message);
                }
                return true;
            });
        }


        /// <summary>
        /// Same pipeline as CreateWorkTiketCompletion, except that the incoming filter itself is
        /// passed to every read.
        /// </summary>
        [HttpPost]
        [Route("CreateWorkTiketCompletionNew")]
        /// <summary>
        /// 先按部门排序，然后按顺序分配序号
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public JsonActionResult<bool> CreateWorkTiketCompletionNew([FromBody] NORNEZA.Infrastructure.Core.KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                try
                {
                    List<T_FM_WORK_TICKET_COMPLETION> completions = new List<T_FM_WORK_TICKET_COMPLETION>();
                    // Reads here use the request's filter directly, so whatever conditions it
                    // carries apply to the jobs, tasks and users alike.
                    var jobIds = GetEntities<T_FO_CRUCIAL_LICENSE_JOB>(i => true, filter).Select(t => t.ID).ToList();

                    var datas = GetEntities<T_FM_NOTIFICATION_TASK>(t => jobIds.Contains((Guid)t.SOURCE_DATA_ID), filter).Select(m => new { NOTICE_STATUS = m.NOTICE_STATUS, USER_ID = m.USER_ID }).ToList();

                    var userIds = datas.Select(t => t.USER_ID).Distinct().ToList();

                    var users = GetEntities<T_FM_USER>(t => userIds.Contains(t.ID) && t.ENABLE_STATUS == 0, filter, "Nav_Department").Select(t => new
                    {
                        ID = t.ID,
                        DEPARTMENT_ID = t.DEPARTMENT_ID,
                        NAME = t.Nav_Department.NAME
                    }).ToList();


                    var deptValue = datas.Join(users, a => a.USER_ID, b => b.ID, (a, b) => new
                    {
                        TeamId = b.DEPARTMENT_ID,
                        TeamName = b.NAME,
                        NoticeStatus = a.NOTICE_STATUS
                    });

                    var value = deptValue.GroupBy(m => new { TeamId = m.TeamId, TeamName = m.TeamName }).Select(group => new
                    {
                        Key = group.Key,
                        totalCount = group.Count(),
                        finishCount = group.Count(i => i.NoticeStatus == 1),
                        overFinishCount = group.Count(i => i.NoticeStatus == 2),
                        waitingCount = group.Count(i => i.NoticeStatus == 0)
                    }).OrderByDescending(t => t.finishCount + t.overFinishCount).Take(10).ToList();

                    int num = 1;
                    foreach (var item in value)
                    {
                        T_FM_WORK_TICKET_COMPLETION model = new T_FM_WORK_TICKET_COMPLETION();
                        model.TEAM_ID = item.Key.TeamId;
                        model.TEAM_NAME = item.Key.TeamName;
                        model.TOTAL_COUNT = item.totalCount;
                        model.FINISH_COUNT = item.finishCount;
                        model.OVER_FINISH_COUNT = item.overFinishCount;
                        model.WAITTING_COUNT = item.waitingCount;
                        model.ORG_ID = filter.GetOrgId();
                        model.NUM = num;
                        completions.Add(model);
                        num++;

                    }

                    UnifiedCommit(() =>
                    {
                        // Deletion is still keyed only on filter.GetOrgId(), so all of the
                        // organization's completion rows are replaced even when the reads were
                        // narrowed by the filter.
                        DeleteEntityNoCommit<T_FM_WORK_TICKET_COMPLETION>(t => t.ORG_ID == filter.GetOrgId());
                        if (completions.Any() && completions.Count > 0)
                            BantchAddEntityNoCommit(completions);
                    });
                }
                catch (Exception ex)
                {
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        throw new Exception("错误日志：[Message]" + ex.Message, ex);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message);
                }
                return true;
            });
        }


        /// <summary>
        /// Runs two tasks in a fixed order. If getRiskType throws, PlanFinishPrecent is not reached
        /// and the caller gets the wrapped exception.
        /// </summary>
        [HttpPost]
        [Route("BITask")]
        public JsonActionResult<bool> BITask([FromBody] NORNEZA.Infrastructure.Core.KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                try
                {
                    getRiskType(filter);

                    PlanFinishPrecent(filter);
                }
                catch (Exception ex)
                {
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                        throw new Exception("错误日志：[Message]" + ex.Message, ex);
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message);
                }
                // True is returned only after both calls finish without throwing.
                return true;
            });
        }
    }
}
