/*
 * Adds three POST actions to the BI analysis controller that repair stored data in bulk. AddTask
 * copies selected notification task rows from a fixed time window into BI notification task rows.
 * It fills the department levels from the assigned user's department and a module name from the
 * form-code prefix. DeleteNoUserPerson removes job-event and tech-disclosure person rows that have
 * no user. DeleteRepeatRecord finds job-event records duplicated per operation step and creation
 * time, keeps one per group, and deletes the rest along with their detail, person, flow, measure
 * and notification task rows. Each action reads everything first and then issues its writes inside
 * a single UnifiedCommit callback.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Services;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 首页BI
    /// </summary>
    public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
    {
        /// <summary>
        /// 添加通知任务
        /// </summary>
        [HttpPost, Route("add")]
        public ModifyResult AddTask([FromBody] KeywordPageFilter pageFilter)
        {
            // Fixed lower and upper bounds for CREATE_TIME; the query below compares against both
            // inclusively.
            var year = DateTime.Parse("2022-01-01");
            var yearEnd = DateTime.Parse("2022-12-31");
            // Only rows flagged IS_DELETED whose template number contains "TASK" are taken,
            // further narrowed by whatever pageFilter applies inside GetEntities.
            var taskInfos = GetEntities<T_FM_NOTIFICATION_TASK>(m => m.IS_DELETED == true && m.NOTICE_TEMPLATE_NO.Contains("TASK") && m.CREATE_TIME >= year && m.CREATE_TIME <= yearEnd, pageFilter);
            // Any source record with at least one changed task (IS_CHANGE == 1) is collected so
            // that all of its tasks can be excluded.
            var dataIds = taskInfos.Where(m => m.IS_CHANGE == 1).Select(m => m.SOURCE_DATA_ID).ToList();
            // Example: tasks A and B share source X and A has IS_CHANGE 1, while C has source Y; X
            // is in dataIds, so A and B are dropped and only C is kept. Titles containing the
            // given text and the two listed form codes are also skipped.
            var sendTaskInfos = taskInfos.Where(t => !dataIds.Contains(t.SOURCE_DATA_ID) && !t.NOTICE_TITLE.Contains("审核") && t.SOURCE_FORMCODE != "PF135" && t.SOURCE_FORMCODE != "PF119").ToList();
            if (sendTaskInfos != null && sendTaskInfos.Any())
            {
                var userIds = sendTaskInfos.Select(m => m.USER_ID).Distinct().ToList();
                // Users and then their departments are each loaded in one batch, so the per-task
                // loop below only does in-memory lookups.
                var userInfos = _userService.BantchGetEntities<T_FM_USER>(userIds, pageFilter.OrgId);
                var departmentIds = userInfos.Select(m => m.DEPARTMENT_ID).Distinct().ToList();
                // Nav_Parent is requested so that a team-level department can reach its
                // grandparent for DEPT_DEPARTMENT_ID.
                var departmentInfos = _userService.BantchGetEntities<T_FM_DEPARTMENT>(departmentIds, pageFilter.OrgId, "Nav_Parent");
                var addTaskInfos = new List<T_BI_NOTIFICATION_TASK>();
                // Builds one BI row per kept task, in the same order as sendTaskInfos.
                sendTaskInfos.ForEach(t =>
                {
                    var task = new T_BI_NOTIFICATION_TASK();
                    task.ORG_ID = pageFilter.OrgId;                     
                    task.SOURCE_DATA_ID = t.SOURCE_DATA_ID;                    
                    task.CREATE_USER_ID = t.CREATER_ID;                    
                    task.NOTICE_STATUS = t.NOTICE_STATUS;                    
                    task.NOTICE_TITLE = t.NOTICE_TITLE;                    
                    task.SOURCE_FORMCODE = t.SOURCE_FORMCODE;                    
                    task.CREATE_DATE = t.CREATE_TIME;                     
                    // If the user or their department is not found, the department fields stay
                    // unset but the task is still added.
                    var user = userInfos.FirstOrDefault(m => m.ID == t.USER_ID);
                    if (user != null)
                    {
                        var department = departmentInfos.FirstOrDefault(m => m.ID == user.DEPARTMENT_ID);
                        if (department != null)
                        {
                            task.DEPARTMENT_ID = department.ID;
                            // Fills the hierarchy upward from the department's own level. A 班组
                            // sets class, takes shop from its parent and dept from its parent's
                            // parent. A 车间 sets shop and takes dept from its parent. A 部门 sets
                            // only dept. Any other type sets only DEPARTMENT_ID.
                            if (department.DEPARTMENT_TYPE == (int)FMDepartmentType.班组)
                            {
                                task.CLASS_DEPARTMENT_ID = department.ID;
                                task.SHOP_DEPARTMENT_ID = department.PARENT_ID;
                                // The null-conditional leaves DEPT_DEPARTMENT_ID null when the
                                // parent was not loaded.
                                task.DEPT_DEPARTMENT_ID = department.Nav_Parent?.PARENT_ID;
                            }
                            else if (department.DEPARTMENT_TYPE == (int)FMDepartmentType.车间)
                            {
                                task.SHOP_DEPARTMENT_ID = department.ID;
                                task.DEPT_DEPARTMENT_ID = department.PARENT_ID;
                            }
                            else if (department.DEPARTMENT_TYPE == (int)FMDepartmentType.部门)
                            {
                                task.DEPT_DEPARTMENT_ID = department.ID;
                            }
                        }
                    }
                    // Each check tests a two-letter prefix in all upper or all lower case. Because
                    // the prefixes differ, at most one branch matches. A mixed-case code such as
                    // "Hm", or an unlisted prefix, leaves MOUDLE_NAME unset.
                    if (t.SOURCE_FORMCODE.StartsWith("HM") || t.SOURCE_FORMCODE.StartsWith("hm"))
                    {
                        task.MOUDLE_NAME = "风险管理";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("FO") || t.SOURCE_FORMCODE.StartsWith("fo"))
                    {
                        task.MOUDLE_NAME = "作业现场管理";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("BS") || t.SOURCE_FORMCODE.StartsWith("bs"))
                    {
                        task.MOUDLE_NAME = "安全检查";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("LR") || t.SOURCE_FORMCODE.StartsWith("lr"))
                    {
                        task.MOUDLE_NAME = "法律法规与其他要求";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("SE") || t.SOURCE_FORMCODE.StartsWith("se"))
                    {
                        task.MOUDLE_NAME = "安全教育培训";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("PT") || t.SOURCE_FORMCODE.StartsWith("pt"))
                    {
                        task.MOUDLE_NAME = "方针与目标管理";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("PE") || t.SOURCE_FORMCODE.StartsWith("pe"))
                    {
                        task.MOUDLE_NAME = "绩效测量与评价";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("PR") || t.SOURCE_FORMCODE.StartsWith("pr"))
                    {
                        task.MOUDLE_NAME = "生产工艺管理";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("AE") || t.SOURCE_FORMCODE.StartsWith("ae"))
                    {
                        task.MOUDLE_NAME = "事故事件";
                    }   
                    if (t.SOURCE_FORMCODE.StartsWith("OG") || t.SOURCE_FORMCODE.StartsWith("og"))
                    {
                        task.MOUDLE_NAME = "安全生产组织保障";
                    }                    
                    if (t.SOURCE_FORMCODE.StartsWith("TI") || t.SOURCE_FORMCODE.StartsWith("ti"))
                    {
                        task.MOUDLE_NAME = "安全投入、科技与工伤";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("OH") || t.SOURCE_FORMCODE.StartsWith("oh"))
                    {
                        task.MOUDLE_NAME = "职业卫生";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("CM") || t.SOURCE_FORMCODE.StartsWith("cm"))
                    {
                        task.MOUDLE_NAME = "应急管理";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("DM") || t.SOURCE_FORMCODE.StartsWith("dm"))
                    {
                        task.MOUDLE_NAME = "机电安全管理";
                    }
                    // SC codes are split by table name: a TABLE_NAME starting with T_SC_MT gets
                    // one module name, and any other or null TABLE_NAME gets the other.
                    if (t.SOURCE_FORMCODE.StartsWith("SC") || t.SOURCE_FORMCODE.StartsWith("sc"))
                    {
                        if(t.TABLE_NAME != null && t.TABLE_NAME.StartsWith("T_SC_MT"))
                            task.MOUDLE_NAME = "会议管理";
                        else
                            task.MOUDLE_NAME = "标准化创建";
                    }
                    addTaskInfos.Add(task);
                });
                // The batch add is queued without its own commit inside UnifiedCommit. When
                // sendTaskInfos is empty, the whole write is skipped and the action still returns
                // success.
                UnifiedCommit(() =>
                {
                    if (addTaskInfos != null && addTaskInfos.Any())
                        _entityService.BantchAddEntityNoCommit(addTaskInfos);
                });
            }
            return ModifyResult.Success();
        }

        /// <summary>
        /// 删除无用户的人员记录
        /// </summary>
        [HttpPost, Route("deleteNoUserPerson")]
        public JsonActionResult<bool> DeleteNoUserPerson([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeExecute<bool>(() =>
            {
                // Both ID lists are read before the commit callback runs, each limited to the
                // filter's organisation and to rows whose USER_ID is null.
                var personIds = GetEntities<T_FO_JOB_EVENT_PERSON>(t => t.USER_ID == null, new BaseFilter(pageFilter.OrgId)).Select(m => m.ID).ToList();
                var tpersonIds = GetEntities<T_FO_TECH_DISCLOSURE_PERSON>(t => t.USER_ID == null, new BaseFilter(pageFilter.OrgId)).Select(m => m.ID).ToList();

                // Each table is deleted only when it has matching IDs, and both deletions run
                // inside the same UnifiedCommit callback.
                UnifiedCommit(() =>
                {
                    if (personIds != null && personIds.Any())
                    {
                        BantchDeleteEntityNoCommit<T_FO_JOB_EVENT_PERSON>(personIds);                        
                    }
                    if (tpersonIds != null && tpersonIds.Any())
                    {
                        BantchDeleteEntityNoCommit<T_FO_TECH_DISCLOSURE_PERSON>(tpersonIds);
                    }
                });
                return true;
            });
        }

        /// <summary>
        /// 删除重复的作业记录
        /// </summary>
        [HttpPost, Route("deleteRepeatRecord")]
        public JsonActionResult<bool> DeleteRepeatRecord([FromBody] KeywordFilter filter)
        {
            return SafeExecute<bool>(() =>
            {
                var time = DateTime.Parse("2022-12-01 08:46:10.0000000");
                // Candidate steps are those whose NAME contains the given text, minus two fixed
                // step IDs whose records are never considered here.
                var stepIds = GetEntities<T_HM_OPERATION_STEP>(t => t.NAME.Contains("食堂") && t.ID != Guid.Parse("5E7C0BC3-F7DB-4452-BB13-BD4D4BB0900A") && t.ID != Guid.Parse("AC2BAD62-77C5-4366-B2DB-0B2633979978"), new BaseFilter(filter.OrgId)).Select(m => m.ID).ToList();
                // Records are limited to those created at or after the fixed cutoff and linked to
                // one of the candidate steps; records with no step are excluded.
                var records = GetEntities<T_FO_JOB_EVENT_RECORD>(t => t.CREATE_TIME >= time && t.OPERATION_STEP_ID != null && stepIds.Contains((Guid)t.OPERATION_STEP_ID), new BaseFilter(filter.OrgId)).ToList();
                // Records with the same step and the same CREATE_TIME count as duplicates, and in
                // each group the one with the earliest MODIFY_TIME is kept. Example: three records
                // for one step created at the same instant and modified at 9:00, 9:05 and 9:10
                // keep the 9:00 record and mark the other two.
                var result = records.GroupBy(t => new { t.OPERATION_STEP_ID, t.CREATE_TIME }).Select(m => m.OrderBy(a => a.MODIFY_TIME).FirstOrDefault()).ToList();

                var ids = result.Select(t => t.ID).ToList();
                // Every record not kept becomes a delete target; a group of one contributes
                // nothing here.
                var deleteIds = records.Where(m => !ids.Contains(m.ID)).Select(t => t.ID).ToList();
                // Dependent rows are looked up by record ID before any deletion runs. With an
                // empty deleteIds these queries match nothing.
                var detailIds = GetEntities<T_FO_JOB_EVENT_DETAIL>(t => deleteIds.Contains(t.JOB_EVENT_RECORD_ID), new BaseFilter(filter.OrgId)).Select(m => m.ID).ToList();
                var personIds = GetEntities<T_FO_JOB_EVENT_PERSON>(t => deleteIds.Contains(t.JOB_EVENT_RECORD_ID), new BaseFilter(filter.OrgId)).Select(m => m.ID).ToList();
                var flowIds = GetEntities<T_FO_JOB_EVENT_FLOW>(t => deleteIds.Contains(t.JOB_EVENT_RECORD_ID), new BaseFilter(filter.OrgId)).Select(m => m.ID).ToList();
                var meaIds = GetEntities<T_FO_JOB_EVENT_MEASURE>(t => deleteIds.Contains(t.JOB_EVENT_RECORD_ID), new BaseFilter(filter.OrgId)).Select(m => m.ID).ToList();
                // Notification tasks are matched through SOURCE_DATA_ID, which links them to the
                // records being removed.
                var taskIds = GetEntities<T_FM_NOTIFICATION_TASK>(t => deleteIds.Contains((Guid)t.SOURCE_DATA_ID), new BaseFilter(filter.OrgId)).Select(m => m.ID).ToList();

                // Records and all dependent rows are deleted in one UnifiedCommit callback, and
                // each table is touched only when it has IDs.
                UnifiedCommit(() =>
                {
                    if (deleteIds != null && deleteIds.Any())
                        BantchDeleteEntityNoCommit<T_FO_JOB_EVENT_RECORD>(deleteIds);
                    if (detailIds != null && detailIds.Any())
                        BantchDeleteEntityNoCommit<T_FO_JOB_EVENT_DETAIL>(detailIds);
                    if (personIds != null && personIds.Any())
                        BantchDeleteEntityNoCommit<T_FO_JOB_EVENT_PERSON>(personIds);
                    if (flowIds != null && flowIds.Any())
                        BantchDeleteEntityNoCommit<T_FO_JOB_EVENT_FLOW>(flowIds);
                    if (meaIds != null && meaIds.Any())
                        BantchDeleteEntityNoCommit<T_FO_JOB_EVENT_MEASURE>(meaIds);
                    if (taskIds != null && taskIds.Any())
                        BantchDeleteEntityNoCommit<T_FM_NOTIFICATION_TASK>(taskIds);
                });
                return true;
            });
        }
    }
}
