/*
 * Copies notification tasks into the BI notification table through one POST action, using either a
 * caller-supplied date range or, by default, everything modified since the start of yesterday. It
 * reads matching T_FM_NOTIFICATION_TASK rows and looks up which of them already have a
 * T_BI_NOTIFICATION_TASK_NEW row by TASK_ID. Tasks with no BI row become new rows, and existing BI
 * rows still at NOTICE_STATUS 0 get their status fields refreshed. Each new row also gets the
 * user's department chain and a module name derived from SOURCE_FORMCODE. Adds and updates are
 * written together at the end, and any failure is rethrown wrapped with its message.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// BI分析
    /// </summary>
    public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
    {
        #region 消息数据封装
        /// <summary>
        /// 将待办消息封装到BI消息表
        /// </summary>
        [HttpPost("EncapsulateData")]
        public bool EncapsulateData([FromBody] KeywordPageFilter pageFilter)
        {
            try
            {
                // The clock is read once, so yesterday is a fixed bound for the whole run. It is
                // midnight at the start of the previous day: a run at any hour of day N gives
                // 00:00 of day N-1.
                var date = DateTime.Now;
                var yesterday = date.AddDays(-1).Date;
                var newTaskInfos = new List<T_FM_NOTIFICATION_TASK>();
                var notificationTaskList = new List<T_BI_NOTIFICATION_TASK_NEW>();
                var addTaskInfos = new List<T_BI_NOTIFICATION_TASK_NEW>();
                var updateTaskInfos = new List<T_BI_NOTIFICATION_TASK_NEW>();
                var userIds = new List<Guid>();

                // The one filter carries the OrgId and is reused for the source, user and
                // department queries. Its SelectField is replaced before each of those queries, so
                // the order of these assignments matters.
                var filter = new BaseFilter(pageFilter.OrgId);
                // A null or empty Parameter1 selects the default window in the else branch. Any
                // other value must be a range in the form "start|end".
                if (!string.IsNullOrEmpty(pageFilter.Parameter1))
                {
                    if (!pageFilter.Parameter1.Contains("|"))
                        throw new Exception("必须传入开始日期和结束日期，以|符号分隔");
                    // Only the first two parts of the split are used, so text after a second pipe
                    // is ignored. "a|" is rejected just below; "|b" passes that check, but the
                    // first DateTime.Parse then throws, and the catch block wraps that exception.
                    var temp = pageFilter.Parameter1.Split("|");
                    if (temp[1].Length == 0)
                        throw new Exception("必须传入开始日期和结束日期，以|符号分隔");

                    var startTime = DateTime.Parse($"{temp[0]} 00:00:00");
                    // The end date is stretched to 23:59:59, and the window ends one second later,
                    // so a single day such as "d|d" covers that whole day.
                    var endTime = DateTime.Parse($"{temp[1]} 23:59:59");

                    // The projection limits the source rows to the columns copied later into new
                    // BI rows and into refreshed ones. A field read from the source but left out
                    // of this list would not be loaded by the query.
                    filter.SelectField = new List<string>
                        {
                            "ID", "NOTICE_TITLE", "NOTICE_STATUS", "USER_ID", "SOURCE_FORMCODE", "SOURCE_DATA_ID",
                            "CREATE_TIME", "CREATER_ID", "CODE", "NOTICE_TYPE", "TASK_DT", "USER_NAME",
                            "TASK_STARTDT", "TASK_ENDDT", "FORM_TYPE", "TABLE_NAME", "IS_DELETED", "ISCANCEL", "SENDTIME"
                        };
                    // Source tasks must be undeleted, modified inside the window, and have both a
                    // user and a form code. The form-code condition means the StartsWith checks
                    // further down never see a null code.
                    var taskInfoTemps = GetEntities<T_FM_NOTIFICATION_TASK>(t => !t.IS_DELETED && t.MODIFY_TIME >= startTime && t.MODIFY_TIME < endTime.AddSeconds(1) && t.USER_ID != null && t.SOURCE_FORMCODE != null, filter).ToList();

                    var taskInfoIds = taskInfoTemps.Select(t => t.ID).ToList();

                    // This lookup uses its own BaseFilter rather than filter, so the column
                    // projection set above does not apply to the BI rows being loaded.
                    notificationTaskList = GetEntities<T_BI_NOTIFICATION_TASK_NEW>(t => taskInfoIds.Contains((Guid)t.TASK_ID), new BaseFilter(pageFilter.OrgId)).ToList();

                    // Any source task whose ID is not already a TASK_ID in the BI table becomes a
                    // new row. The others are left to the update step.
                    var dataIds = notificationTaskList.Select(t => t.TASK_ID).Distinct();
                    // 没有获取的消息
                    newTaskInfos = taskInfoTemps.Where(t => !dataIds.Contains(t.ID)).ToList();
                    // 需要更新状态的消息
                    updateTaskInfos = notificationTaskList.Where(t => t.NOTICE_STATUS == 0).ToList();
                    // Only BI rows still at NOTICE_STATUS 0 are refreshed, and each of them is
                    // queued for update even if no copied value changed. BI rows with any other
                    // status are never touched again by this method.
                    updateTaskInfos.ForEach(t =>
                    {
                        // Every BI row here was fetched by a TASK_ID in taskInfoIds, so a matching
                        // source is expected. The null check just skips a row that has none.
                        var taskInfo = taskInfoTemps.FirstOrDefault(m => m.ID == t.TASK_ID);
                        if (taskInfo != null)
                        {
                            t.NOTICE_STATUS = taskInfo.NOTICE_STATUS;
                            t.TABLE_NAME = taskInfo.TABLE_NAME;
                            t.IS_DELETED = taskInfo.IS_DELETED;
                            t.ISCANCEL = taskInfo.ISCANCEL;
                            t.SENDTIME = taskInfo.SENDTIME;
                        }
                    });
                }
                else
                {
                    // The default branch repeats the range branch step for step; only the
                    // MODIFY_TIME condition differs.
                    filter.SelectField = new List<string>
                        {
                            "ID", "NOTICE_TITLE", "NOTICE_STATUS", "USER_ID", "SOURCE_FORMCODE", "SOURCE_DATA_ID",
                            "CREATE_TIME", "CREATER_ID", "CODE", "NOTICE_TYPE", "TASK_DT", "USER_NAME",
                            "TASK_STARTDT", "TASK_ENDDT", "FORM_TYPE", "TABLE_NAME", "IS_DELETED", "ISCANCEL", "SENDTIME"
                        };
                    // There is only a lower bound here. Everything modified from the start of
                    // yesterday up to the moment the query runs is included, so back-to-back daily
                    // runs overlap by a day. The TASK_ID check keeps that overlap from producing
                    // duplicate rows.
                    var taskInfoTemps = GetEntities<T_FM_NOTIFICATION_TASK>(t => !t.IS_DELETED && t.MODIFY_TIME >= yesterday && t.USER_ID != null && t.SOURCE_FORMCODE != null, filter).ToList();

                    var taskInfoIds = taskInfoTemps.Select(t => t.ID).ToList();

                    notificationTaskList = GetEntities<T_BI_NOTIFICATION_TASK_NEW>(t => taskInfoIds.Contains((Guid)t.TASK_ID), new BaseFilter(pageFilter.OrgId)).ToList();

                    var dataIds = notificationTaskList.Select(t => t.TASK_ID).Distinct().ToList();
                    // 没有获取的消息
                    newTaskInfos = taskInfoTemps.Where(t => !dataIds.Contains(t.ID)).ToList();
                    // 需要更新状态的消息
                    updateTaskInfos = notificationTaskList.Where(t => t.NOTICE_STATUS == 0).ToList();
                    updateTaskInfos.ForEach(t =>
                    {
                        var taskInfo = taskInfoTemps.FirstOrDefault(m => m.ID == t.TASK_ID);
                        if (taskInfo != null)
                        {
                            t.NOTICE_STATUS = taskInfo.NOTICE_STATUS;
                            t.TABLE_NAME = taskInfo.TABLE_NAME;
                            t.IS_DELETED = taskInfo.IS_DELETED;
                            t.ISCANCEL = taskInfo.ISCANCEL;
                            t.SENDTIME = taskInfo.SENDTIME;
                        }
                    });
                }


                // Users are loaded only for new tasks, because existing BI rows never get their
                // department fields recomputed. The projection needs only ID and DEPARTMENT_ID.
                filter.SelectField = new List<string> { "ID", "DEPARTMENT_ID" };
                // 需要添加的消息
                userIds = newTaskInfos.Select(t => t.USER_ID).Distinct().ToList();
                var userInfos = GetEntities<T_FM_USER>(t => userIds.Contains(t.ID), filter).ToList();

                filter.SelectField = new List<string> { "ID", "PARENT_ID", "DEPARTMENT_TYPE", "Nav_Parent" };
                // All enabled departments (ENABLE_STATUS 0) are loaded at once, not just the
                // users' own. Nav_Parent is included so a department's grandparent can be read in
                // memory without another query.
                var departmentInfos = GetEntities<T_FM_DEPARTMENT>(t => t.ENABLE_STATUS == 0, filter, "Nav_Parent").ToList();
                if (newTaskInfos.Any())
                {
                    newTaskInfos.ForEach(t =>
                    {
                        // Each new row copies the selected source fields one by one. The source
                        // CREATE_TIME is stored as CREATE_DATE.
                        var task = new T_BI_NOTIFICATION_TASK_NEW();
                        task.ORG_ID = pageFilter.OrgId;
                        task.TASK_ID = t.ID;
                        task.SOURCE_DATA_ID = t.SOURCE_DATA_ID;
                        task.CREATER_ID = t.CREATER_ID;
                        task.NOTICE_STATUS = t.NOTICE_STATUS;
                        task.NOTICE_TITLE = t.NOTICE_TITLE;
                        task.SOURCE_FORMCODE = t.SOURCE_FORMCODE;
                        task.CREATE_DATE = t.CREATE_TIME;
                        task.USER_ID = t.USER_ID;
                        task.CODE = t.CODE;
                        task.NOTICE_TYPE = t.NOTICE_TYPE;
                        task.TASK_DT = t.TASK_DT;
                        task.USER_NAME = t.USER_NAME;
                        task.TASK_STARTDT = t.TASK_STARTDT;
                        task.TASK_ENDDT = t.TASK_ENDDT;
                        task.FORM_TYPE = t.FORM_TYPE;
                        task.TABLE_NAME = t.TABLE_NAME;
                        task.IS_DELETED = t.IS_DELETED;
                        task.ISCANCEL = t.ISCANCEL;
                        task.SENDTIME = t.SENDTIME;

                        // 获取部门信息
                        var user = userInfos.FirstOrDefault(m => m.ID == t.USER_ID);
                        // If the user or the department is not found, or the department type is
                        // none of the three handled below, all three department IDs stay unset.
                        if (user != null)
                        {
                            var department = departmentInfos.FirstOrDefault(m => m.ID == user.DEPARTMENT_ID);
                            if (department != null)
                            {
                                // For a 班组 the department itself fills the CLASS field, its parent
                                // the SHOP field and its parent's parent the DEPT field. If
                                // Nav_Parent did not load, DEPT is null.
                                if (department.DEPARTMENT_TYPE == (int)FMDepartmentType.班组)
                                {
                                    task.CLASS_DEPARTMENT_ID = department.ID;
                                    task.SHOP_DEPARTMENT_ID = department.PARENT_ID;
                                    task.DEPT_DEPARTMENT_ID = department.Nav_Parent?.PARENT_ID;
                                }
                                else if (department.DEPARTMENT_TYPE == (int)FMDepartmentType.车间)
                                {
                                    task.CLASS_DEPARTMENT_ID = null;
                                    task.SHOP_DEPARTMENT_ID = department.ID;
                                    task.DEPT_DEPARTMENT_ID = department.PARENT_ID;
                                }
                                else if (department.DEPARTMENT_TYPE == (int)FMDepartmentType.部门)
                                {
                                    task.CLASS_DEPARTMENT_ID = null;
                                    task.SHOP_DEPARTMENT_ID = null;
                                    task.DEPT_DEPARTMENT_ID = department.ID;
                                }
                            }
                        }
                        //审批管理
                        if (t.SOURCE_FORMCODE == "PF119")
                        {
                            // The module names are set by separate ifs, not else-if. The two exact
                            // codes and the fifteen two-letter prefixes cannot overlap, so at most
                            // one branch sets a value. Prefixes match only in all-upper or
                            // all-lower case, so a code such as "Hm…", or one with no listed
                            // prefix, leaves MOUDLE_NAME unset.
                            task.MOUDLE_NAME = "审批管理";
                        }
                        //今日提醒
                        if (t.SOURCE_FORMCODE == "PF135")
                        {
                            task.MOUDLE_NAME = "今日提醒";
                        }
                        //风险管理
                        if (t.SOURCE_FORMCODE.StartsWith("HM") || t.SOURCE_FORMCODE.StartsWith("hm"))
                        {
                            task.MOUDLE_NAME = "风险管理";
                        }
                        //作业现场管理
                        if (t.SOURCE_FORMCODE.StartsWith("FO") || t.SOURCE_FORMCODE.StartsWith("fo"))
                        {
                            task.MOUDLE_NAME = "作业现场管理";
                        }

                        //安全检查任务
                        if (t.SOURCE_FORMCODE.StartsWith("BS") || t.SOURCE_FORMCODE.StartsWith("bs"))
                        {
                            task.MOUDLE_NAME = "安全检查";
                        }

                        //法律法规与其他要求
                        if (t.SOURCE_FORMCODE.StartsWith("LR") || t.SOURCE_FORMCODE.StartsWith("lr"))
                        {
                            task.MOUDLE_NAME = "法律法规与其他要求";
                        }

                        //安全教育培训
                        if (t.SOURCE_FORMCODE.StartsWith("SE") || t.SOURCE_FORMCODE.StartsWith("se"))
                        {
                            task.MOUDLE_NAME = "安全教育培训";
                        }

                        //方针与目标管理
                        if (t.SOURCE_FORMCODE.StartsWith("PT") || t.SOURCE_FORMCODE.StartsWith("pt"))
                        {
                            task.MOUDLE_NAME = "方针与目标管理";
                        }

                        //绩效测量与评价
                        if (t.SOURCE_FORMCODE.StartsWith("PE") || t.SOURCE_FORMCODE.StartsWith("pe"))
                        {
                            task.MOUDLE_NAME = "绩效测量与评价";
                        }

                        //生产工艺管理
                        if (t.SOURCE_FORMCODE.StartsWith("PR") || t.SOURCE_FORMCODE.StartsWith("pr"))
                        {
                            task.MOUDLE_NAME = "生产工艺管理";
                        }


                        //事故事件
                        if (t.SOURCE_FORMCODE.StartsWith("AE") || t.SOURCE_FORMCODE.StartsWith("ae"))
                        {
                            task.MOUDLE_NAME = "事故事件";
                        }

                        //安全生产组织保障
                        if (t.SOURCE_FORMCODE.StartsWith("OG") || t.SOURCE_FORMCODE.StartsWith("og"))
                        {
                            task.MOUDLE_NAME = "安全生产组织保障";
                        }

                        //安全投入科技与工伤
                        if (t.SOURCE_FORMCODE.StartsWith("TI") || t.SOURCE_FORMCODE.StartsWith("ti"))
                        {
                            task.MOUDLE_NAME = "安全投入、科技与工伤";
                        }
                        //职业卫生
                        if (t.SOURCE_FORMCODE.StartsWith("OH") || t.SOURCE_FORMCODE.StartsWith("oh"))
                        {
                            task.MOUDLE_NAME = "职业卫生";
                        }

                        //应急管理
                        if (t.SOURCE_FORMCODE.StartsWith("CM") || t.SOURCE_FORMCODE.StartsWith("cm"))
                        {
                            task.MOUDLE_NAME = "应急管理";
                        }

                        //机电管理
                        if (t.SOURCE_FORMCODE.StartsWith("DM") || t.SOURCE_FORMCODE.StartsWith("dm"))
                        {
                            task.MOUDLE_NAME = "机电安全管理";
                        }


                        //会议管理
                        if (t.SOURCE_FORMCODE.StartsWith("SC") || t.SOURCE_FORMCODE.StartsWith("sc"))
                        {
                            //会议管理
                            if (t.TABLE_NAME != null && t.TABLE_NAME.StartsWith("T_SC_MT"))
                                task.MOUDLE_NAME = "会议管理";
                            else
                                task.MOUDLE_NAME = "标准化创建";
                        }

                        // For SC codes the module name is chosen by TABLE_NAME: a table starting
                        // with T_SC_MT gives 会议管理, anything else, including null, gives 标准化创建.
                        // Each new source task adds exactly one row, whether or not its department
                        // or module was resolved.
                        addTaskInfos.Add(task);
                    });
                }


                // Adds run before updates inside one UnifiedCommit callback. An empty list is
                // skipped, so a run that finds nothing still commits without writing rows.
                UnifiedCommit(() =>
                {
                    if (addTaskInfos != null && addTaskInfos.Any())
                        BantchAddEntityNoCommit(addTaskInfos);
                    if (updateTaskInfos != null && updateTaskInfos.Any())
                        BantchUpdateEntityNoCommit(updateTaskInfos);
                });
            }
            catch (Exception ex)
            {
                // The original exception is rethrown as the inner exception of one that carries
                // its message; the request path is added only when there is no stack trace.
                if (!String.IsNullOrEmpty(ex.StackTrace))
                    throw new Exception("错误日志：[Message]" + ex.Message, ex);
                else
                    throw new Exception("【" + HttpContext.Request.Path + "】错误日志：[Message]" + ex.Message);
            }
            // True is returned only when nothing threw. Every failure reaches the caller as an
            // exception, never as false.
            return true;
        }
        #endregion

    }
}
