/*
 * Serves the BI analysis report endpoints of a partial API controller. Each action passes its year
 * and other filters to the BI analysis service and returns the rows through ResponseMessage as an
 * IQueryable. Most actions return those rows unchanged. The BS and WZI actions, when isRetrospect
 * is false, keep only rows whose form instance matches a record in a module-specific table that
 * meets a state condition. A few actions add their own steps: limiting places to those with range
 * plans, limiting notice rows to released plans, resolving a range plan before asking for a target
 * count, and filling in placeholder notice rows.
 */
using System;
using System.Linq;

using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using DevExtreme.AspNet.Data;

using NORNEZA.Utility;
using NORNEZA.Infrastructure.Core;

using NORNEZA.WebApi.Models;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.MS.Domain.Entities;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Services.Contracts.Dtos;
using Microsoft.AspNetCore.Authorization;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.BaseData.Domain.Entities.FM;

namespace NORNEZA.PP.WebApi.Controllers.Api.PP
{
    /// <summary>
    /// BI分析控制器
    /// </summary>

    public partial class BIAnalysisController : AuthorizeApiController<T_BI_FORM_RUN_ANALYSIS>
    {
        /// <summary>
        /// The main analysis service. The constructor also hands this same instance to the base
        /// controller, and every report action in this class calls it first to produce the starting
        /// rows.
        /// </summary>
        private readonly IBIAnalysisService _serviceBIAnalysisService;
        /// <summary>
        /// Range-plan lookup used in two places. GetHMPlanRangePlaceForZhuang uses it to keep only
        /// places that own range plans, and GetTargetNum uses it to turn a place ID into a range
        /// plan ID before asking for the target count.
        /// </summary>
        private readonly IT_HM_RangePlanServices _serviceT_HM_RangePlanServices;
        private readonly IT_BI_FORM_RUN_ANALYSISService _serviceIT_BI_FORM_RUN_ANALYSISService;

        /// <summary>
        /// Notice-release records. GetHMNoticeTable reads them to keep only plan rows whose plan
        /// has at least one release.
        /// </summary>
        private readonly IT_HM_NOTICE_RELEASEServices _serviceIT_HM_NOTICE_RELEASEServices;
        private readonly IT_HM_RISK_TASKServices _serviceIT_HM_RISK_TASKServices;
        private readonly IT_HM_HAZARD_TASKServices _serviceIT_HM_HAZARD_TASKServices;
        private readonly IT_HM_EVALUATE_RESULTServices _serviceIT_HM_EVALUATE_RESULTServices;
        private readonly IT_HM_JOBTASK_IDENTIFYServices _serviceIT_HM_JOBTASK_IDENTIFYServices;
        private readonly IT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices _serviceIT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices;
        private readonly IT_HM_ORDINARY_TASK_ANALYSISServices _serviceIT_HM_ORDINARY_TASK_ANALYSISServices;
        private readonly IT_HM_CRUCIAL_TASK_ANALYSISServices _serviceIT_HM_CRUCIAL_TASK_ANALYSISServices;
        private readonly IT_HM_LICENSE_ANALYSISServices _serviceIT_HM_LICENSE_ANALYSISServices;
        private readonly IT_HM_FILE_PUBLISHServices _serviceIT_HM_FILE_PUBLISHServices;


        /// <summary>
        /// Safe-check records. Their SUBMIT_STATE decides which safe-check and project-check rows
        /// survive in the non-retrospective case, so both of those actions depend on this one
        /// table.
        /// </summary>
        private readonly IT_BS_SAFE_CHECKServices _serviceIT_BS_SAFE_CHECKServices;
        /// <summary>
        /// Risk-submit records. Their COMMIT_STATE gates three actions when isRetrospect is false:
        /// risk submit, content deal and delay apply. A change to how that state is stored affects
        /// all three.
        /// </summary>
        private readonly IT_BS_RISK_SUBMITServices _serviceIT_BS_RISK_SUBMITServices;
        private readonly IT_BS_RISK_SUBMIT_CONTENT_DEALServices _serviceIT_BS_RISK_SUBMIT_CONTENT_DEALServices;
        private readonly IT_BS_RISK_SUBMIT_DELAY_APPLYServices _serviceIT_BS_RISK_SUBMIT_DELAY_APPLYServices;

        /// <summary>
        /// Each of the eight FO services from here down backs exactly one WZI action. It supplies
        /// the table whose state column decides whether a form instance is counted when the call is
        /// not retrospective.
        /// </summary>
        private readonly IT_FO_JOB_EVENT_RECORDServices _serviceIT_FO_JOB_EVENT_RECORDServices;
        private readonly IT_FO_PRE_OPER_SCHServices _serviceIT_FO_PRE_OPER_SCHServices;
        private readonly IT_FO_CRUCIAL_LICENSE_JOBServices _serviceIT_FO_CRUCIAL_LICENSE_JOBServices;
        private readonly IT_FO_TECH_DISCLOSURE_FROMServices _serviceIT_FO_TECH_DISCLOSURE_FROMServices;
        private readonly IT_FO_JOB_ACTIVITY_RECORDServices _serviceIT_FO_JOB_ACTIVITY_RECORDServices;
        private readonly IT_FO_CURRENT_CLASS_RECORDServices _serviceIT_FO_CURRENT_CLASS_RECORDServices;

        private readonly IT_FO_TEAM_ACTIVITYServices _serviceIT_FO_TEAM_ACTIVITYServices;
        private readonly IT_FO_PRE_SHIFT_MEETING_RECORDServices _serviceIT_FO_PRE_SHIFT_MEETING_RECORDServices;

        /// <summary>
        /// Notification task store. GetNTAEvaluationListForClose filters it by the text of
        /// NOTICE_TYPE.
        /// </summary>
        private readonly IT_BI_NOTIFICATION_TASK_NEWServices _serviceIT_BI_NOTIFICATION_TASK_NEWServices;

