/*
 * Copies notification tasks from T_FM_NOTIFICATION_TASK rows into T_BI_NOTIFICATION_TASK_NEW rows
 * for the BI board. Each copy is tagged with its owner's class, shop and department ids and with a
 * module name taken from SOURCE_FORMCODE. NoticeTaskInfo filters the source tasks by FORMCODE
 * PF130 and the [startTime, endTime] window. When stored BI rows exist, it skips tasks already
 * copied and hands the new rows to NoticeAddorUpdate; otherwise it copies every matching task and
 * saves them through BantchAddEntity. NoticeTaskInfoOnly and NoticeUpdate build in-memory BI rows
 * from source tasks and refresh their status, deletion, cancel and send-time fields from the
 * matching source task.
 */
using System;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.Utility;
using NORNEZA.Infrastructure.Core;
using NORNEZA.WebApi.Models;
using NORNEZA.BaseData.Domain.Entities;
using Microsoft.AspNetCore.Mvc;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using System.Collections.Generic;
using System.Linq;


namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// BI设置
    /// </summary>
    public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
    {
        /// <summary>
        /// 保持事务提交
        /// </summary>
        /// <param name="addTaskInfos"></param>
        /// <param name="updateTaskInfos"></param>
        /// <returns></returns>
        private void NoticeAddorUpdate(List<T_BI_NOTIFICATION_TASK_NEW> addTaskInfos, List<T_BI_NOTIFICATION_TASK_NEW> updateTaskInfos,
            List<T_FM_USER> userInfos, List<T_FM_DEPARTMENT> departmentInfos)
        {
            // Each list is optional: a null or empty list skips its service call, so a call with
            // nothing to add or update makes no service call at all.
            if (addTaskInfos != null && addTaskInfos.Any())
                this._entityService.BantchAddEntityNoCommit(addTaskInfos);
            if (updateTaskInfos != null && updateTaskInfos.Any())
                this._entityService.BantchUpdateEntityNoCommit(updateTaskInfos);
        }
        /// <summary>
        /// 通知看板状态关联
        /// </summary>
        private void NoticeTaskInfo(KeywordPageFilter pageFilter, List<T_BI_NOTIFICATION_TASK_NEW> taskInfo, DateTime startTime, List<T_FM_NOTIFICATION_TASK> taskInfoTemps, DateTime endTime,
            List<T_FM_USER> userInfos, List<T_FM_DEPARTMENT> departmentInfos
            )
        {
            // taskInfo holds the BI rows already stored. It decides whether new rows are filtered
            // against existing ones (this branch) or every matching source task is copied (the
            // else branch). A null taskInfo throws here.
            if (taskInfo.Any())
            {
                // TASK_ID.Value throws if any existing record has a null TASK_ID.
                List<Guid> taskInfoIds = taskInfo.Select(m => m.TASK_ID.Value).ToList();
                // 关联通知任务
                var dataIds = taskInfo.Select(m => m.SOURCE_DATA_ID).ToList();
                // Only PF130 tasks whose start and end both fall inside [startTime, endTime] are
                // copied. This branch skips tasks whose id already appears as the TASK_ID of an
                // existing record, so rerunning it does not duplicate them. A null FORMCODE
                // throws on ToUpper.
                var updateInfo = taskInfoTemps.Where(t => t.FORMCODE.ToUpper() == "PF130" && t.TASK_STARTDT >= startTime && t.TASK_ENDDT <= endTime && !taskInfoIds.Contains(t.ID)).ToList();

                List<T_BI_NOTIFICATION_TASK_NEW> addTaskInfos = new List<T_BI_NOTIFICATION_TASK_NEW>();
                List<T_BI_NOTIFICATION_TASK_NEW> updateTaskInfos = new List<T_BI_NOTIFICATION_TASK_NEW>();
                // Each filtered source task becomes one BI row. TASK_ID points back to the source
                // task's ID, ORG_ID comes from the request filter, and CREATE_DATE takes the
                // source CREATE_TIME. The department ids and MOUDLE_NAME are filled in by the loop
                // below.
                addTaskInfos.AddRange(updateInfo?.Select(t => new T_BI_NOTIFICATION_TASK_NEW
                {
                    ORG_ID = pageFilter.OrgId,
                    TASK_ID = t.ID,
                    SOURCE_DATA_ID = t.SOURCE_DATA_ID,
                    CREATER_ID = t.CREATER_ID,
                    NOTICE_STATUS = t.NOTICE_STATUS,
                    NOTICE_TITLE = t.NOTICE_TITLE,
                    SOURCE_FORMCODE = t.SOURCE_FORMCODE,
                    CREATE_DATE = t.CREATE_TIME,
                    USER_ID = t.USER_ID,
                    CODE = t.CODE,
                    NOTICE_TYPE = t.NOTICE_TYPE,
                    TASK_DT = t.TASK_DT,
                    USER_NAME = t.USER_NAME,
                    TASK_STARTDT = t.TASK_STARTDT,
                    TASK_ENDDT = t.TASK_ENDDT,
                    FORM_TYPE = t.FORM_TYPE,
                    TABLE_NAME = t.TABLE_NAME,
                    IS_DELETED = t.IS_DELETED,
                    ISCANCEL = t.ISCANCEL,
                    SENDTIME = t.SENDTIME
                }));
                // The user is matched by USER_ID and then their department by DEPARTMENT_ID. A
                // missing user or department leaves all three department ids unset, while the
                // module name is still derived.
                foreach (var t in addTaskInfos)
                {
                    var user = userInfos.FirstOrDefault(m => m.ID == t.USER_ID);
                    if (user != null)
                    {
                        var department = departmentInfos.FirstOrDefault(m => m.ID == user.DEPARTMENT_ID);
                        if (department != null)
                        {
                            // The department's type decides which levels it fills. Example: a user
                            // in a 班组 whose parent is a 车间 gets CLASS = the 班组, SHOP = its
                            // PARENT_ID, and DEPT = the parent's PARENT_ID read through
                            // Nav_Parent. If Nav_Parent is not loaded, DEPT stays null.
                            if (department.DEPARTMENT_TYPE == (int)FMDepartmentType.班组)
                            {
                                t.CLASS_DEPARTMENT_ID = department.ID;
                                t.SHOP_DEPARTMENT_ID = department.PARENT_ID;
                                t.DEPT_DEPARTMENT_ID = department.Nav_Parent?.PARENT_ID;
                            }
                            else if (department.DEPARTMENT_TYPE == (int)FMDepartmentType.车间)
                            {
                                // A 车间 user has no class level, so CLASS is cleared explicitly and
                                // the 车间's own parent becomes the department level.
                                t.CLASS_DEPARTMENT_ID = null;
                                t.SHOP_DEPARTMENT_ID = department.ID;
                                t.DEPT_DEPARTMENT_ID = department.PARENT_ID;
                            }
                            else if (department.DEPARTMENT_TYPE == (int)FMDepartmentType.部门)
                            {
                                // A 部门 user fills only the department level. A department of any
                                // other type leaves all three ids untouched.
                                t.CLASS_DEPARTMENT_ID = null;
                                t.SHOP_DEPARTMENT_ID = null;
                                t.DEPT_DEPARTMENT_ID = department.ID;
                            }

                        }
                    }
                    // PF119 and PF135 are matched exactly and case-sensitively. The prefixes below
                    // accept only all-upper or all-lower case, so a code such as "Hm01" matches
                    // nothing and MOUDLE_NAME stays unset. Because the prefixes are distinct and
                    // none is PF, at most one of these checks assigns a name.
                    if (t.SOURCE_FORMCODE == "PF119")
                    {
                        t.MOUDLE_NAME = "审批管理";
                    }
                    if (t.SOURCE_FORMCODE == "PF135")
                    {
                        t.MOUDLE_NAME = "今日提醒";
                    }
                    // A null SOURCE_FORMCODE throws at this first StartsWith; the two exact
                    // comparisons above do not.
                    if (t.SOURCE_FORMCODE.StartsWith("HM") || t.SOURCE_FORMCODE.StartsWith("hm"))
                    {
                        t.MOUDLE_NAME = "风险管理";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("FO") || t.SOURCE_FORMCODE.StartsWith("fo"))
                    {
                        t.MOUDLE_NAME = "作业现场管理";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("BS") || t.SOURCE_FORMCODE.StartsWith("bs"))
                    {
                        t.MOUDLE_NAME = "安全检查";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("LR") || t.SOURCE_FORMCODE.StartsWith("lr"))
                    {
                        t.MOUDLE_NAME = "法律法规与其他要求";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("SE") || t.SOURCE_FORMCODE.StartsWith("se"))
                    {
                        t.MOUDLE_NAME = "安全教育培训";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("PT") || t.SOURCE_FORMCODE.StartsWith("pt"))
                    {
                        t.MOUDLE_NAME = "方针与目标管理";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("PE") || t.SOURCE_FORMCODE.StartsWith("pe"))
                    {
                        t.MOUDLE_NAME = "绩效测量与评价";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("PR") || t.SOURCE_FORMCODE.StartsWith("pr"))
                    {
                        t.MOUDLE_NAME = "生产工艺管理";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("AE") || t.SOURCE_FORMCODE.StartsWith("ae"))
                    {
                        t.MOUDLE_NAME = "事故事件";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("OG") || t.SOURCE_FORMCODE.StartsWith("og"))
                    {
                        t.MOUDLE_NAME = "安全生产组织保障";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("TI") || t.SOURCE_FORMCODE.StartsWith("ti"))
                    {
                        t.MOUDLE_NAME = "安全投入、科技与工伤";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("OH") || t.SOURCE_FORMCODE.StartsWith("oh"))
                    {
                        t.MOUDLE_NAME = "职业卫生";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("CM") || t.SOURCE_FORMCODE.StartsWith("cm"))
                    {
                        t.MOUDLE_NAME = "应急管理";
                    }
                    if (t.SOURCE_FORMCODE.StartsWith("DM") || t.SOURCE_FORMCODE.StartsWith("dm"))
                    {
                        t.MOUDLE_NAME = "机电安全管理";
                    }
                    // SC codes are split by table. A TABLE_NAME starting with T_SC_MT gives 会议管理,
                    // and any other or null TABLE_NAME gives 标准化创建. Example: SOURCE_FORMCODE
                    // "SC020" with TABLE_NAME "T_SC_MT_X" gives 会议管理, while the same code with a
                    // null TABLE_NAME gives 标准化创建.
                    if (t.SOURCE_FORMCODE.StartsWith("SC") || t.SOURCE_FORMCODE.StartsWith("sc"))
                    {
                        if (t.TABLE_NAME != null && t.TABLE_NAME.StartsWith("T_SC_MT"))
                            t.MOUDLE_NAME = "会议管理";
                        else
                            t.MOUDLE_NAME = "标准化创建";
                    }


                }
                // The new rows go through the NoCommit batch calls instead of the committing
                // BantchAddEntity used in the else branch.
                NoticeAddorUpdate(addTaskInfos, updateTaskInfos, userInfos, departmentInfos);
            }
            else
            {
                // With no stored BI rows there is nothing to skip, so every PF130 task inside the
                // window is copied. The same window bounds and null FORMCODE behaviour apply as in
                // the branch above.
                var updateInfo = taskInfoTemps.Where(t => t.FORMCODE.ToUpper() == "PF130" && t.TASK_STARTDT >= startTime && t.TASK_ENDDT <= endTime).ToList();
                List<T_BI_NOTIFICATION_TASK_NEW> addTaskInfos = new List<T_BI_NOTIFICATION_TASK_NEW>();
                List<T_BI_NOTIFICATION_TASK_NEW> updateTaskInfos = new List<T_BI_NOTIFICATION_TASK_NEW>();
                addTaskInfos.AddRange(updateInfo?.Select(t => new T_BI_NOTIFICATION_TASK_NEW
                {
                    ORG_ID = pageFilter.OrgId,
                    TASK_ID = t.ID,
                    SOURCE_DATA_ID = t.SOURCE_DATA_ID,
                    CREATER_ID = t.CREATER_ID,
                    NOTICE_STATUS = t.NOTICE_STATUS,
                    NOTICE_TITLE = t.NOTICE_TITLE,
                    SOURCE_FORMCODE = t.SOURCE_FORMCODE,
                    CREATE_DATE = t.CREATE_TIME,
                    USER_ID = t.USER_ID,
                    USER_NAME = t.USER_NAME,
                    TASK_STARTDT = t.TASK_STARTDT,
                    TASK_ENDDT = t.TASK_ENDDT,
                    CODE = t.CODE,
                    NOTICE_TYPE = t.NOTICE_TYPE,
                    TASK_DT = t.TASK_DT,
                    FORM_TYPE = t.FORM_TYPE,
                    TABLE_NAME = t.TABLE_NAME,
                    IS_DELETED = t.IS_DELETED,
                    ISCANCEL = t.ISCANCEL,
                    SENDTIME = t.SENDTIME
                }));

                // Unlike the branch above, this path saves with BantchAddEntity, which commits,
                // rather than staging the rows.
                if (addTaskInfos.Any())
                {
                    // This loop runs only when at least one task matched, so an empty window makes
                    // no service call.
                    foreach (var t in addTaskInfos)
                    {
                        var user = userInfos.FirstOrDefault(m => m.ID == t.USER_ID);
                        // Checking user for null keeps a missing user from throwing. The
                        // department then stays null, every ?. comparison below is false, and no
                        // department id is set.
                        var department = user == null ? null : departmentInfos.FirstOrDefault(m => m.ID == user.DEPARTMENT_ID);
                        if (department?.DEPARTMENT_TYPE == (int)FMDepartmentType.班组)
                        {
                            t.CLASS_DEPARTMENT_ID = department.ID;
                            t.SHOP_DEPARTMENT_ID = department.PARENT_ID;
                            t.DEPT_DEPARTMENT_ID = department.Nav_Parent?.PARENT_ID;
                        }
                        else if (department?.DEPARTMENT_TYPE == (int)FMDepartmentType.车间)
                        {
                            // Unlike the first branch, CLASS_DEPARTMENT_ID is not cleared here. It
                            // keeps whatever the object initializer left, and the initializer does
                            // not assign it.
                            t.SHOP_DEPARTMENT_ID = department.ID;
                            t.DEPT_DEPARTMENT_ID = department.PARENT_ID;
                        }
                        else if (department?.DEPARTMENT_TYPE == (int)FMDepartmentType.部门)
                        {
                            // Only the department level is set here; CLASS and SHOP keep their
                            // values from the initializer, which does not assign them.
                            t.DEPT_DEPARTMENT_ID = department.ID;
                        }
                        // This is the same module-name mapping as in the first branch. A change to
                        // one copy must be made in both, or rows saved by the two paths will be
                        // named differently.
                        if (t.SOURCE_FORMCODE == "PF119")
                        {
                            t.MOUDLE_NAME = "审批管理";
                        }
                        if (t.SOURCE_FORMCODE == "PF135")
                        {
                            t.MOUDLE_NAME = "今日提醒";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("HM") || t.SOURCE_FORMCODE.StartsWith("hm"))
                        {
                            t.MOUDLE_NAME = "风险管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("FO") || t.SOURCE_FORMCODE.StartsWith("fo"))
                        {
                            t.MOUDLE_NAME = "作业现场管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("BS") || t.SOURCE_FORMCODE.StartsWith("bs"))
                        {
                            t.MOUDLE_NAME = "安全检查";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("LR") || t.SOURCE_FORMCODE.StartsWith("lr"))
                        {
                            t.MOUDLE_NAME = "法律法规与其他要求";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("SE") || t.SOURCE_FORMCODE.StartsWith("se"))
                        {
                            t.MOUDLE_NAME = "安全教育培训";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("PT") || t.SOURCE_FORMCODE.StartsWith("pt"))
                        {
                            t.MOUDLE_NAME = "方针与目标管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("PE") || t.SOURCE_FORMCODE.StartsWith("pe"))
                        {
                            t.MOUDLE_NAME = "绩效测量与评价";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("PR") || t.SOURCE_FORMCODE.StartsWith("pr"))
                        {
                            t.MOUDLE_NAME = "生产工艺管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("AE") || t.SOURCE_FORMCODE.StartsWith("ae"))
                        {
                            t.MOUDLE_NAME = "事故事件";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("OG") || t.SOURCE_FORMCODE.StartsWith("og"))
                        {
                            t.MOUDLE_NAME = "安全生产组织保障";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("TI") || t.SOURCE_FORMCODE.StartsWith("ti"))
                        {
                            t.MOUDLE_NAME = "安全投入、科技与工伤";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("OH") || t.SOURCE_FORMCODE.StartsWith("oh"))
                        {
                            t.MOUDLE_NAME = "职业卫生";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("CM") || t.SOURCE_FORMCODE.StartsWith("cm"))
                        {
                            t.MOUDLE_NAME = "应急管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("DM") || t.SOURCE_FORMCODE.StartsWith("dm"))
                        {
                            t.MOUDLE_NAME = "机电安全管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("SC") || t.SOURCE_FORMCODE.StartsWith("sc"))
                        {
                            if (t.TABLE_NAME != null && t.TABLE_NAME.StartsWith("T_SC_MT"))
                                t.MOUDLE_NAME = "会议管理";
                            else
                                t.MOUDLE_NAME = "标准化创建";
                        }

                    }
                    this._entityService.BantchAddEntity(addTaskInfos);
                }

            }

        }

        /// <summary>
        ///通知看板状态修改
        /// </summary>
        private void NoticeTaskInfoOnly(List<T_BI_NOTIFICATION_TASK_NEW> taskInfo, DateTime startTime, List<T_FM_NOTIFICATION_TASK> taskInfoTemps, DateTime endTime
            )
        {
            // Nothing happens when taskInfo is empty; rows are built only when stored BI rows
            // exist.
            if (taskInfo.Any())
            {
                List<Guid> taskInfoIds = taskInfo.Select(m => m.TASK_ID.Value).ToList();
                // 关联通知任务
                var dataIds = taskInfo.Select(m => m.SOURCE_DATA_ID).ToList();
                // Keeps each source task whose ID does not appear among the stored rows'
                // SOURCE_DATA_ID values. The Guid ID is lifted to Guid? for the comparison.
                var updateInfo = taskInfoTemps.Where(t => !dataIds.Contains(t.ID)).ToList();

                List<T_BI_NOTIFICATION_TASK_NEW> updateTaskInfos = new List<T_BI_NOTIFICATION_TASK_NEW>();
                // Each kept task becomes a row carrying its ID as TASK_ID, plus title, user, code,
                // notice type, task date, form type and table name. ORG_ID, SOURCE_DATA_ID and the
                // department ids are not set.
                updateTaskInfos.AddRange(updateInfo?.Select(t => new T_BI_NOTIFICATION_TASK_NEW
                {
                    TASK_ID = t.ID,
                    NOTICE_TITLE = t.NOTICE_TITLE,
                    USER_ID = t.USER_ID,
                    CODE = t.CODE,
                    NOTICE_TYPE = t.NOTICE_TYPE,
                    TASK_DT = t.TASK_DT,
                    FORM_TYPE = t.FORM_TYPE,
                    TABLE_NAME = t.TABLE_NAME
                }));
                foreach (var t in updateTaskInfos)
                {
                    // Each row's TASK_ID came from a task in taskInfoTemps, so this lookup finds
                    // that task. If ids repeat, the first match is used. Its status, deletion,
                    // cancel and send-time fields are copied onto the row, and TABLE_NAME is
                    // reassigned from the same task.
                    var task = taskInfoTemps.FirstOrDefault(m => m.ID == t.TASK_ID);
                    if (task != null)
                    {
                        t.NOTICE_STATUS = task.NOTICE_STATUS;
                        t.TABLE_NAME = task.TABLE_NAME;
                        t.IS_DELETED = task.IS_DELETED;
                        t.ISCANCEL = task.ISCANCEL;
                        t.SENDTIME = task.SENDTIME;
                    }
                }

            }
        }
        /// <summary>
        ///通知看板状态修改
        /// </summary>
        private void NoticeUpdate(List<T_BI_NOTIFICATION_TASK_NEW> taskInfo, DateTime startTime, List<T_FM_NOTIFICATION_TASK> taskInfoTemps, DateTime endTime
            )
        {
            // Follows the same steps as NoticeTaskInfoOnly, except that FORM_TYPE is not copied
            // onto the built rows.
            if (taskInfo.Any())
            {
                // As in the methods above, TASK_ID.Value throws for a stored row whose TASK_ID is
                // null.
                List<Guid> taskInfoIds = taskInfo.Select(m => m.TASK_ID.Value).ToList();
                // Declared as List<Guid?> because SOURCE_DATA_ID is nullable. The Contains call
                // below lifts each source task's Guid ID to Guid? for the comparison.
                List<Guid?> dataIds = taskInfo.Select(m => m.SOURCE_DATA_ID).ToList();
                var updateInfo = taskInfoTemps.Where(t => !dataIds.Contains(t.ID)).ToList();

                List<T_BI_NOTIFICATION_TASK_NEW> updateTaskInfos = new List<T_BI_NOTIFICATION_TASK_NEW>();
                updateTaskInfos.AddRange(updateInfo?.Select(t => new T_BI_NOTIFICATION_TASK_NEW
                {
                    TASK_ID = t.ID,
                    NOTICE_TITLE = t.NOTICE_TITLE,
                    USER_ID = t.USER_ID,
                    CODE = t.CODE,
                    NOTICE_TYPE = t.NOTICE_TYPE,
                    TASK_DT = t.TASK_DT,
                    TABLE_NAME = t.TABLE_NAME
                }));
                foreach (var t in updateTaskInfos)
                {
                    // Looks up the source task by the TASK_ID just copied from it. With duplicate
                    // ids, the first match supplies the status fields.
                    var task = taskInfoTemps.FirstOrDefault(m => m.ID == t.TASK_ID);
                    if (task != null)
                    {
                        t.NOTICE_STATUS = task.NOTICE_STATUS;
                        t.TABLE_NAME = task.TABLE_NAME;
                        t.IS_DELETED = task.IS_DELETED;
                        t.ISCANCEL = task.ISCANCEL;
                        t.SENDTIME = task.SENDTIME;
                    }
                }

            }
        }
    }
}
