/*
 * Copies notification tasks into the BI notification table, one row per source record not yet
 * stored there. It first collects the SOURCE_DATA_ID of every stored BI row, then loads
 * notifications from a window: the "start|end" range in Parameter1, or by default everything since
 * midnight seven days ago. It drops already-stored sources and excluded titles and form codes,
 * then collapses what remains to one task per source. Each task gets the user's department chain
 * and a module name derived from its form code. All new rows are batch-added through
 * UnifiedCommit, and any failure is rethrown as a wrapped exception.
 */
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Utility;
using Microsoft.AspNetCore.Mvc;
using System.Diagnostics;
using System.Web;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.SC.BI;


namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// BI解析表check
    /// </summary>

    public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
    {


        /// <summary>
        /// 任务数据生成表
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("TaskDataCreate")]
        public bool TaskDataCreate([FromBody] KeywordPageFilter pageFilter)
        {
            // Every failure in here, including a bad date string or a lookup that throws, ends in
            // the catch below, so the endpoint never returns false.
            try
            {
                // Date truncates to midnight, so a run at 15:30 covers seven days plus the current
                // 15.5 hours of today.
                DateTime time = DateTime.Now;
                //上一周
                DateTime week = time.AddDays(-7).Date;

                // The lists start empty, so a run that finds nothing adds no rows and still
                // returns true.
                List<T_FM_NOTIFICATION_TASK> notificationTasks = new List<T_FM_NOTIFICATION_TASK>();
                List<T_BI_NOTIFICATION_TASK> storedTasks = new List<T_BI_NOTIFICATION_TASK>();
                List<T_BI_NOTIFICATION_TASK> addTaskInfos = new List<T_BI_NOTIFICATION_TASK>();

                // One filter object, scoped to the caller's OrgId, is reused for every query
                // below; each query sets SelectField first because a stale field list would carry
                // over.
                var fileter = new BaseFilter(pageFilter.OrgId);
                if (!string.IsNullOrEmpty(pageFilter.Parameter1))
                {
                    // Parameter1 must hold two date strings joined by "|"; a value with no "|" is
                    // rejected here.
                    if (!pageFilter.Parameter1.Contains("|"))
                    {
                        throw new Exception("必须传入开始日期和结束日期，以|符号分隔");
                    }
                    // Because "|" is present, Split yields at least two parts; a trailing "|"
                    // gives an empty second part, which the next check rejects, and any parts
                    // after the second are ignored.
                    string[] dateTimes = pageFilter.Parameter1.Split("|");
                    if (dateTimes[1].Length == 0)
                    {
                        throw new Exception("必须传入开始日期和结束日期，以|符号分隔");
                    }
                    // DateTime.Parse throws on text it cannot read, and that exception reaches the
                    // catch block below.
                    DateTime startTime = DateTime.Parse(dateTimes[0]);
                    DateTime endTime = DateTime.Parse(dateTimes[1]);
                    fileter.SelectField = new List<string> { "SOURCE_DATA_ID" };
                    // Only SOURCE_DATA_ID is loaded from every record already stored, whatever its
                    // date, so notifications whose source already has a row are skipped and a
                    // rerun adds nothing new for those sources.
                    storedTasks = GetEntities<T_BI_NOTIFICATION_TASK>(t => true, fileter).ToList();
                    var dataIds = storedTasks.Select(t => t.SOURCE_DATA_ID).Distinct().ToList();

                    fileter.SelectField = new List<string> { "NOTICE_TITLE", "NOTICE_STATUS", "USER_ID", "SOURCE_FORMCODE", "SOURCE_DATA_ID", "CREATE_TIME", "CREATER_ID", "TABLE_NAME" };
                    // The window is half-open: startTime is included and endTime excluded, so
                    // back-to-back ranges sharing a boundary do not pick up the same notification
                    // twice. Types 7 and 8 and notifications with no USER_ID are filtered in the
                    // query itself.
                    notificationTasks = GetEntities<T_FM_NOTIFICATION_TASK>(t => t.CREATE_TIME >= startTime && t.CREATE_TIME < endTime && t.NOTICE_TYPE != 7 && t.NOTICE_TYPE != 8 && t.USER_ID != null, fileter).ToList();
                    // These exclusions run in memory after loading: already-stored sources, titles
                    // containing "审核", and form codes PF135 and PF119.
                    notificationTasks = notificationTasks.Where(t => !dataIds.Contains(t.SOURCE_DATA_ID) && !t.NOTICE_TITLE.Contains("审核") && t.SOURCE_FORMCODE != "PF135" && t.SOURCE_FORMCODE != "PF119").ToList();
                }
                else
                {
                    // Same stored-source lookup as the ranged branch, so the default run also
                    // skips any source that already has a BI row.
                    fileter.SelectField = new List<string> { "SOURCE_DATA_ID" };
                    storedTasks = GetEntities<T_BI_NOTIFICATION_TASK>(t => true, fileter).ToList();
                    var dataIds = storedTasks.Select(t => t.SOURCE_DATA_ID).Distinct().ToList();

                    fileter.SelectField = new List<string> { "NOTICE_TITLE", "NOTICE_STATUS", "USER_ID", "SOURCE_FORMCODE", "SOURCE_DATA_ID", "CREATE_TIME", "CREATER_ID", "TABLE_NAME" };
                    // The default window has only a lower bound, so it includes notifications
                    // created up to the moment of the query.
                    notificationTasks = GetEntities<T_FM_NOTIFICATION_TASK>(t => t.CREATE_TIME >= week && t.NOTICE_TYPE != 7 && t.NOTICE_TYPE != 8 && t.USER_ID != null, fileter).ToList();
                    notificationTasks = notificationTasks.Where(t => !dataIds.Contains(t.SOURCE_DATA_ID) && !t.NOTICE_TITLE.Contains("审核") && t.SOURCE_FORMCODE != "PF135" && t.SOURCE_FORMCODE != "PF119").ToList();
                }

                //类型统一 正常1 有异常0 作废2
                notificationTasks = notificationTasks.GroupBy(t => t.SOURCE_DATA_ID).Select(p => new T_FM_NOTIFICATION_TASK()
                {
                    SOURCE_DATA_ID = p.Key,
                    NOTICE_TITLE = p.Where(q => q.SOURCE_DATA_ID == p.Key).OrderBy(g => g.CREATE_TIME).FirstOrDefault().NOTICE_TITLE,
                    USER_ID = p.Where(q => q.SOURCE_DATA_ID == p.Key).OrderBy(g => g.CREATE_TIME).FirstOrDefault().USER_ID,
                    CREATER_ID = p.Where(q => q.SOURCE_DATA_ID == p.Key).OrderBy(g => g.CREATE_TIME).FirstOrDefault().CREATER_ID,
                    CREATE_TIME = p.Where(q => q.SOURCE_DATA_ID == p.Key).OrderBy(g => g.CREATE_TIME).FirstOrDefault().CREATE_TIME,
                    SOURCE_FORMCODE = p.Where(q => q.SOURCE_DATA_ID == p.Key).OrderBy(g=>g.CREATE_TIME).FirstOrDefault().SOURCE_FORMCODE,
                    TABLE_NAME = p.Where(q => q.SOURCE_DATA_ID == p.Key).OrderBy(g => g.CREATE_TIME).FirstOrDefault().TABLE_NAME,
                    NOTICE_STATUS = p.Where(q => q.SOURCE_DATA_ID == p.Key && q.NOTICE_STATUS == 0).FirstOrDefault() != null ? 0 
                                    : p.Where(q => q.SOURCE_DATA_ID == p.Key && q.NOTICE_STATUS == 2).FirstOrDefault() != null ? 2 : 1
                }).ToList();

                // From here each task stands for one SOURCE_DATA_ID. Its title, user, creator,
                // time, form code and table come from that source's earliest notification. Its
                // status is 0 if any notification has 0, else 2 if any has 2, else 1; for example
                // statuses {1, 2, 0} give 0 and {1, 2} give 2.
                fileter.SelectField = new List<string> { "ID", "DEPARTMENT_ID" };
                var userIds = notificationTasks.Select(t => t.USER_ID).Distinct().ToList();
                // Only enabled users are loaded, so a task whose user is disabled or absent gets
                // no department fields.
                var userInfos = GetEntities<T_FM_USER>(t => userIds.Contains(t.ID) && t.ENABLE_STATUS == (int)FMEnableStatusEnum.启用, fileter).ToList();

                fileter.SelectField = new List<string> { "ID", "PARENT_ID", "DEPARTMENT_TYPE", "Nav_Parent" };
                // Nav_Parent is loaded with each department so a team's grandparent can be read
                // without another query.
                var departmentInfos = GetEntities<T_FM_DEPARTMENT>(t => t.ENABLE_STATUS == (int)FMEnableStatusEnum.启用, fileter, "Nav_Parent").ToList();

                if (notificationTasks.Any())
                {
                    notificationTasks.ForEach(t =>
                    {
                        var add = new T_BI_NOTIFICATION_TASK();
                        add.ORG_ID = pageFilter.OrgId;
                        add.SOURCE_DATA_ID = t.SOURCE_DATA_ID;
                        add.CREATE_USER_ID = t.CREATER_ID;
                        add.NOTICE_STATUS = t.NOTICE_STATUS;
                        add.NOTICE_TITLE = t.NOTICE_TITLE;
                        add.SOURCE_FORMCODE = t.SOURCE_FORMCODE;
                        add.CREATE_DATE = t.CREATE_TIME;
                        //人员
                        var user = userInfos.FirstOrDefault(m => m.ID == t.USER_ID);
                        // With no matching user, or a department that is not enabled, the row
                        // keeps only its task fields and module name.
                        if (user != null)
                        {
                            //部门
                            var depart = departmentInfos.FirstOrDefault(m => m.ID == user.DEPARTMENT_ID);
                            if (depart != null)
                            {
                                add.DEPARTMENT_ID = depart.ID;
                                // A team fills all three levels: itself, its parent as the shop,
                                // and its parent's parent as the dept. The dept stays null when
                                // the parent was not loaded. A workshop fills shop and dept, a
                                // department fills only dept, and any other type sets only
                                // DEPARTMENT_ID.
                                if (depart.DEPARTMENT_TYPE == (int)FMDepartmentType.班组)
                                {
                                    add.CLASS_DEPARTMENT_ID = depart.ID;
                                    add.SHOP_DEPARTMENT_ID = depart.PARENT_ID;
                                    add.DEPT_DEPARTMENT_ID = depart.Nav_Parent?.PARENT_ID;
                                }
                                else if (depart.DEPARTMENT_TYPE == (int)FMDepartmentType.车间)
                                {
                                    add.SHOP_DEPARTMENT_ID = depart.ID;
                                    add.DEPT_DEPARTMENT_ID = depart.PARENT_ID;
                                }
                                else if (depart.DEPARTMENT_TYPE == (int)FMDepartmentType.部门)
                                {
                                    add.DEPT_DEPARTMENT_ID = depart.ID;
                                }
                            }
                        }
                        //模块名称
                        if (t.SOURCE_FORMCODE.StartsWith("HM") || t.SOURCE_FORMCODE.StartsWith("hm"))
                        {
                            add.MOUDLE_NAME = "风险管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("FO") || t.SOURCE_FORMCODE.StartsWith("fo"))
                        {
                            add.MOUDLE_NAME = "作业现场管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("BS") || t.SOURCE_FORMCODE.StartsWith("bs"))
                        {
                            add.MOUDLE_NAME = "安全检查";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("LR") || t.SOURCE_FORMCODE.StartsWith("lr"))
                        {
                            add.MOUDLE_NAME = "法律法规与其他要求";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("SE") || t.SOURCE_FORMCODE.StartsWith("se"))
                        {
                            add.MOUDLE_NAME = "安全教育培训";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("PT") || t.SOURCE_FORMCODE.StartsWith("pt"))
                        {
                            add.MOUDLE_NAME = "方针与目标管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("PE") || t.SOURCE_FORMCODE.StartsWith("pe"))
                        {
                            add.MOUDLE_NAME = "绩效测量与评价";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("PR") || t.SOURCE_FORMCODE.StartsWith("pr"))
                        {
                            add.MOUDLE_NAME = "生产工艺管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("AE") || t.SOURCE_FORMCODE.StartsWith("ae"))
                        {
                            add.MOUDLE_NAME = "事故事件";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("OG") || t.SOURCE_FORMCODE.StartsWith("og"))
                        {
                            add.MOUDLE_NAME = "安全生产组织保障";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("TI") || t.SOURCE_FORMCODE.StartsWith("ti"))
                        {
                            add.MOUDLE_NAME = "安全投入、科技与工伤";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("OH") || t.SOURCE_FORMCODE.StartsWith("oh"))
                        {
                            add.MOUDLE_NAME = "职业卫生";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("CM") || t.SOURCE_FORMCODE.StartsWith("cm"))
                        {
                            add.MOUDLE_NAME = "应急管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("DM") || t.SOURCE_FORMCODE.StartsWith("dm"))
                        {
                            add.MOUDLE_NAME = "机电安全管理";
                        }
                        if (t.SOURCE_FORMCODE.StartsWith("SC") || t.SOURCE_FORMCODE.StartsWith("sc"))
                        {
                            // SC form codes are split by table: tables starting with T_SC_MT get
                            // one module name, all others, including a null table name, get the
                            // other.
                            if (t.TABLE_NAME != null && t.TABLE_NAME.StartsWith("T_SC_MT"))
                                add.MOUDLE_NAME = "会议管理";
                            else
                                add.MOUDLE_NAME = "标准化创建";
                        }
                        // The add goes into a list shared with the enclosing method, so all rows
                        // are written together in the single call below.
                        addTaskInfos.Add(add);
                    });
                }
                // The batch add runs inside the callback handed to UnifiedCommit and is skipped
                // when there is nothing to add.
                UnifiedCommit(() =>
                {
                    if (addTaskInfos != null && addTaskInfos.Any())
                        BantchAddEntityNoCommit(addTaskInfos);
                });

            }
            catch (Exception ex)
            {
                // The original exception is rethrown as the inner exception of one that carries
                // its message; the request path is added only when there is no stack trace.
                if (!string.IsNullOrEmpty(ex.StackTrace))
                    throw new Exception("错误日志：[Message]" + ex.Message, ex);
                else
                    throw new Exception("【" + HttpContext.Request.Path + "】" + "错误日志：[Message]" + ex.Message);
            }
            // Reached only when no exception was thrown; true does not mean any rows were added.
            return true;
        }

    }



}