        private readonly IT_FM_DEPARTMENTServices _serviceT_FM_DEPARTMENTServices;
        /// <summary>
        /// The constructor receives every dependency through ASP.NET Core dependency injection.
        /// Only the BI analysis service is forwarded to the base AuthorizeApiController; the rest
        /// are kept in readonly fields for the actions. Parameters are listed in a different order
        /// from the fields, so each assignment pairs them by name rather than by position.
        /// </summary>
        public BIAnalysisController(

            IT_HM_NOTICE_RELEASEServices serviceIT_HM_NOTICE_RELEASEServices,
            IT_HM_RISK_TASKServices serviceIT_HM_RISK_TASKServices,
            IT_HM_HAZARD_TASKServices serviceIT_HM_HAZARD_TASKServices,
            IT_HM_EVALUATE_RESULTServices serviceIT_HM_EVALUATE_RESULTServices,
            IT_HM_JOBTASK_IDENTIFYServices serviceIT_HM_JOBTASK_IDENTIFYServices,
            IT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices serviceIT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices,
            IT_HM_ORDINARY_TASK_ANALYSISServices serviceIT_HM_ORDINARY_TASK_ANALYSISServices,
            IT_HM_CRUCIAL_TASK_ANALYSISServices serviceIT_HM_CRUCIAL_TASK_ANALYSISServices,
            IT_HM_LICENSE_ANALYSISServices serviceIT_HM_LICENSE_ANALYSISServices,
            IT_HM_FILE_PUBLISHServices serviceIT_HM_FILE_PUBLISHServices,

            // BS
            IT_BS_SAFE_CHECKServices serviceIT_BS_SAFE_CHECKServices,
            IT_BS_RISK_SUBMITServices serviceIT_BS_RISK_SUBMITServices,
            IT_BS_RISK_SUBMIT_CONTENT_DEALServices serviceIT_BS_RISK_SUBMIT_CONTENT_DEALServices,
            IT_BS_RISK_SUBMIT_DELAY_APPLYServices serviceIT_BS_RISK_SUBMIT_DELAY_APPLYServices,

            //WZI
            IT_FO_JOB_EVENT_RECORDServices serviceIT_FO_JOB_EVENT_RECORDServices,
            IT_FO_PRE_OPER_SCHServices serviceIT_FO_PRE_OPER_SCHServices,
            IT_FO_CRUCIAL_LICENSE_JOBServices serviceIT_FO_CRUCIAL_LICENSE_JOBServices,
            IT_FO_TECH_DISCLOSURE_FROMServices serviceIT_FO_TECH_DISCLOSURE_FROMServices,
            IT_FO_JOB_ACTIVITY_RECORDServices serviceIT_FO_JOB_ACTIVITY_RECORDServices,
            IT_FO_CURRENT_CLASS_RECORDServices serviceIT_FO_CURRENT_CLASS_RECORDServices,

            IT_FO_TEAM_ACTIVITYServices serviceIT_FO_TEAM_ACTIVITYServices,
            IT_FO_PRE_SHIFT_MEETING_RECORDServices serviceIT_FO_PRE_SHIFT_MEETING_RECORDServices,


            IT_BI_NOTIFICATION_TASK_NEWServices serviceIT_BI_NOTIFICATION_TASK_NEWServices,


            IT_FM_DEPARTMENTServices serviceT_FM_DEPARTMENTServices,

            IBIAnalysisService service,
            IT_HM_RangePlanServices serviceT_HM_RangePlanServices

            , IT_BI_FORM_RUN_ANALYSISService serviceIT_BI_FORM_RUN_ANALYSISService

            ) : base
            (service)
        {
            // The base controller receives this same instance, so the field and the base class
            // work with one service object.
            _serviceBIAnalysisService = service;
            _serviceT_HM_RangePlanServices = serviceT_HM_RangePlanServices;
            _serviceIT_BI_FORM_RUN_ANALYSISService = serviceIT_BI_FORM_RUN_ANALYSISService;

            _serviceIT_HM_NOTICE_RELEASEServices = serviceIT_HM_NOTICE_RELEASEServices;
            _serviceIT_HM_RISK_TASKServices = serviceIT_HM_RISK_TASKServices;
            _serviceIT_HM_HAZARD_TASKServices = serviceIT_HM_HAZARD_TASKServices;
            _serviceIT_HM_EVALUATE_RESULTServices = serviceIT_HM_EVALUATE_RESULTServices;
            _serviceIT_HM_JOBTASK_IDENTIFYServices = serviceIT_HM_JOBTASK_IDENTIFYServices;
            _serviceIT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices = serviceIT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices;
            _serviceIT_HM_ORDINARY_TASK_ANALYSISServices = serviceIT_HM_ORDINARY_TASK_ANALYSISServices;
            _serviceIT_HM_CRUCIAL_TASK_ANALYSISServices = serviceIT_HM_CRUCIAL_TASK_ANALYSISServices;
            _serviceIT_HM_LICENSE_ANALYSISServices = serviceIT_HM_LICENSE_ANALYSISServices;
            _serviceIT_HM_FILE_PUBLISHServices = serviceIT_HM_FILE_PUBLISHServices;


            _serviceIT_BS_SAFE_CHECKServices = serviceIT_BS_SAFE_CHECKServices;
            _serviceIT_BS_RISK_SUBMITServices = serviceIT_BS_RISK_SUBMITServices;
            _serviceIT_BS_RISK_SUBMIT_CONTENT_DEALServices = serviceIT_BS_RISK_SUBMIT_CONTENT_DEALServices;
            _serviceIT_BS_RISK_SUBMIT_DELAY_APPLYServices = serviceIT_BS_RISK_SUBMIT_DELAY_APPLYServices;


            _serviceIT_FO_JOB_EVENT_RECORDServices = serviceIT_FO_JOB_EVENT_RECORDServices;
            _serviceIT_FO_PRE_OPER_SCHServices = serviceIT_FO_PRE_OPER_SCHServices;
            _serviceIT_FO_CRUCIAL_LICENSE_JOBServices = serviceIT_FO_CRUCIAL_LICENSE_JOBServices;
            _serviceIT_FO_TECH_DISCLOSURE_FROMServices = serviceIT_FO_TECH_DISCLOSURE_FROMServices;
            _serviceIT_FO_JOB_ACTIVITY_RECORDServices = serviceIT_FO_JOB_ACTIVITY_RECORDServices;
            _serviceIT_FO_CURRENT_CLASS_RECORDServices = serviceIT_FO_CURRENT_CLASS_RECORDServices;
            _serviceIT_FO_TEAM_ACTIVITYServices = serviceIT_FO_TEAM_ACTIVITYServices;
            _serviceIT_FO_PRE_SHIFT_MEETING_RECORDServices = serviceIT_FO_PRE_SHIFT_MEETING_RECORDServices;

            _serviceIT_BI_NOTIFICATION_TASK_NEWServices = serviceIT_BI_NOTIFICATION_TASK_NEWServices;

            _serviceT_FM_DEPARTMENTServices = serviceT_FM_DEPARTMENTServices;
        }


