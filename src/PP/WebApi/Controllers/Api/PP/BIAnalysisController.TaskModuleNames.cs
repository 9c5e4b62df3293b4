/*
 * Recomputes the module name of BI notification-task rows from the notification tasks they point
 * to, over a date window that defaults to the start of yesterday up to now. It loads notification
 * tasks in that window, keeps the BI rows whose TASK_ID matches one of them, and copies each
 * task's TABLE_NAME and SOURCE_FORMCODE onto the row. It then picks MOUDLE_NAME from the form
 * code's first two letters, and saves every matched row in one batch inside UnifiedCommit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP;

/// <summary>
/// PP库-BI分析控制器
/// </summary>
public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
{
    /// <summary>
    /// 更新BI通知任务表中的表名、来源表单编码和模块名称
    /// </summary>
    /// <param name="pageFilter">过滤条件，Parameter1为“开始日期|结束日期”</param>
    /// <returns></returns>
    [HttpPost]
    [Route("UpdateTaskTableNew")]
    public JsonActionResult<bool> UpdateTaskTableNew([FromBody] KeywordPageFilter pageFilter)
    {
        return SafeExecute(() =>
        {
            // Every failure in the body, date parse errors included, reaches the catch below and
            // is wrapped there.
            try
            {
                #region 根据表名更新通知任务表中的MOUDLE_NAME

                // Without Parameter1 the window runs from midnight at the start of yesterday to
                // the current moment.
                DateTime dt = DateTime.Now;
                DateTime startTime = dt.AddDays(-1).Date;
                if (!string.IsNullOrEmpty(pageFilter.Parameter1))
                {
                    // Only the first two parts of the split are used, so extra separators are
                    // ignored. An empty start part passes these checks but makes DateTime.Parse
                    // throw.
                    if (!pageFilter.Parameter1.Contains("|")) throw new Exception("必须传入开始日期和结束日期，以|符号分隔");
                    string[] datetime = pageFilter.Parameter1.Split("|");
                    if (datetime[1].Length == 0) throw new Exception("必须传入开始日期和结束日期，以|符号分隔");
                    // A date with no time parses as midnight, so the end bound is the start of the
                    // end day and later records on that day fall outside the window.
                    startTime = DateTime.Parse(datetime[0]);
                    dt = DateTime.Parse(datetime[1]);
                }

                var forms = GetEntities<T_PF_FORM>(t => t.TABLE_NAME != null, new BaseFilter(pageFilter.OrgId)).ToList();
                var codeList = forms.Select(t => t.CODE).Distinct().ToList();
                // Notification tasks are filtered by CREATE_TIME in the window, leaving out the
                // listed form codes and notice types. The non-null SOURCE_FORMCODE and TABLE_NAME
                // conditions are what let the StartsWith calls further down run without a null
                // check.
                var taskInfos = GetEntities<T_FM_NOTIFICATION_TASK>(t => t.CREATE_TIME >= startTime && t.CREATE_TIME <= dt && t.SOURCE_FORMCODE != "PF135" && t.SOURCE_FORMCODE != "PF119"
                && t.NOTICE_TYPE != 7 && t.NOTICE_TYPE != 8 && t.NOTICE_TYPE != 2 && t.SOURCE_FORMCODE != null && t.TABLE_NAME != null, new BaseFilter(pageFilter.OrgId)).ToList();
                List<Guid> taskIds = taskInfos.Select(t => t.ID).ToList();
                // BI rows are filtered by their own CREATE_DATE, so a row is updated only when
                // both it and its task fall in the same window.
                var biTaskInfos = GetEntities<T_BI_NOTIFICATION_TASK_NEW>(t => t.CREATE_DATE >= startTime && t.CREATE_DATE <= dt, new BaseFilter(pageFilter.OrgId)).ToList();
                // This in-memory match drops BI rows with no TASK_ID and rows whose task was
                // excluded by the query above.
                biTaskInfos = biTaskInfos.Where(t => t.TASK_ID.HasValue && taskIds.Contains(t.TASK_ID.Value)).ToList();
                if (biTaskInfos != null && biTaskInfos.Any())
                {
                    foreach (var item in biTaskInfos)
                    {
                        var task = taskInfos.FirstOrDefault(t => t.ID == item.TASK_ID);
                        if (task != null)
                        {
                            // The table name and form code are always overwritten from the task,
                            // even when no prefix below matches.
                            item.TABLE_NAME = task.TABLE_NAME;
                            item.SOURCE_FORMCODE = task.SOURCE_FORMCODE;
                            // The checks accept only a fully upper-case or fully lower-case
                            // prefix. A code such as "Hm01" matches none, and the row keeps
                            // whatever MOUDLE_NAME it already had. No two prefixes share their
                            // first two letters, so at most one branch applies and their order
                            // does not matter.
                            if ((item.SOURCE_FORMCODE).StartsWith("HM") || (item.SOURCE_FORMCODE).StartsWith("hm"))
                            {
                                item.MOUDLE_NAME = "风险管理";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("FO") || (item.SOURCE_FORMCODE).StartsWith("fo"))
                            {
                                item.MOUDLE_NAME = "作业现场管理";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("BS") || (item.SOURCE_FORMCODE).StartsWith("bs"))
                            {
                                item.MOUDLE_NAME = "安全检查";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("LR") || (item.SOURCE_FORMCODE).StartsWith("lr"))
                            {
                                item.MOUDLE_NAME = "法律法规与其他要求";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("SE") || (item.SOURCE_FORMCODE).StartsWith("se"))
                            {
                                item.MOUDLE_NAME = "安全教育培训";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("PT") || (item.SOURCE_FORMCODE).StartsWith("pt"))
                            {
                                item.MOUDLE_NAME = "方针与目标管理";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("PE") || (item.SOURCE_FORMCODE).StartsWith("pe"))
                            {
                                item.MOUDLE_NAME = "绩效测量与评价";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("PR") || (item.SOURCE_FORMCODE).StartsWith("pr"))
                            {
                                item.MOUDLE_NAME = "生产工艺管理";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("AE") || (item.SOURCE_FORMCODE).StartsWith("ae"))
                            {
                                item.MOUDLE_NAME = "事故事件";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("OG") || (item.SOURCE_FORMCODE).StartsWith("og"))
                            {
                                item.MOUDLE_NAME = "安全生产组织保障";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("TI") || (item.SOURCE_FORMCODE).StartsWith("ti"))
                            {
                                item.MOUDLE_NAME = "安全投入、科技与工伤";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("OH") || (item.SOURCE_FORMCODE).StartsWith("oh"))
                            {
                                item.MOUDLE_NAME = "职业卫生";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("CM") || (item.SOURCE_FORMCODE).StartsWith("cm"))
                            {
                                item.MOUDLE_NAME = "应急管理";
                            }

                            if ((item.SOURCE_FORMCODE).StartsWith("DM") || (item.SOURCE_FORMCODE).StartsWith("dm"))
                            {
                                item.MOUDLE_NAME = "机电安全管理";
                            }

                            // SC codes are split by table name: "SCX01" with table "T_SC_MT_X"
                            // gets the meeting module, and with any other table gets the
                            // standardization module.
                            if ((item.SOURCE_FORMCODE).StartsWith("SC") || item.SOURCE_FORMCODE.StartsWith("sc"))
                            {
                                if (item.TABLE_NAME != null && item.TABLE_NAME.StartsWith("T_SC_MT"))
                                    item.MOUDLE_NAME = "会议管理";
                                else
                                    item.MOUDLE_NAME = "标准化创建";
                            }
                        }
                    }
                }

                #endregion

                // The batch save runs inside the UnifiedCommit callback, and an empty list skips
                // it.
                UnifiedCommit(() =>
                {
                    if (biTaskInfos != null && biTaskInfos.Any()) this.BantchSaveEntityNoCommit(biTaskInfos);
                });
                // True is returned only after the save step completes. Any exception before this
                // point goes to the catch instead.
                return true;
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
        });
    }
}
