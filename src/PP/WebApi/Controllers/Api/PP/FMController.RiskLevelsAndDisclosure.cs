/*
 * Rebuilds an organization's risk-level statistics and generates technical disclosure records for
 * published crucial license jobs, as two POST actions on FMController. getRiskType reads the
 * organization's evaluated risks and counts them by mine type and level, and again by mine type,
 * department and level. It adds zero rows for missing level and production-unit pairs, then
 * replaces both statistics tables in one commit. ExecuteJob finds published jobs that have no live
 * disclosure yet and adds a disclosure header plus person rows for each. Both actions run inside
 * SafeExecute and rethrow any failure wrapped in a new exception that carries the original
 * message.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Api;
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Utility;
using NORNEZA.WebApi.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;


namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// 标签配置表
    /// </summary>
    public partial class FMController : AuthorizeApiController<T_FM_BASE_CONFIG>
    {
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("getRiskType")]
        public JsonActionResult<bool> getRiskType([FromBody] KeywordFilter filter)
        {
            return SafeExecute(() =>
            {
                try
                {
                    // refreshOrgId is captured once, so the delete predicates inside UnifiedCommit
                    // compare against a plain local value; the rows built below call
                    // filter.GetOrgId() themselves.
                    var refreshOrgId = filter.GetOrgId();
                    List<T_BI_RISK_LEVEL1> risk1s = new List<T_BI_RISK_LEVEL1>();
                    List<T_BI_RISK_LEVEL2> risk2s = new List<T_BI_RISK_LEVEL2>();
                    //根据企业id进行刷新数据 先查询出企业所有的风险等级评估数据
                    BaseFilter baseFilter = new BaseFilter(filter.GetOrgId());
                    baseFilter.SelectField = new[] { "MineType", "EVALUATE_LEVEL", "DEPARTMENT_LIABLE_ID" };
                    baseFilter.Include = new[] { "Nav_DepartmentLiable" };
                    // Only the three fields the grouping needs are selected. The predicate drops
                    // risks whose MineType is null or zero, which is why MineType.Value below
                    // cannot throw.
                    var allriskinfo = GetEntities<T_HM_EVALUATE_RISK>(t => t.MineType != null && t.MineType != 0, baseFilter);
                    //根据井口类型分组 统计各个风险等级的数量 先查询出整个企业各个井口的风险等级数据
                    var deptriskinfo = allriskinfo.GroupBy(risk => new { risk.MineType, risk.EVALUATE_LEVEL })
                            .Select(g => new { g.Key.MineType, g.Key.EVALUATE_LEVEL, Count = g.Count(r => r.EVALUATE_LEVEL != null) });
                    // Each group counts only rows with a non-null EVALUATE_LEVEL, so a group whose
                    // level is null yields a row with a null RiskType and RiskCount 0. Example:
                    // risks (mine 1, A), (mine 1, A), (mine 1, B) give level-1 rows (1, A, 2) and
                    // (1, B, 1). deptriskinfo is a deferred query and is evaluated again by the
                    // padding loop below.
                    foreach (var v in deptriskinfo)//再按井口和风险等级分组 统计数量 通过sql分组比较困难 以下循环操作
                    {
                        T_BI_RISK_LEVEL1 level1 = new T_BI_RISK_LEVEL1();
                        level1.MineType = v.MineType.Value;
                        level1.RiskType = v.EVALUATE_LEVEL;
                        level1.RiskCount = v.Count;
                        level1.ORG_ID = filter.GetOrgId();//企业id
                        risk1s.Add(level1);            //组装数据 添加到一级数据集合中
                    }

                    //按井口和部门和风险等级分组 统计数量 通过sql分组比较困难 以下循环操作
                    var allriskinfos = allriskinfo.GroupBy(risk => new { risk.MineType, risk.DEPARTMENT_LIABLE_ID, risk.EVALUATE_LEVEL })
                      .Select(g => new { g.Key.MineType, g.Key.EVALUATE_LEVEL, DepName = g.Key.DEPARTMENT_LIABLE_ID, Count = g.Count(r => r.EVALUATE_LEVEL != null) });

                    // Departments are loaded once and searched in memory per group. Only
                    // non-deleted ones are included, and a group with a null DEPARTMENT_LIABLE_ID
                    // matches none.
                    var deptList =GetEntities<T_FM_DEPARTMENT>(t => t.IS_DELETED == false,new BaseFilter(filter.GetOrgId()));
                    foreach (var riskType in allriskinfos)
                    {
                        var dept = deptList.FirstOrDefault(t => t.ID == riskType.DepName);
                        // A risk whose liable department is deleted or missing gets no department row.
                        if (dept == null) continue;
                        T_BI_RISK_LEVEL2 level2 = new T_BI_RISK_LEVEL2();
                        level2.MineType = riskType.MineType.Value;
                        level2.DepName = dept.NAME;//部门
                        // DEPARTMENT_ID keeps the raw group key while DepName holds the
                        // department's name; DEPARTMENT_TYPE is cast from the department's stored
                        // value to FMDepartmentType.
                        level2.DEPARTMENT_ID = riskType.DepName;
                        level2.DEPARTMENT_TYPE = (FMDepartmentType)dept.DEPARTMENT_TYPE;//部门类型
                        level2.RiskType = riskType.EVALUATE_LEVEL;
                        level2.RiskCount = riskType.Count;
                        level2.ORG_ID = filter.GetOrgId();//企业id
                        risk2s.Add(level2);//风险等级2
                    }

                    //同理  由于sql分组有一定的局限性 所以循环按条件去不全数据
                    foreach (EvaluateLevelEnum level in Enum.GetValues(typeof(EvaluateLevelEnum)))
                    {
                        // Every EvaluateLevelEnum and FMProductionUnit pair that has no counted
                        // level-1 group gets a zero-count row, so the table holds a row for each
                        // combination. Pairs already counted are left as they are. Mine types
                        // outside FMProductionUnit keep only their counted rows, and level-2 rows
                        // get no such padding.
                        foreach (FMProductionUnit unit in Enum.GetValues(typeof(FMProductionUnit)))
                        {
                            var dataSelectRiskType2 = deptriskinfo.Where(t => t.EVALUATE_LEVEL == level && t.MineType == (int)unit);
                            if (!dataSelectRiskType2.Any())
                            {
                                T_BI_RISK_LEVEL1 level2 = new T_BI_RISK_LEVEL1();
                                level2.MineType = (int)unit;
                                level2.RiskType = level;
                                level2.RiskCount = 0;
                                level2.ORG_ID = filter.GetOrgId();
                                risk1s.Add(level2);
                            }
                        }
                    }
                    //循环完毕 接着保存风险等级1 和风险等级2的数据
                    UnifiedCommit(() =>
                    {
                        //先将保存数据的两个表清空 
                        //将本企业风险等级的两个表数据全部清空重新赋值
                        DeleteEntity<T_BI_RISK_LEVEL1>(t => t.ORG_ID == refreshOrgId);
                        DeleteEntity<T_BI_RISK_LEVEL2>(t => t.ORG_ID == refreshOrgId);
                        // The deletes run before the batch adds inside the same UnifiedCommit, so
                        // a rerun replaces earlier statistics instead of adding to them. The
                        // NoCommit adds leave saving to UnifiedCommit, so the deletes and inserts
                        // are committed together.
                        BantchAddEntityNoCommit(risk1s);
                        BantchAddEntityNoCommit(risk2s);
                    });
                }
                catch (Exception e)
                {
                    // An exception with a stack trace is wrapped with the original as its inner
                    // exception. One without a trace gets the request path in the new message and
                    // no inner exception; either way SafeExecute receives the rethrown exception.
                    if (!string.IsNullOrEmpty(e.StackTrace)) throw new Exception($"错误日志：[Message]{e.Message}", e);
                    else throw new Exception($"【{HttpContext.Request.Path}】错误日志：[Message]{e.Message}");
                }
                return true;
            });
        }

        /// <summary>
        /// 每日转下岗新机制生成技术交底方法
        /// </summary>
        /// <param name="pageFilter"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("ExecuteJob")]
        public JsonActionResult<bool> ExecuteJob([FromBody] KeywordPageFilter pageFilter)
        {
            return SafeExecute(() =>
            {
                try
                {
                    // 获取登录人企业
                    Guid? orgId = NORNEZA.Infrastructure.Api.AppContext.CurrentSession.OrgId;
                    // OrgId.Value throws when the session carries no organization, and that
                    // exception lands in the catch below.
                    Guid orgid = orgId.Value; var crucialLicenseJobFilter = new BaseFilter(orgid);
                    crucialLicenseJobFilter.SelectField = new[] { "ID", "OPERATION_STEP_ID", "ORG_ID", "JOB_LOCATION", "APPLY_USER_ID", "MONITOR_USER_ID", "CREATER_ID", "Nav_CrucialLicensePerson" };
                    var jobLists = GetEntities<T_FO_CRUCIAL_LICENSE_JOB>(t => t.IS_DELETED == false && t.IS_PUBLISH == (int)PublishEnum.已发布, crucialLicenseJobFilter).ToList();
                    List<Guid> jobIds = jobLists.Select(t => t.ID).ToList();
                    // The same filter object is reused with a narrower SelectField, so the
                    // disclosure query keeps the organization scope but fetches only ID and
                    // JOB_NAME_ID.
                    crucialLicenseJobFilter.SelectField = new[] { "ID", "JOB_NAME_ID" };
                    var techLists = GetEntities<T_FO_TECH_DISCLOSURE_FROM>(t => t.IS_DELETED == false && jobIds.Contains(t.JOB_NAME_ID.Value), crucialLicenseJobFilter).ToList();
                    List<Guid?> techJobIds = techLists.Select(t => t.JOB_NAME_ID).Distinct().ToList();
                    //查询并去除已存在到操作管理的数据
                    List<T_FO_CRUCIAL_LICENSE_JOB> job = jobLists.Where(t => !techJobIds.Contains(t.ID)).ToList();
                    // Only non-deleted disclosures count, so a job whose disclosure was deleted is
                    // picked up again, while a rerun skips jobs already covered. Example:
                    // published jobs J1, J2 and J3 with a live disclosure only for J2 leave J1 and
                    // J3 to process.
                    List<T_FO_TECH_DISCLOSURE_FROM> techList = new List<T_FO_TECH_DISCLOSURE_FROM>();
                    List<T_FO_TECH_DISCLOSURE_PERSON> techUserList = new List<T_FO_TECH_DISCLOSURE_PERSON>();
                    if (job != null && job.Any())
                    {
                        foreach (var item in job)
                        {
                            //构建技术交底主表数据
                            T_FO_TECH_DISCLOSURE_FROM tech = new T_FO_TECH_DISCLOSURE_FROM();
                            // model is looked up in jobLists by item's ID and supplies the fields
                            // the first query selected.
                            var model = jobLists.FirstOrDefault(t => t.ID == item.ID);
                            var code = new SystemCodeFilter();
                            code.CodeType = 601;
                            code.Count = 1;
                            code.OrgId = orgid;//所属企业
                            // One serial is requested per job with code type 601 and count 1; the
                            // returned text is split on commas and its first element becomes CODE.
                            string serials = CodeRuleService.NewGenSerial(code);
                            var serialList = serials.Split(',');
                            tech.CODE = serialList[0];//系统编号
                            tech.ORG_ID = model.ORG_ID;//所属企业
                            tech.OPERATION_STEP_ID = model.OPERATION_STEP_ID;//操作步骤ID
                            tech.JOB_NAME_ID = model.ID;//作业名称ID
                            tech.JOB_LOCATION = model.JOB_LOCATION;//作业地点
                            tech.DISCLOSURE_PERSON_ID = model.APPLY_USER_ID;//申请人ID
                            tech.IS_AUTO = 1;//是否系统自动抽取
                            tech.IS_OUTSOURCE = false;//是否外部单位作业
                            tech.RELATED_ID = null;//外部关联电子作业票id
                            tech.FORM_STATUS = 2;//状态
                            techList.Add(tech);

                            //构建技术交底人员数据
                            //监护人
                            if (model.MONITOR_USER_ID != null)
                            {
                                // The monitor, when set, gets one person row that takes its org
                                // and creator from the job, while the job people below take theirs
                                // from each person record.
                                T_FO_TECH_DISCLOSURE_PERSON tech_user = new T_FO_TECH_DISCLOSURE_PERSON();
                                tech_user.ORG_ID = model.ORG_ID;//所属企业
                                tech_user.USER_ID = model.MONITOR_USER_ID;//作业人员ID
                                // The person row links to tech.ID as it stands right after
                                // construction, before anything is saved, so the link holds only
                                // if a new header already carries its ID.
                                tech_user.TECH_DISCLOSURE_FROM_ID = tech.ID;//技术交底ID
                                tech_user.CREATER_ID = model.CREATER_ID;//创建人
                                tech_user.DEAL_STATUS = FOUserShiftStatusEnum.DownMiningPost;//处理状态
                                techUserList.Add(tech_user);
                            }
                            //作业人员
                            if (model.Nav_CrucialLicensePerson != null && model.Nav_CrucialLicensePerson.Any())
                            {
                                // Each listed crucial license person adds one row, so a job with a
                                // monitor and three listed people yields four person rows. A
                                // monitor who is also listed appears twice.
                                model.Nav_CrucialLicensePerson.ForEach(t =>
                                {
                                    T_FO_TECH_DISCLOSURE_PERSON tech_users = new T_FO_TECH_DISCLOSURE_PERSON();
                                    tech_users.ORG_ID = t.ORG_ID;//所属企业
                                    tech_users.USER_ID = t.USER_ID;//作业人员ID
                                    tech_users.TECH_DISCLOSURE_FROM_ID = tech.ID;//技术交底ID
                                    tech_users.CREATER_ID = t.CREATER_ID;//创建人
                                    tech_users.DEAL_STATUS = FOUserShiftStatusEnum.DownMiningPost;//处理状态
                                    techUserList.Add(tech_users);
                                });
                            }
                        }
                    }

                    UnifiedCommit(() =>
                    {
                        // Empty lists are skipped, so a run with no new jobs adds nothing;
                        // otherwise headers and persons are saved together in the one commit.
                        if (techList.Any() && techList.Count > 0) BantchAddEntityNoCommit(techList);
                        if (techUserList.Any() && techUserList.Count > 0) BantchAddEntityNoCommit(techUserList);
                    });
                }

                catch (Exception e)
                {
                    // Failures are wrapped the same way as in getRiskType, with the request path
                    // used only when the exception has no stack trace.
                    if (!string.IsNullOrEmpty(e.StackTrace)) throw new Exception($"错误日志：[Message]{e.Message}", e);
                    else throw new Exception($"【{HttpContext.Request.Path}】错误日志：[Message]{e.Message}");
                }
                return true;
            });
        }
    }
}