        /// <summary>
        /// 获取已印发本月分析表数据
        /// </summary>
        /// <param name="tableID"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        /// 
        [HttpPost("GetSendOrgDataByTableID")]
        public HttpResponseMessageWrapper<IQueryable<DictionaryDataForBi>> GetSendOrgDataByTableID(string tableID,int year,int month, DataSourceLoadOptionsBase args)
        {
            // Returns the service's rows for one table, year and month. AsQueryable only adapts
            // the result to the IQueryable the response type declares, and no further filtering
            // happens in this action.
            var queryData = _serviceBIAnalysisService.GetSendOrgDataByTableID(tableID,year,month).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取已印发本年分析表数据
        /// </summary>
        /// <param name="tableID"></param>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [HttpPost("GetSendOrgDataForAnalysisTableYear")]
        public HttpResponseMessageWrapper<IQueryable<DictionaryDataForBi>> GetSendOrgDataForAnalysisTableYear(string tableID, int year, DataSourceLoadOptionsBase args)
        {
            // Returns the same kind of rows as GetSendOrgDataByTableID, but for a whole year with
            // no month argument. The rows are passed through as the service builds them.
            var queryData = _serviceBIAnalysisService.GetSendOrgDataForAnalysisTableYear(tableID,year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 根据流程工作及工作流程步骤获取，计划地点ＩＤ，操作部门ＩＤ，作业分析表ＩＤ
        /// </summary>
        /// <param name="formRunGuid"></param>
        /// <returns></returns>
        [HttpGet("GetAnalysisParmByNodeInstanceID")]
        public HttpResponseMessageWrapper<BIAnalysisDto> GetAnalysisParmByNodeInstanceID(Guid formRunGuid)
        {
            // Asks the service for the single BIAnalysisDto tied to one form-run GUID and wraps
            // whatever comes back without checking it.
            var data = _serviceBIAnalysisService.GetAnalysisParmByNodeInstanceID(formRunGuid);
            return ResponseMessage(data);
        }



        /// <summary>
        /// 根据月度运行情况统计表主表ＩＤ获取分析表子表信息
        /// </summary>
        /// <param name="formInstancesId"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [HttpPost("GetRunAnalysis")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetRunAnalysis(Guid formInstancesId, int year, DataSourceLoadOptionsBase args)
        {
            // The service selects the analysis child rows by main-record instance ID and year.
            // This action only wraps the result.
            var queryData = _serviceBIAnalysisService.GetRunAnalysis(formInstancesId, year).AsQueryable();
            return ResponseMessage(queryData);
        }




        /// <summary>
        /// 获取年度统计分析表
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [HttpPost("GetYearAnalysisTable")]
        public HttpResponseMessageWrapper<IQueryable<AnalysisDto>> GetYearAnalysisTable(int year, DataSourceLoadOptionsBase args)
        {
            // Unlike the other report actions, this one returns AnalysisDto rows rather than
            // BIAnalysisDto. It is still a direct pass-through of the service result.
            var queryData = _serviceBIAnalysisService.GetYearAnalysisTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取安全周期区间
        /// </summary>
        /// <param name="year"></param>
        /// <param name="isRetrospect"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [HttpPost("GetPlanRangeAnalysis")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetPlanRangeAnalysis(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // isRetrospect is only forwarded to the service. Unlike the BS and WZI actions, no
            // state filter is added here for either value of the flag.
            var queryData = _serviceBIAnalysisService.GetPlanRangeAnalysis(year, isRetrospect).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取安全检查表计划下所有区域类型为装置的计划地点
        /// </summary>
        /// <param name="year"></param>
        /// <param name="isRetrospect"></param>
        /// <returns></returns>
        [HttpPost("GetHMPlanRangePlaceForZhuang")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMPlanRangePlaceForZhuang(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Starts from the service's place rows for the year. The following steps narrow these
            // rows to places that own at least one range plan.
            var queryData = _serviceBIAnalysisService.GetHMPlanRangePlaceForZhuang(year, isRetrospect).AsQueryable();

            // Distinct ensures each place ID is sent once to the range-plan lookup, even when
            // several rows share the same place.
            var planRangePlaceIDs = queryData.Select(t => t.PlanRangePlaceID).Distinct();

            // Fetches the range plans that belong to any of those places. Only their
            // PlanRangePlaceID is read below.
            var rangePlans = this._serviceT_HM_RangePlanServices.GetT_HM_RangePlansByPlanRangePlaceID(planRangePlaceIDs);

            // 安全检查记录
            if (isRetrospect == false)
            {
                rangePlans = from a in rangePlans
                             select a;
            }

            // Keeps every row whose place appears among the range plans, duplicates included. For
            // example, rows for places P1, P1 and P2, with range plans only for P1, return both P1
            // rows and drop P2.
            var placesWithPlans = (from b in queryData
                     where rangePlans.Select(t => t.PlanRangePlaceID).Contains(b.PlanRangePlaceID)
                     select b).AsQueryable();


            return ResponseMessage(placesWithPlans);
        }


        /// <summary>
        /// 获取安全检查表计划下所有区域类型为厂区的计划地点
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        
        [HttpPost("GetHMPlanRangePlaceForChang")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMPlanRangePlaceForChang(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Unlike GetHMPlanRangePlaceForZhuang, no range-plan check is applied. The service
            // rows for the year and flag are returned as they come.
            var queryData = _serviceBIAnalysisService.GetHMPlanRangePlaceForChang(year, isRetrospect).AsQueryable();

            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取年度安全检查计划对应的安全检查次数
        /// </summary>
        /// <returns></returns>
        
        [HttpGet("GetTargetNum")]
        public HttpResponseMessageWrapper<Decimal> GetTargetNum(Guid planId, Guid? rangePlaceId)
        {

            // Stays null when no place is given. In that case the service is called with the plan
            // ID and a null range plan ID.
            var rangePlanID = (Guid?)null;

            // When a place ID is given, a range plan must exist for it. Otherwise 0 is returned
            // without calling the service.
            if (rangePlaceId != null)
            {
                // ToList runs the lookup once, so the emptiness check and the ordering below work
                // on the same materialized list.
                var rangePlans = this._serviceT_HM_RangePlanServices.GetT_HM_RangePlansByPlanRangePlaceID((Guid)rangePlaceId).ToList();

                // A null list and an empty list are treated the same way. Returning 0 here means a
                // caller cannot tell this case apart from a real target of 0.
                if (rangePlans == null || rangePlans.Count == 0) // 补录
                {
                    return ResponseMessage(0m);
                }

                // Last after a descending sort yields the range plan with the smallest
                // CompleteTimes. For example, values 4, 2 and 6 sort to 6, 4, 2, so the plan with
                // 2 is chosen and its ID is passed on.
                var rangePlan = rangePlans.OrderByDescending(t => t.CompleteTimes).Last();
                rangePlanID = rangePlan.RangePlanID;
            }


            // The service answers with a nullable decimal. A null result is turned into 0 below,
            // so every path of this action responds with a number.
            var queryData = _serviceBIAnalysisService.GetTargetNum(planId, rangePlanID);
            if (queryData != null)
                return ResponseMessage(queryData.Value);
            else
                return ResponseMessage(0m);
        }

        /// <summary>
        /// 获取安全检查
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [HttpPost("GetHMSafeCheckTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMSafeCheckTable(int year, DataSourceLoadOptionsBase args)
        {
            // Safe-check rows come straight from the service here. Unlike GetBSSafeCheckTable,
            // this action takes no isRetrospect flag and applies no submit-state check.
            var queryData = _serviceBIAnalysisService.GetHMSafeCheckTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }


        /// <summary>
        /// 获取通知活动(开始|现场|检修)次数
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetHMNoticeTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMNoticeTable(int year, DataSourceLoadOptionsBase args)
        {
            // Notice activity rows for the year. The next steps keep only rows whose plan has at
            // least one notice release.
            var queryData = _serviceBIAnalysisService.GetHMNoticeTable(year).AsQueryable();

            // Materializing the plan IDs to a list gives the Contains below a fixed set to test.
            // Distinct keeps repeated plans out of it.
            var planIDs = queryData.Select(t => t.PlanID).Distinct().ToList();


            // Builds a query over notice releases for those plans. It is not run on its own; it is
            // used inside the filter that follows.
            var plans = from a in this._serviceIT_HM_NOTICE_RELEASEServices.GetQueryable()
                        where planIDs.Contains(a.EVALUATION_PLAN_ID)
                        select a;

            // Keeps a row when any release carries its PlanID. For example, rows for plans A, A
            // and B, with releases only for A, return both A rows; B is dropped even though it was
            // among the plan IDs.
            var releasedPlans = (from b in queryData
                     where plans.Select(t=>t.EVALUATION_PLAN_ID).Contains(b.PlanID)
                     select b).AsQueryable();

            return ResponseMessage(releasedPlans);
        }



        /// <summary>
        /// 获取风险记录
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetHMRiskRecordTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMRiskRecordTable(int year, DataSourceLoadOptionsBase args)
        {
            // Risk records for the year come back exactly as the service builds them. There is no
            // retrospective split for this HM table.
            var queryData = _serviceBIAnalysisService.GetHMRiskRecordTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取危害记录
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetHMHazardRecordTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMHazardRecordTable(int year, DataSourceLoadOptionsBase args)
        {
            // Hazard records pass through unchanged. The year is the only filter, and it is
            // applied inside the service.
            var queryData = _serviceBIAnalysisService.GetHMHazardRecordTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取集中整治
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetHMEvalResultTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMEvalResultTable(int year, DataSourceLoadOptionsBase args)
        {
            // Evaluation-result rows are returned as the service produces them, with no extra
            // condition in this action.
            var queryData = _serviceBIAnalysisService.GetHMEvalResultTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取HIRA
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetHMJobTaskIdentifyTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMJobTaskIdentifyTable(int year, DataSourceLoadOptionsBase args)
        {
            // Job-task identification rows for the year, returned unchanged.
            var queryData = _serviceBIAnalysisService.GetHMJobTaskIdentifyTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取作业活动识别与评价
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetHMOperationCountTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMOperationCountTable(int year, DataSourceLoadOptionsBase args)
        {
            // Operation count rows come from the service alone. Nothing in this action narrows
            // them.
            var queryData = _serviceBIAnalysisService.GetHMOperationCountTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取日常作业危害分析表
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetHMOrdinaryTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMOrdinaryTable(int year, DataSourceLoadOptionsBase args)
        {
            // Ordinary-task analysis rows for the year, wrapped and returned as they are.
            var queryData = _serviceBIAnalysisService.GetHMOrdinaryTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取检维修作业危害统计表
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetHMCrucialTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMCrucialTable(int year, DataSourceLoadOptionsBase args)
        {
            // Crucial-task rows are passed through. Like the other HM tables, this action takes no
            // isRetrospect flag.
            var queryData = _serviceBIAnalysisService.GetHMCrucialTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取作业许可办理
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetHMLicenseTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMLicenseTable(int year, DataSourceLoadOptionsBase args)
        {
            // License analysis rows for the year, returned without further checks.
            var queryData = _serviceBIAnalysisService.GetHMLicenseTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取安全文件发放
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetHMFilePublishTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetHMFilePublishTable(int year, DataSourceLoadOptionsBase args)
        {
            // File-publish rows are returned as the service builds them for the year.
            var queryData = _serviceBIAnalysisService.GetHMFilePublishTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }


        /// <summary>
        /// 获取安全检查表
        /// 从BS库中获取
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [HttpPost("GetBSSafeCheckTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetBSSafeCheckTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // The service already receives isRetrospect. The submit-state check below is added on
            // top of the service's filtering, and only when the flag is false.
            var queryData = _serviceBIAnalysisService.GetBSSafeCheckTable(year,isRetrospect).AsQueryable();

            // 状态需为已提交
            if (isRetrospect == false)
            {
                // Only safe-check records whose SUBMIT_STATE equals the string form of
                // SubmitStateEnum.Submitted count. The enum is converted with ConvertToString
                // because the column is compared as text.
                var queryData2 = _serviceIT_BS_SAFE_CHECKServices.GetQueryable().Where(a => a.SUBMIT_STATE == SubmitStateEnum.Submitted.ConvertToString());

                // A row survives when some submitted record has a FORM_INSTANCE_ID equal to the
                // row's FormInstanceID and a SAFE_CHECK_ID that is also equal to it. For example,
                // a row with FormInstanceID X is kept only if such a submitted record with both
                // values X exists.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.SAFE_CHECK_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // The retrospective case returns the service rows without the submit-state check,
                // so rows with no submitted record are included too.
                return ResponseMessage(queryData);
            }
        }

        /// <summary>
        /// 获取项目检查Sql
        /// 从BS库中获取
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetBSProjectCheckCountTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetBSProjectCheckCountTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Project-check rows follow the same rule as GetBSSafeCheckTable. They are gated by
            // the same safe-check table, not by a separate project table.
            var queryData = _serviceBIAnalysisService.GetBSProjectCheckCountTable(year,isRetrospect).AsQueryable();

            // 状态需为已提交
            if (isRetrospect == false)
            {
                // Uses the same submitted-state condition as GetBSSafeCheckTable. Changing one
                // without the other would make the two tables count different sets of form
                // instances.
                var queryData2 = _serviceIT_BS_SAFE_CHECKServices.GetQueryable().Where(a => a.SUBMIT_STATE == SubmitStateEnum.Submitted.ConvertToString());

                // As in the safe-check action, a submitted record's FORM_INSTANCE_ID and
                // SAFE_CHECK_ID must both equal the row's FormInstanceID.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.SAFE_CHECK_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // Returns every project-check row the service produced for the year and flag.
                return ResponseMessage(queryData);
            }
        }

        /// <summary>
        /// 获取安全检查风险SQL
        /// 从BS库中获取
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetBSRiskSubmitTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetBSRiskSubmitTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Risk-submit rows from the service. When the call is not retrospective, they are
            // narrowed by the risk-submit table's commit state.
            var queryData = _serviceBIAnalysisService.GetBSRiskSubmitTable(year,isRetrospect).AsQueryable();

            // 状态需为已提交
            if (isRetrospect == false)
            {
                // The state here is compared against a fixed text literal, not converted from an
                // enum as in the safe-check actions. The same literal appears in the next two
                // actions, so all three must change together.
                var queryData2 = this._serviceIT_BS_RISK_SUBMITServices.GetQueryable().Where(a => a.COMMIT_STATE == "已提交");

                // A row is kept only when a record with that commit state has a FORM_INSTANCE_ID
                // and a RISK_SUBMIT_ID that both equal the row's FormInstanceID.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.RISK_SUBMIT_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // The retrospective case skips the commit-state check and returns the service rows
                // directly.
                return ResponseMessage(queryData);
            }

        }

        /// <summary>
        /// 获取处置编制
        /// 从BS库中获取
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetBSSubmitContentDealTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetBSSubmitContentDealTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Content-deal rows are gated by the risk-submit table's commit state, not by any
            // state held on the content-deal records themselves.
            var queryData = _serviceBIAnalysisService.GetBSSubmitContentDealTable(year,isRetrospect).AsQueryable();

            if (isRetrospect == false)
            {
                // Same literal commit state as in GetBSRiskSubmitTable. Editing it in only one
                // place would split the counts between these actions.
                var queryData2 = this._serviceIT_BS_RISK_SUBMITServices.GetQueryable().Where(a => a.COMMIT_STATE == "已提交");

                // Matching uses RISK_SUBMIT_ID against FormInstanceID, so a deal row counts only
                // when its form instance is itself a committed risk-submit record.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.RISK_SUBMIT_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // Returns all content-deal rows when isRetrospect is true.
                return ResponseMessage(queryData);
            }
        }

        /// <summary>
        /// 获取延期申请
        /// 从BS库中获取
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [HttpPost("GetBSRiskSubmitDelayTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetBSRiskSubmitDelayTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Delay-apply rows are also gated by the risk-submit table rather than by the
            // delay-apply service injected into this class.
            var queryData = _serviceBIAnalysisService.GetBSRiskSubmitDelayTable(year,isRetrospect).AsQueryable();

            // 状态需为已提交
            if (isRetrospect == false)
            {
                // The third use of the same literal COMMIT_STATE condition, alongside the
                // risk-submit and content-deal actions.
                var queryData2 = this._serviceIT_BS_RISK_SUBMITServices.GetQueryable().Where(a => a.COMMIT_STATE == "已提交");

                // Same match rule: a committed record's FORM_INSTANCE_ID and RISK_SUBMIT_ID must
                // both equal the row's FormInstanceID.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.RISK_SUBMIT_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // Retrospective delay-apply rows are returned without the commit-state check.
                return ResponseMessage(queryData);
            }
        }

        /// <summary>
        /// 获取事件及处置统计
        /// 取事件记录表
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetWZIEventCountTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetWZIEventCountTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Event rows for the year. When the call is not retrospective, they are narrowed by
            // the event-record table below.
            var queryData = _serviceBIAnalysisService.GetWZIEventCountTable(year,isRetrospect).AsQueryable();

            if (isRetrospect == false)
            {
                // For events, the gate is PERSON_INVOLVED_STATE equal to 1. This is a different
                // kind of condition from the commit and save states used by the other WZI actions.
                var queryData2 = this._serviceIT_FO_JOB_EVENT_RECORDServices.GetQueryable().Where(a => a.PERSON_INVOLVED_STATE == 1);

                // Keeps rows whose FormInstanceID equals both the FORM_INSTANCE_ID and the
                // EVENT_RECORD_ID of such a record.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.EVENT_RECORD_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // Returns every event row the service produced when isRetrospect is true.
                return ResponseMessage(queryData);
            }
        }

        /// <summary>
        /// 获取工作前作业计划表
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetWZIPreOperSchTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetWZIPreOperSchTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Pre-operation schedule rows. They are narrowed by their own table's commit state in
            // the non-retrospective case.
            var queryData = _serviceBIAnalysisService.GetWZIPreOperSchTable(year,isRetrospect).AsQueryable();

            if (isRetrospect == false)
            {
                // COMMIT_STATE is compared to the string "1" here. In the class-record and
                // pre-shift-meeting actions, a column with the same name is compared to the number
                // 1, so the literal must follow each entity's property type.
                var queryData2 = this._serviceIT_FO_PRE_OPER_SCHServices.GetQueryable().Where(a => a.COMMIT_STATE == "1");

                // A row survives only if a committed record has a FORM_INSTANCE_ID and a
                // PRE_OPER_SCH_ID that both equal its FormInstanceID.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.PRE_OPER_SCH_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // The retrospective branch returns the schedule rows without the commit check.
                return ResponseMessage(queryData);
            }
        }

        /// <summary>
        /// 获取关键作业 要害作业记录
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetWZILicenseMonthlyTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetWZILicenseMonthlyTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Crucial license job rows. In this action the gate is a save state rather than a
            // commit state.
            var queryData = _serviceBIAnalysisService.GetWZILicenseMonthlyTable(year,isRetrospect).AsQueryable();

            if (isRetrospect == false)
            {
                // Only records with SAVE_STATE equal to the number 1 count, the same condition
                // used for team activities.
                var queryData2 = this._serviceIT_FO_CRUCIAL_LICENSE_JOBServices.GetQueryable().Where(a => a.SAVE_STATE == 1);

                // Matches LICENSE_JOB_ID and FORM_INSTANCE_ID of a saved record against the row's
                // FormInstanceID.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.LICENSE_JOB_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // Returns all license rows when the call is retrospective.
                return ResponseMessage(queryData);
            }
        }

        /// <summary>
        /// 获取技术交底
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetWZITechDisclosureFromTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetWZITechDisclosureFromTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Technical disclosure rows. When isRetrospect is false, they are narrowed by their
            // own table's commit state.
            var queryData = _serviceBIAnalysisService.GetWZITechDisclosureFromTable(year,isRetrospect).AsQueryable();
            if (isRetrospect == false)
            {
                // Uses the string "1", as in the pre-operation schedule action.
                var queryData2 = this._serviceIT_FO_TECH_DISCLOSURE_FROMServices.GetQueryable().Where(a => a.COMMIT_STATE == "1");

                // Keeps a row when a committed record's FORM_INSTANCE_ID and
                // TECH_DISCLOSURE_FORM_ID both equal its FormInstanceID.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.TECH_DISCLOSURE_FORM_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // The retrospective branch returns the rows unchanged.
                return ResponseMessage(queryData);
            }
        }

        /// <summary>
        /// 获取作业活动相关记录
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetWZIJobActivityRecordTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetWZIJobActivityRecordTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Job activity rows. Their gate is an isolation flag rather than a commit or save
            // state.
            var queryData = _serviceBIAnalysisService.GetWZIJobActivityRecordTable(year,isRetrospect).AsQueryable();
            if (isRetrospect == false)
            {
                // Only records with IS_OPERATION_ISOLATED equal to the string "1" let a row
                // through.
                var queryData2 = this._serviceIT_FO_JOB_ACTIVITY_RECORDServices.GetQueryable().Where(a => a.IS_OPERATION_ISOLATED == "1");

                // The row's FormInstanceID must equal both the FORM_INSTANCE_ID and the
                // JOB_ACTIVITY_RECORD_ID of such a record.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.JOB_ACTIVITY_RECORD_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // Returns all job activity rows when isRetrospect is true.
                return ResponseMessage(queryData);
            }
        }


        /// <summary>
        /// 获取交接班记录
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetWZICurrentClassRecordTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetWZICurrentClassRecordTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Shift handover rows. In the non-retrospective case they are narrowed by the
            // class-record table.
            var queryData = _serviceBIAnalysisService.GetWZICurrentClassRecordTable(year,isRetrospect).AsQueryable();
            if (isRetrospect == false)
            {
                // COMMIT_STATE is numeric on this entity, so it is compared with 1 rather than
                // "1".
                var queryData2 = this._serviceIT_FO_CURRENT_CLASS_RECORDServices.GetQueryable().Where(a => a.COMMIT_STATE == 1);

                // Matches CURRENT_CLASS_RECORD_ID and FORM_INSTANCE_ID of a committed record
                // against the row's FormInstanceID.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.CURRENT_CLASS_RECORD_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // The retrospective branch returns every handover row.
                return ResponseMessage(queryData);
            }
        }


        /// <summary>
        /// 获取班组日活动
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetWZITeamActivityTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetWZITeamActivityTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Team activity rows, gated by a save state like the crucial license job action.
            var queryData = _serviceBIAnalysisService.GetWZITeamActivityTable(year,isRetrospect).AsQueryable();
            if (isRetrospect == false)
            {
                // Records need SAVE_STATE equal to the number 1 to count.
                var queryData2 = this._serviceIT_FO_TEAM_ACTIVITYServices.GetQueryable().Where(a => a.SAVE_STATE == 1);

                // A row is kept when a saved record's FORM_INSTANCE_ID and TEAM_ACTIVITY_ID both
                // equal its FormInstanceID.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.TEAM_ACTIVITY_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // Retrospective team activity rows skip the save-state check.
                return ResponseMessage(queryData);
            }
        }


        /// <summary>
        /// 获取主辅操作人开班前会记录
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        
        [HttpPost("GetWZIPreShiftMeetingRecordTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetWZIPreShiftMeetingRecordTable(int year, bool isRetrospect, DataSourceLoadOptionsBase args)
        {
            // Pre-shift meeting rows, gated by a numeric commit state as in the class-record
            // action.
            var queryData = _serviceBIAnalysisService.GetWZIPreShiftMeetingRecordTable(year,isRetrospect).AsQueryable();
            if (isRetrospect == false)
            {
                // Only records with COMMIT_STATE equal to the number 1 count.
                var queryData2 = this._serviceIT_FO_PRE_SHIFT_MEETING_RECORDServices.GetQueryable().Where(a => a.COMMIT_STATE == 1);

                // Matches PRE_SHIFT_MEETING_RECORD_ID and FORM_INSTANCE_ID against the row's
                // FormInstanceID.
                return ResponseMessage((from a in queryData
                                        where queryData2.Where(t => t.FORM_INSTANCE_ID == a.FormInstanceID).Select(t => t.PRE_SHIFT_MEETING_RECORD_ID).Contains(a.FormInstanceID)
                                        select a).AsQueryable());
            }
            else // 取回溯记录
            {
                // Returns all meeting rows when isRetrospect is true.
                return ResponseMessage(queryData);
            }
        }
        

        /// <summary>
        /// 获取计划外停工统计
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        [HttpGet("GetZCODepStopCountTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetZCODepStopCountTable(int year)
        {
            // The ZCO actions from here on are GET endpoints that take only a year, with no load
            // options and no retrospective flag. This one wraps the unplanned stoppage rows
            // unchanged.
            var queryData = _serviceBIAnalysisService.GetZCODepStopCountTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取职业健康安全环境目标
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        [HttpGet("GetZCOOHSETargetTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetZCOOHSETargetTable(int year)
        {
            // Target rows for the year, passed straight through from the service.
            var queryData = _serviceBIAnalysisService.GetZCOOHSETargetTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取作业任务措施统计
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        [HttpGet("GetZCOLicenseJobTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetZCOLicenseJobTable(int year)
        {
            // License job measure rows for the year, returned unchanged.
            var queryData = _serviceBIAnalysisService.GetZCOLicenseJobTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取履职清单情况统计
        /// </summary>
        /// <returns></returns>
        [HttpGet("GetZCOCheckListDealStatusTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetZCOCheckListDealStatusTable()
        {
            // Takes no year at all, so the set of rows returned is decided entirely by the
            // service.
            var queryData = _serviceBIAnalysisService.GetZCOCheckListDealStatusTable().AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取元运行过程安全风险分级管控措施落实情况统计
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        [HttpGet("GetZCOTaskRisksSafeMeasureCheckTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetZCOTaskRisksSafeMeasureCheckTable(int year)
        {
            // Risk measure check rows for the year, wrapped as the service builds them.
            var queryData = _serviceBIAnalysisService.GetZCOTaskRisksSafeMeasureCheckTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取事件及处置统计
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        [HttpGet("GetZCOShiJianCountTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetZCOShiJianCountTable(int year)
        {
            // Event statistics rows come from the service for the year, with no extra filtering in
            // this action.
            var queryData = _serviceBIAnalysisService.GetZCOShiJianCountTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取需求性质（生产单位自主制定）
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        [HttpGet("GetZCOMenjinshenQingCountTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetZCOMenjinshenQingCountTable(int year)
        {
            // The service's rows for the year are returned directly.
            var queryData = _serviceBIAnalysisService.GetZCOMenjinshenQingCountTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取PEC目标
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        [HttpGet("GetZCOPECTargetTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetZCOPECTargetTable(int year)
        {
            // PEC target rows for the year, passed through unchanged.
            var queryData = _serviceBIAnalysisService.GetZCOPECTargetTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取年循环项目报警数
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        [HttpGet("GetZCOXUNHuanCountTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetZCOXUNHuanCountTable(int year)
        {
            // Alarm count rows for the year, returned as the service produces them.
            var queryData = _serviceBIAnalysisService.GetZCOXUNHuanCountTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取年度工作计划开展情况统计
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        [HttpGet("GetZCOPlanCountTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetZCOPlanCountTable(int year)
        {
            // Annual plan progress rows for the year, wrapped without change.
            var queryData = _serviceBIAnalysisService.GetZCOPlanCountTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取公司级整体统计数据
        /// </summary>
        /// <returns></returns>
        
        [HttpPost("GetSumStatisticsTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetSumStatisticsTable(DataSourceLoadOptionsBase args)
        {
            // Company-level totals take no year, so the service decides the period the rows cover.
            var queryData = _serviceBIAnalysisService.GetSumStatisticsTable().AsQueryable();
            return ResponseMessage(queryData);
        }

        /// <summary>
        /// 获取部门级统计数据
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        
        [HttpPost("GetSumDepStatisticsTable")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetSumDepStatisticsTable(int year, DataSourceLoadOptionsBase args)
        {
            // Department-level totals for the given year, returned as built by the service.
            var queryData = _serviceBIAnalysisService.GetSumDepStatisticsTable(year).AsQueryable();
            return ResponseMessage(queryData);
        }

                
        /// <summary>
        /// 获取自查评估通知提醒中的数据
        /// </summary>
        /// <param name="year"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        [HttpPost("GetNTAEvaluationListForClose")]
        public HttpResponseMessageWrapper<IQueryable<BIAnalysisDto>> GetNTAEvaluationListForClose(int year, DataSourceLoadOptionsBase args)
        {
            // These six notice-type names are searched for below. They also become the NoticeType
            // values of the placeholder rows, so renaming one changes both the filter and the
            // fallback output.
            var evaluationStartDateReminder = "自查评估开始执行";
            var deadForautoEvaluationCheck = "自查评估结束执行";
            var deadForOrgEvaluationCheck1 = "自查评估未填报截止";
            var deadForOrgEvaluationCheck2 = "自查评估未填报截止催办";
            var deadForCompanyEvaluationCheck1 = "公司自查评估未填报截止";
            var deadForCompanyEvaluationCheck2 = "公司自查评估未填报截止催办";

            // Selects notifications whose NOTICE_TYPE text equals one of the six names. Each is
            // projected to its org ID, creation date and type, and ToList materializes the result
            // so placeholder rows can be appended.
            var query = (from a in this._serviceIT_BI_NOTIFICATION_TASK_NEWServices.GetQueryable().DefaultIfEmpty()
                         where a.NOTICE_TYPE.ToString() == evaluationStartDateReminder ||
                         a.NOTICE_TYPE.ToString() == deadForautoEvaluationCheck||
                         a.NOTICE_TYPE.ToString() == deadForOrgEvaluationCheck1 ||
                         a.NOTICE_TYPE.ToString() == deadForOrgEvaluationCheck2 ||
                         a.NOTICE_TYPE.ToString() == deadForCompanyEvaluationCheck1 ||
                         a.NOTICE_TYPE.ToString() == deadForCompanyEvaluationCheck2
                         select new BIAnalysisDto {
                             // AnalyzeDate is filled from the notification's CREATE_DATE, so the
                             // date shown is when the notification record was created.
                             SendOrgID = a.ORG_ID,
                             AnalyzeDate = a.CREATE_DATE,
                             NoticeType = a.NOTICE_TYPE.ToString()
                         }).ToList();

            // When no notification matches, one placeholder per notice type is added, so the
            // caller still gets six rows. Each placeholder carries the marker text in
            // AnalyzeContent and has no org or date. If even one notification matches, no
            // placeholders are added, and types without notifications are missing from the result.
            if (query.Count() == 0)
            {
                // Each placeholder sets only NoticeType and AnalyzeContent, leaving SendOrgID and
                // AnalyzeDate at their defaults.
                var backDto = new BIAnalysisDto();
                backDto.NoticeType = evaluationStartDateReminder;
                backDto.AnalyzeContent = "无";
                query.Add(backDto);

                var backDto2 = new BIAnalysisDto();
                backDto2.NoticeType = deadForautoEvaluationCheck;
                backDto2.AnalyzeContent = "无";
                query.Add(backDto2);

                var backDto3 = new BIAnalysisDto();
                backDto3.NoticeType = deadForOrgEvaluationCheck1;
                backDto3.AnalyzeContent = "无";
                query.Add(backDto3);

                var backDto4 = new BIAnalysisDto();
                backDto4.NoticeType = deadForOrgEvaluationCheck2;
                backDto4.AnalyzeContent = "无";
                query.Add(backDto4);

                var backDto5 = new BIAnalysisDto();
                backDto5.NoticeType = deadForCompanyEvaluationCheck1;
                backDto5.AnalyzeContent = "无";
                query.Add(backDto5);

                var backDto6 = new BIAnalysisDto();
                backDto6.NoticeType = deadForCompanyEvaluationCheck2;
                backDto6.AnalyzeContent = "无";
                query.Add(backDto6);
            }
            // AsQueryable wraps the in-memory list, whether it holds real notifications or the six
            // placeholders.
            return ResponseMessage(query.AsQueryable());
        }




        /// <summary>
        /// 获取存在行政区域的表单数据
        /// </summary>
        /// <param name="tableID"></param>
        /// <param name="orgID"></param>
        /// <param name="isCompany"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        /// 
        [HttpPost("GetRegionFormListData")]
        public HttpResponseMessageWrapper<IQueryable<DictionaryDataForBi>> GetRegionFormListData(string tableID, Guid? orgID,bool isCompany,int year,int? month, DataSourceLoadOptionsBase args)
        {
            // Passes the table ID, the optional org, the company flag, the year and the optional
            // month to the service. How a null orgID or month and the isCompany flag narrow the
            // rows is decided there, and the result is returned unchanged.
            var queryData = _serviceBIAnalysisService.GetRegionFormListData(tableID,orgID,isCompany,year,month).AsQueryable();
            return ResponseMessage(queryData);
        }
    }
}
