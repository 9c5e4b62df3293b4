/*
 * Generates hazard-management records for one organisation from its configuration rows, through
 * HTTP POST endpoints that return true whenever they finish without an exception. One endpoint
 * issues a risk evaluation plan when the org's evaluation schedule is due. It builds
 * per-department detail, area and identifying rows and hands their saving to a notification call
 * that also sends a notice to an approver. Two other endpoints turn free text into child rows:
 * full-width semicolon lists on operation links, and measure texts on hazards matched by name
 * against measure dictionaries. A daily endpoint acts only during hour 8 and creates license jobs
 * or job event records, with notices, for each user whose post is tied to a daily operation link.
 * The writing endpoints gather new rows in local lists and write them in one callback at the end;
 * updateHazard also adds new dictionary rows as it meets them.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.MS.Domain.Enums;
using System;
using NORNEZA.Utility;
using NORNEZA.MS.Domain.Entities.FO;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 危害管理
    /// </summary>  
    [Route("api/PP/HMController")]
    [TypeFilter(typeof(CustomActionFilterAttribute))]
    public class HMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        /// <summary>
        /// Creates the notices. CreateAnnualRiskEvaluatePlan calls SendNotificationTask and passes
        /// it the callback that adds the plan rows. everydayTask calls InsertUserNoticeTaskModel
        /// and saves the returned notices itself, together with its other rows.
        /// </summary>
        private IFMNotificationTaskService NotificationTaskService { get; set; }

        /// <summary>
        /// Hands out serial codes; everydayTask asks it for one code for each license job or job
        /// event record it creates.
        /// </summary>
        private IPFCodeRuleService CodeRuleService { get; set; }

        /// <summary>
        /// Used only by CreateAnnualRiskEvaluatePlan, to widen one department id into the list of
        /// ids whose risk and hazard rows count for that department.
        /// </summary>
        private IFMDepartmentService DepartmentService { get; set; }

        /// <summary>
        /// The three services arrive through constructor injection and are stored once; no endpoint
        /// replaces them afterwards.
        /// </summary>
        public HMController(IFMNotificationTaskService notificationTaskService, IPFCodeRuleService codeRuleService, IFMDepartmentService departmentService)
        {
            NotificationTaskService = notificationTaskService;
            CodeRuleService = codeRuleService;
            DepartmentService = departmentService;
        }

        /// <summary>
        /// 创建年度风险评价计划
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("CreateAnnualRiskEvaluatePlan")]
        public JsonActionResult<bool> CreateAnnualRiskEvaluatePlan([FromBody] KeywordFilter filter)
        {
            // Every path through the body that does not throw ends in return true, so true also
            // covers the cases where no schedule exists or no plan is due today.
            return SafeExecute(() =>
            {
                // Nullable org id, used for the new rows and for most queries; the
                // GetOrgId().Value call in the department loop throws if it is null.
                var orgId = filter.GetOrgId();
                // Only the first schedule row found for the org is used. When none exists, nothing
                // is built or written and the method still returns true.
                var schedule = GetEntities<T_HM_EVALUATION_SCHEDULE>(null, new BaseFilter(filter.GetOrgId())).FirstOrDefault();
                if (schedule != null)
                {

                    // Today's date as a short date string in the server's current culture,
                    // compared as text with the two schedule dates below.
                    var now = DateTime.Now.ToShortDateString();

                    var startDate = schedule.START_TIME.ToShortDateString();
                    // Copy of the stored start that the branches below move forward by one cycle.
                    // A Cycle value not listed here leaves it unchanged, so nextDate then equals
                    // startDate.
                    var time = schedule.START_TIME;
                    if (schedule.Cycle == HMCycleEnum.每周)
                    {
                        // Weekly adds seven days: a start on the 3rd gives a next date on the
                        // 10th.
                        time = time.AddDays(7);
                    }
                    else if (schedule.Cycle == HMCycleEnum.每月)
                    {
                        // Monthly uses AddMonths, which clamps to the last day of a shorter month:
                        // a start on the 31st of January gives the last day of February.
                        time = time.AddMonths(1);
                    }
                    else if (schedule.Cycle == HMCycleEnum.每季)
                    {
                        // Quarterly adds three months: a start on the 15th of January gives the
                        // 15th of April.
                        time = time.AddMonths(3);
                    }
                    else if (schedule.Cycle == HMCycleEnum.每年)
                    {
                        // Yearly adds one year and keeps the same day and month.
                        time = time.AddYears(1);
                    }
                    else if (schedule.Cycle == HMCycleEnum.只执行一次)
                    {
                        time = DateTime.MaxValue.Date;
                    }

                    // Short date string of the start moved on by one cycle. A schedule marked to
                    // run once moves to the last date there is, which marks it as run.
                    var nextDate = time.ToShortDateString();
                    // A plan is issued only on the stored start date, or on the date one cycle
                    // after it; a schedule marked to run once is issued on the first call. Both
                    // sides are short date strings in the same culture, so the time of day is
                    // ignored.
                    // Example: a start on the 10th with a monthly cycle matches on the 10th of
                    // this month and the 10th of next month.
                    if (now.Equals(startDate) || now.Equals(nextDate) || (schedule.Cycle == HMCycleEnum.只执行一次 && schedule.START_TIME != DateTime.MaxValue.Date))
                    {
                        // Moves the start forward in memory before any row is built; it is written
                        // back only by the UpdateEntityNoCommit call in the callback below.
                        // Example: a monthly schedule that starts on the 10th and runs on the 10th
                        // is saved with START_TIME on the 10th of next month. A second call on the
                        // same day then matches neither date.
                        schedule.START_TIME = time;
                        // New plan in state 未提交, dated now; RELEASE_USER_ID and CREATE_TIME are
                        // filled only after the approver is found further down.
                        var plan = new T_HM_EVALUATION_PLAN()
                        {
                            ID = Guid.NewGuid(),
                            EVALUATION_DATE = DateTime.Now,
                            STATUS = FOPreMeetingStatusEnum.未提交,
                            ORG_ID = filter.GetOrgId(),
                            DOCUMENT_NAME = "年度风险评价计划"
                        };
                        // These three lists collect the rows for every department and are written
                        // together inside the notification callback at the end; empty lists are
                        // skipped there.
                        List<T_HM_EVALUATION_DETAIL> riskEvaluationDetails = new List<T_HM_EVALUATION_DETAIL>();
                        List<T_HM_EVALUATION_DETAIL_IDENTIFYING> riskEvaluationDetailIdentifyings = new List<T_HM_EVALUATION_DETAIL_IDENTIFYING>();
                        List<T_HM_EVALUATION_DETAIL_AREA> riskEvaluationDetailAreas = new List<T_HM_EVALUATION_DETAIL_AREA>();
                        // Only departments of type Vice get detail rows, and each can yield at
                        // most one risk detail and one hazard detail.
                        IEnumerable<T_FM_DEPARTMENT> departments = GetEntities<T_FM_DEPARTMENT>(t => t.DEPARTMENT_TYPE == (int)FMDepartmentType.Vice, new BaseFilter(orgId));
                        // Filter shared by both list queries below; it names only the four columns
                        // that the per-department selections read.
                        var filterFields = new BaseFilter(orgId)
                        {
                            SelectField = new string[] { "AREA_ID", "LEVEL", "DEPARTMENT_LIABLE_ID", "IDENTIFYING_ID" }
                        };
                        #region 初始化清单
                        // Risk evaluation rows with STATUS 0 and a liable department, loaded once
                        // for the org and then filtered per department in memory.
                        var fengxianpingjia = GetEntities<T_HM_EVALUATE_RISK>(t => t.STATUS == 0 && t.DEPARTMENT_LIABLE_ID != null, filterFields);
                        // Hazard evaluation rows with the same STATUS and liable-department
                        // conditions, loaded once in the same way.
                        var weihaipingjia = GetEntities<T_HM_EVALUATE_HAZARD>(t => t.STATUS == 0 && t.DEPARTMENT_LIABLE_ID != null, filterFields);
                        #endregion


                        foreach (var department in departments)
                        {
                            // The list starts with the department itself. GetDepartmentIds
                            // receives the same id as a one-item list and adds further ids through
                            // ref. A row counts for this department when its liable department is
                            // any id in the list.
                            List<Guid> departmentIds = new List<Guid>();
                            departmentIds.Add(department.ID);
                            DepartmentService.GetDepartmentIds(filter.GetOrgId().Value, new List<Guid>() { department.ID }, ref departmentIds);

                            // Distinct area ids, levels and identifying ids of the risk rows that
                            // count for this department; each is a deferred query over the rows
                            // loaded above.
                            var areas = fengxianpingjia.Where(t => departmentIds.Contains(t.DEPARTMENT_LIABLE_ID.Value)).Select(t => t.AREA_ID).Distinct();
                            var levels = fengxianpingjia.Where(t => departmentIds.Contains(t.DEPARTMENT_LIABLE_ID.Value)).Select(t => t.LEVEL).Distinct();
                            var identifyings = fengxianpingjia.Where(t => departmentIds.Contains(t.DEPARTMENT_LIABLE_ID.Value)).Select(t => t.IDENTIFYING_ID).Distinct();
                            // Risk detail for the department, with a monthly cycle and no start or
                            // end time. It is charged to the department's USER_ID unless the
                            // department type is Care; then it goes to the user whose approve role
                            // carries the fixed role name.
                            T_HM_EVALUATION_DETAIL RiskEvaluationDetail1 = new T_HM_EVALUATION_DETAIL()
                            {
                                ID = Guid.NewGuid(),
                                ORG_ID = orgId,
                                PLAN_ID = plan.ID,
                                RISK_TYPE = HMRiskTypeEnmu.风险,
                                CHARGE_USER_ID = department.DEPARTMENT_TYPE == (int)FMDepartmentType.Care ? GetEntity<T_FM_USER>(t => t.Nav_ApproveRole.NAME == "安环部负责人").ID : department.USER_ID,
                                START_TIME = null,
                                END_TIME = null,
                                CYCLE = HMCycleEnum.每月

                            };
                            // Encodes the distinct levels as digits between underscores: Vice 0,
                            // Department 1, District 2, Care 3. Example: levels District then Care
                            // give "_2_3_". The order of the digits follows the order in which
                            // Distinct returns the levels.
                            string levelText = "_";
                            foreach (var item in levels)
                            {
                                if (item == FMDepartmentType.Care)
                                {
                                    levelText += "3_"; ;
                                }
                                else if (item == FMDepartmentType.Vice)
                                {
                                    levelText += "0_";
                                }
                                else if (item == FMDepartmentType.Department)
                                {
                                    levelText += "1_";
                                }
                                else if (item == FMDepartmentType.District)
                                {
                                    levelText += "2_";
                                }

                            }
                            // A value still equal to "_" means no risk row matched or none had a
                            // listed level. In that case the risk detail and its area and
                            // identifying rows are not added.
                            if (levelText != "_")
                            {
                                RiskEvaluationDetail1.LEVEL = levelText;
                                // One area row per distinct area id, tied to the risk detail
                                // through DETAIL_ID.
                                areas.ForEach(t =>
                                {
                                    T_HM_EVALUATION_DETAIL_AREA riskEvaluationDetailArea = new T_HM_EVALUATION_DETAIL_AREA();
                                    riskEvaluationDetailArea.ORG_ID = orgId;
                                    riskEvaluationDetailArea.DETAIL_ID = RiskEvaluationDetail1.ID;
                                    riskEvaluationDetailArea.AREA_ID = t.Value;
                                    riskEvaluationDetailAreas.Add(riskEvaluationDetailArea);
                                });
                                // One identifying row per distinct identifying id, tied to the
                                // same risk detail through DETAIL_ID.
                                identifyings.ForEach(t =>
                                {
                                    T_HM_EVALUATION_DETAIL_IDENTIFYING riskEvaluationDetailIdentifying = new T_HM_EVALUATION_DETAIL_IDENTIFYING();
                                    riskEvaluationDetailIdentifying.ORG_ID = orgId;
                                    riskEvaluationDetailIdentifying.DETAIL_ID = RiskEvaluationDetail1.ID;
                                    riskEvaluationDetailIdentifying.IDENTIFYING_ID = t.Value;
                                    riskEvaluationDetailIdentifyings.Add(riskEvaluationDetailIdentifying);
                                });
                                // The risk detail is added after its child rows, and only inside
                                // this branch.
                                riskEvaluationDetails.Add(RiskEvaluationDetail1);
                            }

                            // Same selection over the hazard rows, but without levels; hazard
                            // details always carry the fixed LEVEL "0".
                            var areas2 = weihaipingjia.Where(t => departmentIds.Contains(t.DEPARTMENT_LIABLE_ID.Value)).Select(t => t.AREA_ID).Distinct();
                            var identifyings2 = weihaipingjia.Where(t => departmentIds.Contains(t.DEPARTMENT_LIABLE_ID.Value)).Select(t => t.IDENTIFYING_ID).Distinct();

                            // Hazard detail for the department, charged to the department's
                            // USER_ID with the same monthly cycle and empty times as the risk
                            // detail.
                            T_HM_EVALUATION_DETAIL RiskEvaluationDetail2 = new T_HM_EVALUATION_DETAIL()
                            {
                                ID = Guid.NewGuid(),
                                LEVEL = "0",
                                ORG_ID = orgId,
                                PLAN_ID = plan.ID,
                                RISK_TYPE = HMRiskTypeEnmu.危害因素,
                                CHARGE_USER_ID = department.USER_ID,
                                START_TIME = null,
                                END_TIME = null,
                                CYCLE = HMCycleEnum.每月
                            };

                            // The hazard detail and its identifying rows are kept only when the
                            // distinct area query is not empty. With no areas, neither is added,
                            // even if identifying ids exist.
                            if (areas2.Any())
                            {
                                foreach (var item in areas2)
                                {
                                    T_HM_EVALUATION_DETAIL_AREA riskEvaluationDetailArea = new T_HM_EVALUATION_DETAIL_AREA();
                                    riskEvaluationDetailArea.ORG_ID = orgId;
                                    riskEvaluationDetailArea.DETAIL_ID = RiskEvaluationDetail2.ID;
                                    riskEvaluationDetailArea.AREA_ID = item.Value;
                                    riskEvaluationDetailAreas.Add(riskEvaluationDetailArea);
                                }
                                identifyings2.ForEach(t =>
                                {
                                    T_HM_EVALUATION_DETAIL_IDENTIFYING riskEvaluationDetailIdentifying = new T_HM_EVALUATION_DETAIL_IDENTIFYING();
                                    riskEvaluationDetailIdentifying.ORG_ID = orgId;
                                    riskEvaluationDetailIdentifying.DETAIL_ID = RiskEvaluationDetail2.ID;
                                    riskEvaluationDetailIdentifying.IDENTIFYING_ID = t;
                                    riskEvaluationDetailIdentifyings.Add(riskEvaluationDetailIdentifying);
                                });


                                riskEvaluationDetails.Add(RiskEvaluationDetail2);
                            }

                        }

                        // Approver who receives the notification and becomes the plan's
                        // RELEASE_USER_ID.
                        T_FM_USER entity = null;
                        // A set, non-empty APPROVE_ROLE_ID on the schedule picks the first user
                        // holding that role. Otherwise the user whose approve role has the fixed
                        // role name is used.
                        if (schedule.APPROVE_ROLE_ID != null && schedule.APPROVE_ROLE_ID != System.Guid.Empty)
                        {
                            entity = GetEntity<T_FM_USER>(t => t.APPROVE_ROLE_ID == schedule.APPROVE_ROLE_ID);
                        }
                        else
                        {
                            entity = GetEntity<T_FM_USER>(t => t.Nav_ApproveRole.NAME == "安环部负责人");
                        }
                        Guid userid;
                        string NAME;
                        if (entity != null)
                        {
                            // Id and name are copied out for the notification call; the plan's
                            // release user and creation time are set at the same moment.
                            userid = entity.ID;
                            NAME = entity.NAME;
                            plan.RELEASE_USER_ID = entity.ID;
                            plan.CREATE_TIME = DateTime.Now;
                        }
                        else
                        {
                            // With no approver the exception leaves the method before
                            // SendNotificationTask is reached, so the plan and detail rows are
                            // never handed to the callback.
                            throw new Exception("未找到安环部负责人!");
                        }
                        // The title is the current year followed by the cycle's description and
                        // fixed text. The notice starts now and is due at 23:59:59 one month
                        // later, built by parsing the short date back in the same culture.
                        // Example: called on the 10th of one month, the due time is 23:59:59 on
                        // the 10th of the next.
                        NotificationTaskService.SendNotificationTask(DateTime.Now.Year + schedule.Cycle.GetDescription() + "风险评价计划",
                                    plan.ID, filter.GetOrgId(), userid, NAME, DateTime.Now, DateTime.Parse(DateTime.Now.AddMonths(1).ToShortDateString() + " 23:59:59"), 0, "HM043", () =>
                                    {
                                        // The plan, the schedule's new START_TIME and all
                                        // collected detail rows are added only inside this
                                        // callback, which is handed to SendNotificationTask, not
                                        // before it.
                                        AddEntityNoCommit<T_HM_EVALUATION_PLAN>(plan);
                                        // Only the START_TIME column is written back for the
                                        // schedule; its other fields are left as stored.
                                        UpdateEntityNoCommit(schedule, new string[] { "START_TIME" });
                                        // The Any checks skip batch calls for empty lists, for
                                        // example when no Vice department had matching risk or
                                        // hazard rows.
                                        if (riskEvaluationDetails != null && riskEvaluationDetails.Any())
                                        {
                                            BantchAddEntityNoCommit<T_HM_EVALUATION_DETAIL>(riskEvaluationDetails);
                                        }
                                        if (riskEvaluationDetailIdentifyings != null && riskEvaluationDetailIdentifyings.Any())
                                        {
                                            BantchAddEntityNoCommit<T_HM_EVALUATION_DETAIL_IDENTIFYING>(riskEvaluationDetailIdentifyings);
                                        }
                                        if (riskEvaluationDetailAreas != null && riskEvaluationDetailAreas.Any())
                                        {
                                            BantchAddEntityNoCommit<T_HM_EVALUATION_DETAIL_AREA>(riskEvaluationDetailAreas);
                                        }
                                    });
                    }
                }


                // Reached when no schedule exists, when today matches neither date, or after the
                // notification call returns.
                return true;
            });
        }

        [HttpPost]
        [Route("updateEvaluateTime")]
        public JsonActionResult<bool> updateEvaluateTime([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {


                return true;
            });
        }


        /// <summary>
        /// Turns the semicolon lists on operation links into safe confirm, safe measure and deal
        /// measure rows, then marks each processed link so a later call skips it. All writes happen
        /// in one UnifiedCommit callback at the end.
        /// </summary>
        [HttpPost]
        [Route("updateOperationLink")]
        public JsonActionResult<bool> updateOperationLink([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // One list per child type; every row carries the OPERATION_LINK_ID of the link it
                // came from.
                List<T_HM_OPERATION_TASK_SAFE_CONFIRM> safeConfs = new List<T_HM_OPERATION_TASK_SAFE_CONFIRM>();
                List<T_HM_OPERATION_TASK_SAFE_MEASURE> safeMeas = new List<T_HM_OPERATION_TASK_SAFE_MEASURE>();
                List<T_HM_OPERATION_TASK_DEAL_MEASURE> dealMeas = new List<T_HM_OPERATION_TASK_DEAL_MEASURE>();
                // Only links whose IS_RUN is 0 are loaded. ToList keeps the same instances that
                // the loop changes and that the commit later batch-updates.
                var operationLink = GetEntities<T_HM_OPERATION_LINK>(t => t.IS_RUN == 0, new BaseFilter(filter.OrgId)).ToList();
                if (operationLink != null && operationLink.Any())
                {
                    foreach (var t in operationLink)
                    {
                        // The text is split on the full-width semicolon '；', and
                        // RemoveEmptyEntries drops empty pieces. Example: "A；B；；C" gives three
                        // rows, named A, B and C.
                        if (!string.IsNullOrEmpty(t.SafeConfirmsStr))
                        {
                            var arr = t.SafeConfirmsStr.Split(new char[] { '；' }, StringSplitOptions.RemoveEmptyEntries);
                            if (arr.Length > 0)
                            {
                                foreach (var item in arr)
                                {
                                    T_HM_OPERATION_TASK_SAFE_CONFIRM entity = new T_HM_OPERATION_TASK_SAFE_CONFIRM();
                                    entity.ORG_ID = filter.OrgId;
                                    entity.OPERATION_LINK_ID = t.ID;
                                    if (item.Contains("；"))
                                    {
                                        var arr1 = item.Split(new char[] { '；' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (arr1.Length > 0)
                                        {
                                            entity.NAME = arr1[1];
                                            entity.NUM = int.Parse(arr1[0]);
                                        }
                                        else
                                        {
                                            entity.NAME = item;
                                            entity.NUM = 1;
                                        }
                                    }
                                    else
                                    {
                                        // A piece without the separator keeps its whole text as
                                        // NAME and gets NUM 1.
                                        entity.NAME = item;
                                        entity.NUM = 1;
                                    }
                                    safeConfs.Add(entity);
                                }
                            }
                        }

                        // Safe measures use the same split and naming as safe confirms, but go
                        // into their own list.
                        if (!string.IsNullOrEmpty(t.SafeMeasuresStr))
                        {
                            var arr = t.SafeMeasuresStr.Split(new char[] { '；' }, StringSplitOptions.RemoveEmptyEntries);
                            if (arr.Length > 0)
                            {
                                foreach (var item in arr)
                                {
                                    T_HM_OPERATION_TASK_SAFE_MEASURE entity = new T_HM_OPERATION_TASK_SAFE_MEASURE();
                                    entity.ORG_ID = filter.OrgId;
                                    entity.OPERATION_LINK_ID = t.ID;
                                    if (item.Contains("；"))
                                    {
                                        var arr1 = item.Split(new char[] { '；' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (arr1.Length > 0)
                                        {
                                            entity.NAME = arr1[1];
                                            entity.NUM = int.Parse(arr1[0]);
                                        }
                                        else
                                        {
                                            entity.NAME = item;
                                            entity.NUM = 1;
                                        }
                                    }
                                    else
                                    {
                                        entity.NAME = item;
                                        entity.NUM = 1;
                                    }
                                    safeMeas.Add(entity);
                                }
                            }
                        }

                        // Deal measures use the same split and naming again, into the third list.
                        if (!string.IsNullOrEmpty(t.DealMeasuresStr))
                        {
                            var arr = t.DealMeasuresStr.Split(new char[] { '；' }, StringSplitOptions.RemoveEmptyEntries);
                            if (arr.Length > 0)
                            {
                                foreach (var item in arr)
                                {
                                    T_HM_OPERATION_TASK_DEAL_MEASURE entity = new T_HM_OPERATION_TASK_DEAL_MEASURE();
                                    entity.ORG_ID = filter.OrgId;
                                    entity.OPERATION_LINK_ID = t.ID;
                                    if (item.Contains("；"))
                                    {
                                        var arr1 = item.Split(new char[] { '；' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (arr1.Length > 0)
                                        {
                                            entity.NAME = arr1[1];
                                            entity.NUM = int.Parse(arr1[0]);
                                        }
                                        else
                                        {
                                            entity.NAME = item;
                                            entity.NUM = 1;
                                        }
                                    }
                                    else
                                    {
                                        entity.NAME = item;
                                        entity.NUM = 1;
                                    }
                                    dealMeas.Add(entity);
                                }
                            }
                        }
                        // Marks the link with 不可用 in IS_RUN, the field the load at the top
                        // compares with 0. The change is written by the batch update in the commit
                        // below.
                        t.IS_RUN = DisableStatusEnum.不可用;
                    }
                }

                // Writes the updated links and the three child lists in one callback, skipping
                // empty lists. Confirms and safe measures go through BantchSave; deal measures go
                // through BantchAdd.
                UnifiedCommit(() =>
                {

                    if (operationLink != null && operationLink.Any())
                        BantchUpdateEntityNoCommit<T_HM_OPERATION_LINK>(operationLink);

                    if (safeConfs != null && safeConfs.Any())
                        BantchSaveEntityNoCommit<T_HM_OPERATION_TASK_SAFE_CONFIRM>(safeConfs);

                    if (safeMeas != null && safeMeas.Any())
                        BantchSaveEntityNoCommit<T_HM_OPERATION_TASK_SAFE_MEASURE>(safeMeas);

                    if (dealMeas != null && dealMeas.Any())
                        BantchAddEntityNoCommit<T_HM_OPERATION_TASK_DEAL_MEASURE>(dealMeas);

                });

                return true;
            });
        }

        /// <summary>
        /// Links each hazard with STATUS 0 to measure dictionary rows. Five measure texts are
        /// matched by name against the dictionaries, and a dictionary row is created when no name
        /// matches.
        /// </summary>
        [HttpPost]
        [Route("updateHazard")]
        public JsonActionResult<bool> updateHazard([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                // One list of join rows per measure kind; each join row ties a hazard, through
                // EVALUATE_HAZARD_ID, to one dictionary row.
                List<T_HM_EVALUATE_HAZARD_INDIVIDUAL_MEASURES> addINDIVIDUAL = new List<T_HM_EVALUATE_HAZARD_INDIVIDUAL_MEASURES>();
                List<T_HM_EVALUATE_HAZARD_ENGINEERING_MEASURES> addENGINEERING = new List<T_HM_EVALUATE_HAZARD_ENGINEERING_MEASURES>();
                List<T_HM_EVALUATE_HAZARD_MANAGEMENT_MEASURES> addMANAGEMENT = new List<T_HM_EVALUATE_HAZARD_MANAGEMENT_MEASURES>();
                List<T_HM_EVALUATE_HAZARD_EDUCATION_MEASURES> addEDUCATION = new List<T_HM_EVALUATE_HAZARD_EDUCATION_MEASURES>();
                List<T_HM_EVALUATE_HAZARD_EMERGENCY_MEASURES> addEMERGENCY = new List<T_HM_EVALUATE_HAZARD_EMERGENCY_MEASURES>();

                // The five dictionaries, limited to rows not marked deleted, are loaded before the
                // loop and searched by name for every hazard.
                var individualMeasures = GetEntities<T_HM_INDIVIDUAL_MEASURES>(t => t.IS_DELETED == false, new BaseFilter(filter.OrgId));
                var engineeringMeasures = GetEntities<T_HM_ENGINEERING_MEASURES>(t => t.IS_DELETED == false, new BaseFilter(filter.OrgId));
                var managementMeasures = GetEntities<T_HM_MANAGEMENT_MEASURES>(t => t.IS_DELETED == false, new BaseFilter(filter.OrgId));
                var educationMeasures = GetEntities<T_HM_EDUCATION_MEASURES>(t => t.IS_DELETED == false, new BaseFilter(filter.OrgId));
                var emergencyMeasures = GetEntities<T_HM_EMERGENCY_MEASURES>(t => t.IS_DELETED == false, new BaseFilter(filter.OrgId));
                // Only hazards with STATUS 0 are processed; ToList fixes the set before the loop
                // starts.
                var hazards = GetEntities<T_HM_EVALUATE_HAZARD>(t => t.STATUS == 0, new BaseFilter(filter.OrgId)).ToList();
                if (hazards != null && hazards.Any())
                {
                    foreach (var item in hazards)
                    {
                        // A null or empty text adds nothing for this kind; any other text yields
                        // exactly one join row.
                        if (!string.IsNullOrEmpty(item.IndividualMeasuresStr))
                        {
                            // The whole text must equal a dictionary NAME; the first matching
                            // dictionary row is used.
                            var individualMeasure = individualMeasures.FirstOrDefault(t => t.NAME == item.IndividualMeasuresStr);
                            T_HM_EVALUATE_HAZARD_INDIVIDUAL_MEASURES RHM = new T_HM_EVALUATE_HAZARD_INDIVIDUAL_MEASURES();
                            RHM.ORG_ID = filter.OrgId;
                            RHM.EVALUATE_HAZARD_ID = item.ID;
                            // No dictionary row has this text, so a new one is made with a fresh
                            // id for the org and passed to AddEntity at once. The join row waits
                            // for the commit at the end.
                            if (individualMeasure == null)
                            {
                                var entity = new T_HM_INDIVIDUAL_MEASURES()
                                {
                                    ID = Guid.NewGuid(),
                                    NAME = item.IndividualMeasuresStr,
                                    ORG_ID = filter.GetOrgId()
                                };
                                RHM.INDIVIDUAL_MEASURES_ID = entity.ID;
                                AddEntity(entity);
                            }
                            else
                            {
                                RHM.INDIVIDUAL_MEASURES_ID = individualMeasure.ID;
                            }
                            addINDIVIDUAL.Add(RHM);
                        }

                        // Engineering measures follow the same match-or-create steps as individual
                        // measures.
                        if (!string.IsNullOrEmpty(item.EngineeringMeasuresStr))
                        {
                            var engineeringMeasure = engineeringMeasures.FirstOrDefault(t => t.NAME == item.EngineeringMeasuresStr);
                            T_HM_EVALUATE_HAZARD_ENGINEERING_MEASURES RHME = new T_HM_EVALUATE_HAZARD_ENGINEERING_MEASURES();
                            RHME.ORG_ID = filter.OrgId;
                            RHME.EVALUATE_HAZARD_ID = item.ID;
                            if (engineeringMeasure == null)
                            {
                                var entity = new T_HM_ENGINEERING_MEASURES()
                                {
                                    ID = Guid.NewGuid(),
                                    NAME = item.EngineeringMeasuresStr,
                                    ORG_ID = filter.GetOrgId()
                                };
                                RHME.ENGINEERING_MEASURES_ID = entity.ID;
                                AddEntity(entity);
                            }
                            else
                            {
                                RHME.ENGINEERING_MEASURES_ID = engineeringMeasure.ID;
                            }
                            addENGINEERING.Add(RHME);
                        }

                        // Management measures follow the same match-or-create steps.
                        if (!string.IsNullOrEmpty(item.ManagementMeasuresStr))
                        {
                            var managementMeasure = managementMeasures.FirstOrDefault(t => t.NAME == item.ManagementMeasuresStr);
                            T_HM_EVALUATE_HAZARD_MANAGEMENT_MEASURES RHMM = new T_HM_EVALUATE_HAZARD_MANAGEMENT_MEASURES();
                            RHMM.ORG_ID = filter.OrgId;
                            RHMM.EVALUATE_HAZARD_ID = item.ID;
                            if (managementMeasure == null)
                            {
                                var entity = new T_HM_MANAGEMENT_MEASURES()
                                {
                                    ID = Guid.NewGuid(),
                                    NAME = item.ManagementMeasuresStr,
                                    ORG_ID = filter.GetOrgId()
                                };
                                RHMM.MANAGEMENT_MEASURES_ID = entity.ID;
                                AddEntity(entity);
                            }
                            else
                            {
                                RHMM.MANAGEMENT_MEASURES_ID = managementMeasure.ID;
                            }
                            addMANAGEMENT.Add(RHMM);
                        }

                        // Education measures are read from EducationTrainingMeasuresStr and follow
                        // the same steps.
                        if (!string.IsNullOrEmpty(item.EducationTrainingMeasuresStr))
                        {
                            var educationMeasure = educationMeasures.FirstOrDefault(t => t.NAME == item.EducationTrainingMeasuresStr);
                            T_HM_EVALUATE_HAZARD_EDUCATION_MEASURES RHEH = new T_HM_EVALUATE_HAZARD_EDUCATION_MEASURES();
                            RHEH.ORG_ID = filter.OrgId;
                            RHEH.EVALUATE_HAZARD_ID = item.ID;
                            if (educationMeasure == null)
                            {
                                var entity = new T_HM_EDUCATION_MEASURES()
                                {
                                    ID = Guid.NewGuid(),
                                    NAME = item.EducationTrainingMeasuresStr,
                                    ORG_ID = filter.GetOrgId()
                                };
                                RHEH.EDUCATION_MEASURES_ID = entity.ID;
                                AddEntity(entity);
                            }
                            else
                            {
                                RHEH.EDUCATION_MEASURES_ID = educationMeasure.ID;
                            }
                            addEDUCATION.Add(RHEH);
                        }

                        // Emergency measures are read from EmergencyDisposalMeasuresStr and follow
                        // the same steps.
                        if (!string.IsNullOrEmpty(item.EmergencyDisposalMeasuresStr))
                        {
                            var emergencyMeasure = emergencyMeasures.FirstOrDefault(t => t.NAME == item.EmergencyDisposalMeasuresStr);
                            T_HM_EVALUATE_HAZARD_EMERGENCY_MEASURES RHEM = new T_HM_EVALUATE_HAZARD_EMERGENCY_MEASURES();
                            RHEM.ORG_ID = filter.OrgId;
                            RHEM.EVALUATE_HAZARD_ID = item.ID;
                            if (emergencyMeasure == null)
                            {
                                var entity = new T_HM_EMERGENCY_MEASURES()
                                {
                                    ID = Guid.NewGuid(),
                                    NAME = item.EmergencyDisposalMeasuresStr,
                                    ORG_ID = filter.GetOrgId()
                                };
                                RHEM.EMERGENCY_MEASURES_ID = entity.ID;
                                AddEntity(entity);
                            }
                            else
                            {
                                RHEM.EMERGENCY_MEASURES_ID = emergencyMeasure.ID;
                            }
                            addEMERGENCY.Add(RHEM);
                        }
                    }
                }
                // Join rows for all five kinds are added in one callback, each list only when it
                // is non-empty. The dictionary rows were already passed to AddEntity during the
                // loop.
                UnifiedCommit(() =>
                {
                    if (addINDIVIDUAL != null && addINDIVIDUAL.Any())
                        BantchAddEntityNoCommit<T_HM_EVALUATE_HAZARD_INDIVIDUAL_MEASURES>(addINDIVIDUAL);
                    if (addENGINEERING != null && addENGINEERING.Any())
                        BantchAddEntityNoCommit<T_HM_EVALUATE_HAZARD_ENGINEERING_MEASURES>(addENGINEERING);
                    if (addMANAGEMENT != null && addMANAGEMENT.Any())
                        BantchAddEntityNoCommit<T_HM_EVALUATE_HAZARD_MANAGEMENT_MEASURES>(addMANAGEMENT);
                    if (addEDUCATION != null && addEDUCATION.Any())
                        BantchAddEntityNoCommit<T_HM_EVALUATE_HAZARD_EDUCATION_MEASURES>(addEDUCATION);
                    if (addEMERGENCY != null && addEMERGENCY.Any())
                        BantchAddEntityNoCommit<T_HM_EVALUATE_HAZARD_EMERGENCY_MEASURES>(addEMERGENCY);
                });


                return true;
            });
        }

        #region 每日任务

        /// <summary>
        /// Works on daily operation links. For each user on a linked post it creates either a
        /// crucial license job or a daily job event record, with copies of the link's confirm and
        /// measure rows and a notice due 24 hours later. Everything is saved in one commit.
        /// </summary>
        [HttpPost]
        [Route("everydayTask")]
        public JsonActionResult<bool> everydayTask([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {

                // Parent rows, notices and job event child rows, filled across all users and links
                // before anything is written.
                List<T_FO_CRUCIAL_LICENSE_JOB> jobs = new List<T_FO_CRUCIAL_LICENSE_JOB>();
                List<T_FO_JOB_EVENT_RECORD> records = new List<T_FO_JOB_EVENT_RECORD>();
                List<T_FM_NOTIFICATION_TASK> notices = new List<T_FM_NOTIFICATION_TASK>();
                List<T_FO_JOB_EVENT_PERSON> persons = new List<T_FO_JOB_EVENT_PERSON>();
                List<T_FO_JOB_EVENT_DETAIL> details = new List<T_FO_JOB_EVENT_DETAIL>();
                List<T_FO_JOB_EVENT_FLOW> flows = new List<T_FO_JOB_EVENT_FLOW>();
                List<T_FO_JOB_EVENT_MEASURE> measures = new List<T_FO_JOB_EVENT_MEASURE>();

                // Child rows of the license jobs, tied to their job through
                // CRUCIAL_LICENSE_JOB_ID.
                List<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM> jobDetails = new List<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM>();
                List<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE> jobFlows = new List<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE>();
                List<T_FO_CRUCIAL_LICENSE_DEAL_MEASURE> jobMeasures = new List<T_FO_CRUCIAL_LICENSE_DEAL_MEASURE>();
                // Work is done only when the server's local hour is 8. A call at any other hour
                // commits nothing and still returns true, and two calls within that hour each
                // create their own set of rows.
                if (DateTime.Now.Hour == 8)
                {
                    // Daily-cycle links with STATUS 0, loaded with their permit type and three
                    // child collections, which are copied below.
                    var links = GetEntities<T_HM_OPERATION_LINK>(t => t.CYCLE_TYPE == CycleEnum.每日 && t.STATUS == 0, new BaseFilter(filter.OrgId), "Nav_WorkPermitType",
                                                                                                                                                                                                             "Nav_SafeConfirms",
                                                                                                                                                                                                             "Nav_SafeMeasures",
                                                                                                                                                                                                             "Nav_DealMeasures");
                    if (links != null && links.Any())
                    {
                        List<Guid> linkIds = links.Select(t => t.ID).ToList();
                        // Post assignments of the loaded links; with none, no user is looked up
                        // and nothing is made.
                        var linksPosts = GetEntities<T_HM_OPERATION_LINK_POST>(t => linkIds.Contains(t.OPERATION_LINK_ID), new BaseFilter(filter.OrgId));

                        if (linksPosts != null && linksPosts.Any())
                        {

                            // Distinct post ids across those assignments, used to find the users
                            // below.
                            List<Guid?> postIds = linksPosts.Select(t => t.POST_ID).Distinct().ToList();

                            // Enabled users whose department exists and is not of District type,
                            // and whose person record holds one of those posts. Nav_Person is
                            // included because its POST_ID is read for every user below.
                            var users = GetEntities<T_FM_USER>(t => t.Nav_Department != null
                                                                 && t.Nav_Department.DEPARTMENT_TYPE != (int)FMDepartmentType.District
                                                                 && t.Nav_Person != null
                                                                 && postIds.Contains(t.Nav_Person.POST_ID)
                                                                 && t.ENABLE_STATUS == (int)EnableStatus.Enable,
                                                                  new BaseFilter(filter.OrgId) { }, "Nav_Person");

                            if (users != null && users.Any())
                            {
                                foreach (var user in users)
                                {
                                    // Ids of the links tied to this user's post.
                                    List<Guid> postLinkIds = linksPosts.Where(t => t.POST_ID == user.Nav_Person.POST_ID).Select(m => m.OPERATION_LINK_ID).ToList();


                                    // The loaded links limited to those ids; each loaded link
                                    // appears at most once, even when several post rows tie it to
                                    // the same post.
                                    var _links = links.Where(t => postLinkIds.Contains(t.ID)).Distinct().ToList();
                                    if (_links != null && _links.Any())
                                    {
                                        foreach (var link in _links)
                                        {
                                            // License branch: the link has a permit type not named
                                            // "无", or one named "无" with IS_IMPORTANT 1. A link
                                            // with no permit type at all never takes this branch.
                                            if (link != null && link.Nav_WorkPermitType != null && link.Nav_WorkPermitType.NAME != "无"
                                                || (link.Nav_WorkPermitType != null && link.Nav_WorkPermitType.NAME == "无" && link.IS_IMPORTANT == 1))
                                            {
                                                // One serial is requested per job; the returned text
                                                // is split on commas, and the first part becomes the
                                                // job code.
                                                var code = CodeRuleService.NewGenSerial(new SystemCodeFilter() { CodeType = (int)CodeMenuEnum.关键作业许可票, Count = 1, OrgId = link.ORG_ID });
                                                var codes = code.Split(',');

                                                // Automatically created job (IS_AUTO 1), applied for
                                                // by this user, taking its operation step and audit
                                                // level from the link.
                                                T_FO_CRUCIAL_LICENSE_JOB job = new T_FO_CRUCIAL_LICENSE_JOB();


                                                job.CODE = codes[0];
                                                job.ORG_ID = link.ORG_ID;
                                                job.APPLY_USER_ID = user.ID;
                                                job.IS_AUTO = 1;
                                                job.OPERATION_STEP_ID = link.OPERATION_STEP_ID;
                                                job.AUDIT_LEVEL = link.AUDIT_LEVEL;
                                                jobs.Add(job);

                                                // Each of the link's safe confirms becomes a license
                                                // row with the same NAME, ORG_ID and NUM.
                                                if (link != null && link.Nav_SafeConfirms != null && link.Nav_SafeConfirms.Any())
                                                {
                                                    link.Nav_SafeConfirms.ForEach(t =>
                                                    {
                                                        T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM entity = new T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM();
                                                        entity.CRUCIAL_LICENSE_JOB_ID = job.ID;
                                                        entity.NAME = t.NAME;
                                                        entity.ORG_ID = t.ORG_ID;
                                                        entity.NUM = t.NUM;
                                                        jobDetails.Add(entity);
                                                    });
                                                }

                                                // Safe measures are copied into license rows in the
                                                // same way.
                                                if (link != null && link.Nav_SafeMeasures != null && link.Nav_SafeMeasures.Any())
                                                {
                                                    link.Nav_SafeMeasures.ForEach(t =>
                                                    {
                                                        T_FO_CRUCIAL_LICENSE_SAFE_MEASURE entity = new T_FO_CRUCIAL_LICENSE_SAFE_MEASURE();
                                                        entity.CRUCIAL_LICENSE_JOB_ID = job.ID;
                                                        entity.NAME = t.NAME;
                                                        entity.ORG_ID = t.ORG_ID;
                                                        entity.NUM = t.NUM;
                                                        jobFlows.Add(entity);
                                                    });
                                                }

                                                // Deal measures are copied into license rows in the
                                                // same way.
                                                if (link != null && link.Nav_DealMeasures != null && link.Nav_DealMeasures.Any())
                                                {
                                                    link.Nav_DealMeasures.ForEach(t =>
                                                    {
                                                        T_FO_CRUCIAL_LICENSE_DEAL_MEASURE entity = new T_FO_CRUCIAL_LICENSE_DEAL_MEASURE();
                                                        entity.CRUCIAL_LICENSE_JOB_ID = job.ID;
                                                        entity.NAME = t.NAME;
                                                        entity.ORG_ID = t.ORG_ID;
                                                        entity.NUM = t.NUM;
                                                        jobMeasures.Add(entity);
                                                    });
                                                }

                                                // The notice for the applying user runs from now
                                                // until 24 hours later. It is only collected here
                                                // and is saved with the other rows in the commit.
                                                var noice = NotificationTaskService.InsertUserNoticeTaskModel("关键许可作业票", job.ID, link.ORG_ID, user.ID, user.NAME, DateTime.Now, DateTime.Now.AddHours(24), 0, "FO017");
                                                notices.Add(noice);


                                            }

                                            // Record branch: the link has no permit type or one
                                            // named "无", and IS_IMPORTANT is 0. A link with no
                                            // permit type and IS_IMPORTANT 1 matches neither
                                            // branch and yields nothing.
                                            if (link != null && (link.Nav_WorkPermitType == null || (link.Nav_WorkPermitType != null && link.Nav_WorkPermitType.NAME == "无"))
                                                && link.IS_IMPORTANT == 0)
                                            {
                                                // A serial of the daily job record type; the first
                                                // comma-separated part becomes the record code.
                                                var code = CodeRuleService.NewGenSerial(new SystemCodeFilter() { CodeType = (int)CodeMenuEnum.每日作业活动记录表, Count = 1, OrgId = link.ORG_ID });
                                                var codes = code.Split(',');

                                                T_FO_JOB_EVENT_RECORD record = new T_FO_JOB_EVENT_RECORD();
                                                record.CODE = codes[0];
                                                record.ORG_ID = link.ORG_ID;
                                                record.OPERATION_STEP_ID = link.OPERATION_STEP_ID;
                                                // Today's date at midnight, stored as text in the
                                                // server's current culture.
                                                record.JOB_DATE = DateTime.Now.Date.ToString();
                                                records.Add(record);

                                                // Every loaded user on the same post, this user
                                                // included, becomes a person of the record. Example:
                                                // users A and B share a post tied to one such link,
                                                // so two records are made, one per user. Each lists
                                                // both A and B, which gives four person rows in all.
                                                var _users = users.Where(t => t.Nav_Person.POST_ID == user.Nav_Person.POST_ID).Select(m => m.ID).ToList();
                                                if (_users != null && _users.Any())
                                                {
                                                    _users.ForEach(t =>
                                                    {
                                                        T_FO_JOB_EVENT_PERSON entity = new T_FO_JOB_EVENT_PERSON();
                                                        entity.USER_ID = t;
                                                        entity.JOB_EVENT_RECORD_ID = record.ID;
                                                        entity.ORG_ID = link.ORG_ID;
                                                        persons.Add(entity);
                                                    });
                                                }

                                                // Each safe confirm becomes an unconfirmed detail
                                                // row, with its name in SafeConfirmsStr and the same
                                                // NUM.
                                                if (link != null && link.Nav_SafeConfirms != null && link.Nav_SafeConfirms.Any())
                                                {
                                                    link.Nav_SafeConfirms.ForEach(t =>
                                                    {
                                                        T_FO_JOB_EVENT_DETAIL entity = new T_FO_JOB_EVENT_DETAIL();
                                                        entity.JOB_EVENT_RECORD_ID = record.ID;
                                                        entity.SafeConfirmsStr = t.NAME;
                                                        entity.IS_CONFIRM = false;
                                                        entity.ORG_ID = t.ORG_ID;
                                                        entity.NUM = t.NUM;
                                                        details.Add(entity);
                                                    });
                                                }

                                                // Safe measures become unconfirmed flow rows in the
                                                // same way, with the name in SafeMeasuresStr.
                                                if (link != null && link.Nav_SafeMeasures != null && link.Nav_SafeMeasures.Any())
                                                {
                                                    link.Nav_SafeMeasures.ForEach(t =>
                                                    {
                                                        T_FO_JOB_EVENT_FLOW entity = new T_FO_JOB_EVENT_FLOW();
                                                        entity.JOB_EVENT_RECORD_ID = record.ID;
                                                        entity.SafeMeasuresStr = t.NAME;
                                                        entity.IS_CONFIRM = false;
                                                        entity.ORG_ID = t.ORG_ID;
                                                        entity.NUM = t.NUM;
                                                        flows.Add(entity);
                                                    });
                                                }

                                                // Deal measures become unconfirmed measure rows in
                                                // the same way, with the name in DealMeasuresStr.
                                                if (link != null && link.Nav_DealMeasures != null && link.Nav_DealMeasures.Any())
                                                {
                                                    link.Nav_DealMeasures.ForEach(t =>
                                                    {
                                                        T_FO_JOB_EVENT_MEASURE entity = new T_FO_JOB_EVENT_MEASURE();
                                                        entity.JOB_EVENT_RECORD_ID = record.ID;
                                                        entity.DealMeasuresStr = t.NAME;
                                                        entity.IS_CONFIRM = false;
                                                        entity.ORG_ID = t.ORG_ID;
                                                        entity.NUM = t.NUM;
                                                        measures.Add(entity);
                                                    });
                                                }

                                                // Notice for this user only, again due 24 hours
                                                // later; the other persons on the record get no
                                                // notice from this step.
                                                var noice = NotificationTaskService.InsertUserNoticeTaskModel("作业活动记录表(一般作业)", record.ID, link.ORG_ID, user.ID, user.NAME, DateTime.Now, DateTime.Now.AddHours(24), 0, "FO015");
                                                notices.Add(noice);

                                            }
                                        }
                                    }

                                }
                            }
                        }

                    }
                }

                // Records and jobs are saved first, then notices, then the child rows; each list
                // is saved only when it is non-empty.
                UnifiedCommit(() =>
                {
                    if (records != null && records.Any())
                        BantchSaveEntityNoCommit<T_FO_JOB_EVENT_RECORD>(records);
                    if (jobs != null && jobs.Any())
                        BantchSaveEntityNoCommit<T_FO_CRUCIAL_LICENSE_JOB>(jobs);
                    if (notices != null && notices.Any())
                        BantchSaveEntityNoCommit<T_FM_NOTIFICATION_TASK>(notices);
                    if (persons != null && persons.Any())
                        BantchSaveEntityNoCommit<T_FO_JOB_EVENT_PERSON>(persons);
                    if (details != null && details.Any())
                        BantchSaveEntityNoCommit<T_FO_JOB_EVENT_DETAIL>(details);
                    if (flows != null && flows.Any())
                        BantchSaveEntityNoCommit<T_FO_JOB_EVENT_FLOW>(flows);
                    if (measures != null && measures.Any())
                        BantchSaveEntityNoCommit<T_FO_JOB_EVENT_MEASURE>(measures);
                    if (jobDetails != null && jobDetails.Any())
                        BantchSaveEntityNoCommit<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM>(jobDetails);
                    if (jobFlows != null && jobFlows.Any())
                        BantchSaveEntityNoCommit<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE>(jobFlows);
                    if (jobMeasures != null && jobMeasures.Any())
                        BantchSaveEntityNoCommit<T_FO_CRUCIAL_LICENSE_DEAL_MEASURE>(jobMeasures);
                });

                // True is returned whether or not any row was made, including calls outside hour
                // 8.
                return true;
            });
        }


        #endregion


    }
}
