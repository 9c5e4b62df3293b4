/*
 * Builds per-team completion statistics for four kinds of duty forms and stores them as the
 * organisation's T_FM_DEPARTMENT_COMPLETION rows. The time window starts three months back unless
 * a time-set row overrides it. Departments and teams are loaded once and shared by all four
 * sections, which resolve each team to its shop department and the department above that. Each
 * section queries its own form table, groups the records by team and counts them by status. It
 * then appends one summary row per group to a shared list, and that list replaces the
 * organisation's stored rows in a single commit.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.SC.PT;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        #region 生产值班-班组完成率统计

        /// <summary>
        /// 生产值班-班组完成率统计
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("DepartmentCompletionStatistics")]
        public bool DepartmentCompletionStatistics([FromBody] KeywordFilter filter)
        {
            try
            {
                // Collects the rows from all four sections; nothing is written until every section
                // has added to it.
                var completions = new List<T_FM_DEPARTMENT_COMPLETION>();
                var baseFilter = new BaseFilter(filter.GetOrgId());
                // Default window start. A time-set row with SET_TYPE 85 and ENABLE_STATUS 0
                // replaces it with that row's RUNSETTIME.
                var startTime = DateTime.Now.AddMonths(-3);
                var setTime = GetEntity<T_PT_TIME_SET>(t => t.SET_TYPE == 85 && t.ENABLE_STATUS == 0);
                if (setTime != null)
                    startTime = setTime.RUNSETTIME.Value;

                // SelectField is reassigned before each query, so each call loads only the fields
                // listed here. Including Nav_Parent.Nav_Parent makes the grandparent department's
                // name available when the summary rows are mapped.
                baseFilter.SelectField = new string[] { "ID", "NAME", "Nav_Parent.NAME", "Nav_Parent.Nav_Parent", "PARENT_ID" };
                var deparList = GetEntities<T_FM_DEPARTMENT>(t => !t.IS_DELETED, baseFilter);

                baseFilter.SelectField = new string[] { "ID", "DEPARTMENT_ID" };
                // Used only to map a team ID to its DEPARTMENT_ID. The department placed on each
                // summary row comes from this list, not from the form record.
                var teamList = GetEntities<T_FM_TEAM>(t => !t.IS_DELETED, baseFilter);

                #region 班前会议-按班组+部门分组统计
                baseFilter.SelectField = new string[] { "TEAM_ID", "Nav_Team.NAME", "PRE_MEETING_STATUS", "DEPARTMENT_ID", "OVERTIME" };
                // Keeps records created inside the window that have a team and a department and
                // whose team is not deleted.
                var preList = GetEntities<T_FO_PRE_SHIFT_MEETING_RECORD>(i => i.CREATE_TIME >= startTime && i.TEAM_ID != null
                && i.Nav_Team.IS_DELETED == false && i.DEPARTMENT_ID != null, baseFilter).ToList();
                // One group per team, team name and record department. waitingCount and
                // finishCount always add up to totalCount. onTimeCount and overTimeCount split
                // finished records by OVERTIME, so a completed record with any other OVERTIME
                // value counts in finishCount only. Example: 5 records, 3 COMPLETE with OVERTIME
                // NO, YES, NO, and 2 pending give total 5, waiting 2, finish 3, on time 2,
                // overtime 1.
                var totalList = preList.GroupBy(m => new { m.TEAM_ID, m.Nav_Team.NAME, m.DEPARTMENT_ID })
                       .Select(group => new
                       {
                           group.Key,
                           totalCount = group.Count(),
                           waitingCount = group.Count(i => i.PRE_MEETING_STATUS != FOPreMeetingStatusEnum.COMPLETE),
                           finishCount = group.Count(i => i.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.COMPLETE),
                           onTimeCount = group.Count(i => i.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.COMPLETE && i.OVERTIME == FOISOVERTIME.NO),
                           overTimeCount = group.Count(i => i.PRE_MEETING_STATUS == FOPreMeetingStatusEnum.COMPLETE && i.OVERTIME == FOISOVERTIME.YES)
                       }).ToList();
                foreach (var item in totalList)
                {
                    // If the team is not in the non-deleted team list, deparId is null and every
                    // department field on the row stays null.
                    var deparId = teamList.FirstOrDefault(t => t.ID == item.Key.TEAM_ID)?.DEPARTMENT_ID;
                    var deparModel = deparList.FirstOrDefault(t => t.ID == deparId);
                    // Walks up the hierarchy from the team's department. If team T sits in
                    // department D, whose parent is S and whose grandparent is P, then
                    // SHOP_DEPARTMENT_ID is S (D.PARENT_ID), SHOP_DEPARTMENT_NAME is S's name,
                    // DEPARTMENT_ID is P (S.PARENT_ID) and DEPARTMENT_NAME is P's name.
                    T_FM_DEPARTMENT_COMPLETION model = new T_FM_DEPARTMENT_COMPLETION()
                    {
                        DEPARTMENT_ID = deparModel?.Nav_Parent?.PARENT_ID,
                        DEPARTMENT_NAME = deparModel?.Nav_Parent?.Nav_Parent?.NAME,
                        SHOP_DEPARTMENT_ID = deparModel?.PARENT_ID,
                        SHOP_DEPARTMENT_NAME = deparModel?.Nav_Parent?.NAME,
                        TEAM_ID = item.Key.TEAM_ID,
                        TEAM_NAME = item.Key.NAME,
                        TOTAL_COUNT = item.totalCount,
                        WAITTING_COUNT = item.waitingCount,
                        FINISH_COUNT = item.finishCount,
                        ONTIME_COUNT = item.onTimeCount,
                        OVERTIME_COUNT = item.overTimeCount,
                        FORM_NAME = "班前会议",
                        ORG_ID = filter.GetOrgId()
                    };
                    completions.Add(model);
                }
                #endregion

                #region 岗位当班统计
                baseFilter.SelectField = new string[] { "CLASS_TEAM_ID", "Nav_Team.NAME", "SHIFT_STATUS", "DEPARTMENT_ID", "OVERTIME" };
                // Follows the same pattern as the pre-shift meeting section, but the team key is
                // CLASS_TEAM_ID. Only SHIFT_STATUS equal to STATUS1_PASSED counts as finished.
                var currentList = GetEntities<T_FO_CURRENT_CLASS_RECORD>(i => i.CREATE_TIME >= startTime && i.Nav_Team.IS_DELETED == false
                && i.CLASS_TEAM_ID != null && i.DEPARTMENT_ID != null, baseFilter).GroupBy(m => new { m.CLASS_TEAM_ID, m.Nav_Team.NAME, m.DEPARTMENT_ID })
                       .Select(group => new
                       {
                           group.Key,
                           totalCount = group.Count(),
                           waitingCount = group.Count(i => i.SHIFT_STATUS != (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED),
                           finishCount = group.Count(i => i.SHIFT_STATUS == (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED),
                           onTimeCount = group.Count(i => i.SHIFT_STATUS == (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED && i.OVERTIME == FOISOVERTIME.NO),
                           overTimeCount = group.Count(i => i.SHIFT_STATUS == (int)FOCurrentClassRecordStsatusEnum.STATUS1_PASSED && i.OVERTIME == FOISOVERTIME.YES)
                       }).ToList();
                foreach (var item in currentList)
                {
                    // If records for one team carry two different DEPARTMENT_ID values, they
                    // produce two rows. Both rows resolve to the same department here, because the
                    // lookup uses the team ID.
                    var deparId = teamList.FirstOrDefault(t => t.ID == item.Key.CLASS_TEAM_ID)?.DEPARTMENT_ID;
                    var deparModel = deparList.FirstOrDefault(t => t.ID == deparId);
                    T_FM_DEPARTMENT_COMPLETION model = new T_FM_DEPARTMENT_COMPLETION()
                    {
                        DEPARTMENT_ID = deparModel?.Nav_Parent?.PARENT_ID,
                        DEPARTMENT_NAME = deparModel?.Nav_Parent?.Nav_Parent?.NAME,
                        SHOP_DEPARTMENT_ID = deparModel?.PARENT_ID,
                        SHOP_DEPARTMENT_NAME = deparModel?.Nav_Parent?.NAME,
                        TEAM_ID = item.Key.CLASS_TEAM_ID,
                        TEAM_NAME = item.Key.NAME,
                        TOTAL_COUNT = item.totalCount,
                        WAITTING_COUNT = item.waitingCount,
                        FINISH_COUNT = item.finishCount,
                        ONTIME_COUNT = item.onTimeCount,
                        OVERTIME_COUNT = item.overTimeCount,
                        FORM_NAME = "岗位当班",
                        ORG_ID = filter.GetOrgId()
                    };
                    completions.Add(model);
                }
                #endregion

                #region 岗位交接班统计
                baseFilter.SelectField = new string[] { "TEAM_ID", "Nav_Team.NAME", "SHIFT_STATUS", "DEPARTMENT_ID", "OVERTIME" };
                // Shift-handover records count as finished only when SHIFT_STATUS equals
                // STATUS2_PASSED of FOShiftStatusEnum, not the status used by the current-shift
                // section.
                var changeList = GetEntities<T_FO_CHANGE_SHIFT_RECORD>(i => i.CREATE_TIME >= startTime && i.TEAM_ID != null && i.Nav_Team.IS_DELETED == false
                && i.DEPARTMENT_ID != null, baseFilter).GroupBy(m => new { m.TEAM_ID, m.Nav_Team.NAME, m.DEPARTMENT_ID })
                       .Select(group => new
                       {
                           group.Key,
                           totalCount = group.Count(),
                           waitingCount = group.Count(i => i.SHIFT_STATUS != (int)FOShiftStatusEnum.STATUS2_PASSED),
                           finishCount = group.Count(i => i.SHIFT_STATUS == (int)FOShiftStatusEnum.STATUS2_PASSED),
                           onTimeCount = group.Count(i => i.SHIFT_STATUS == (int)FOShiftStatusEnum.STATUS2_PASSED && i.OVERTIME == FOISOVERTIME.NO),
                           overTimeCount = group.Count(i => i.SHIFT_STATUS == (int)FOShiftStatusEnum.STATUS2_PASSED && i.OVERTIME == FOISOVERTIME.YES)
                       }).ToList();
                foreach (var item in changeList)
                {
                    var deparId = teamList.FirstOrDefault(t => t.ID == item.Key.TEAM_ID)?.DEPARTMENT_ID;
                    var deparModel = deparList.FirstOrDefault(t => t.ID == deparId);
                    T_FM_DEPARTMENT_COMPLETION model = new T_FM_DEPARTMENT_COMPLETION()
                    {
                        DEPARTMENT_ID = deparModel?.Nav_Parent?.PARENT_ID,
                        DEPARTMENT_NAME = deparModel?.Nav_Parent?.Nav_Parent?.NAME,
                        SHOP_DEPARTMENT_ID = deparModel?.PARENT_ID,
                        SHOP_DEPARTMENT_NAME = deparModel?.Nav_Parent?.NAME,
                        TEAM_ID = item.Key.TEAM_ID,
                        TEAM_NAME = item.Key.NAME,
                        TOTAL_COUNT = item.totalCount,
                        WAITTING_COUNT = item.waitingCount,
                        FINISH_COUNT = item.finishCount,
                        ONTIME_COUNT = item.onTimeCount,
                        OVERTIME_COUNT = item.overTimeCount,
                        FORM_NAME = "岗位交接班",
                        ORG_ID = filter.GetOrgId()
                    };
                    completions.Add(model);
                }
                #endregion

                #region 班组安全活动记录统计
                baseFilter.SelectField = new string[] { "TEAM_ID", "Nav_Taem.NAME", "TA_STATUS", "Nav_Taem.DEPARTMENT_ID", "OVERTIME" };
                // Team activity records are filtered and grouped by the department read through
                // the Nav_Taem navigation, not a column on the record. An activity counts as
                // finished only when TA_STATUS is End.
                var taList = GetEntities<T_FO_TEAM_ACTIVITY>(i => i.CREATE_TIME >= startTime && i.TEAM_ID != null && i.Nav_Taem.IS_DELETED == false
                && i.Nav_Taem.DEPARTMENT_ID != null, baseFilter).GroupBy(m => new { m.TEAM_ID, m.Nav_Taem.NAME, m.Nav_Taem.DEPARTMENT_ID })
                       .Select(group => new
                       {
                           group.Key,
                           totalCount = group.Count(),
                           waitingCount = group.Count(i => i.TA_STATUS != (int)TeamActivityStatusEnum.End),
                           finishCount = group.Count(i => i.TA_STATUS == (int)TeamActivityStatusEnum.End),
                           onTimeCount = group.Count(i => i.TA_STATUS == (int)TeamActivityStatusEnum.End && i.OVERTIME == FOISOVERTIME.NO),
                           overTimeCount = group.Count(i => i.TA_STATUS == (int)TeamActivityStatusEnum.End && i.OVERTIME == FOISOVERTIME.YES)
                       }).ToList();
                foreach (var item in taList)
                {
                    // The hierarchy is still resolved from teamList by TEAM_ID, the same way the
                    // other three sections do it.
                    var deparId = teamList.FirstOrDefault(t => t.ID == item.Key.TEAM_ID)?.DEPARTMENT_ID;
                    var deparModel = deparList.FirstOrDefault(t => t.ID == deparId);
                    T_FM_DEPARTMENT_COMPLETION model = new T_FM_DEPARTMENT_COMPLETION()
                    {
                        DEPARTMENT_ID = deparModel?.Nav_Parent?.PARENT_ID,
                        DEPARTMENT_NAME = deparModel?.Nav_Parent?.Nav_Parent?.NAME,
                        SHOP_DEPARTMENT_ID = deparModel?.PARENT_ID,
                        SHOP_DEPARTMENT_NAME = deparModel?.Nav_Parent?.NAME,
                        TEAM_ID = item.Key.TEAM_ID,
                        TEAM_NAME = item.Key.NAME,
                        TOTAL_COUNT = item.totalCount,
                        WAITTING_COUNT = item.waitingCount,
                        FINISH_COUNT = item.finishCount,
                        ONTIME_COUNT = item.onTimeCount,
                        OVERTIME_COUNT = item.overTimeCount,
                        FORM_NAME = "班组安全活动记录",
                        ORG_ID = filter.GetOrgId()
                    };
                    completions.Add(model);
                }
                #endregion

                // The delete and the batch insert run inside one unified commit. Any rows this
                // call writes for the organisation appear together with the removal of its
                // previous rows.
                UnifiedCommit(() =>
                {
                    // The organisation's summary rows are replaced on each run. When no records
                    // fall in the window, it ends up with none.
                    DeleteEntityNoCommit<T_FM_DEPARTMENT_COMPLETION>(t => t.ORG_ID == filter.GetOrgId());
                    if (completions.Any() && completions.Count > 0)
                        BantchAddEntityNoCommit(completions);
                });
            }
            catch (Exception ex)
            {
                // Any failure is rethrown rather than returning false. The new exception carries
                // the message and the original exception, and the request path when no stack
                // trace exists.
                if (!string.IsNullOrEmpty(ex.StackTrace))
                    throw new Exception("错误日志：[Message]" + ex.Message, ex);
                // This branch is reached only when the caught exception has no stack trace. The
                // message is prefixed with the request path.
                throw new Exception($"【{this.HttpContext.Request.Path}】错误日志：[Message]" + ex.Message);
            }
            // Reached only when every query and the commit finished without throwing. Failures
            // never return false.
            return true;
        }
        #endregion
    }
}
