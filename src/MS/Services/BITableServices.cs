/*
 * Exposes each BI source table as an unexecuted IQueryable on one shared MigrationContext. Callers
 * add Where, Select or grouping, and the whole query runs as SQL when they enumerate it. The
 * interfaces declare GetQueryable methods that differ only in return type, which C# cannot
 * overload, so each is implemented explicitly. A method is therefore reached only through a
 * reference of that interface type, and one instance serves every interface it lists.
 */
using NORNEZA.Migrations;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.MS.Services.Application.IBIAnalysisService;

namespace NORNEZA.MS.Services
{
    /// <summary>
    /// The tables the BI report tables are filtered by: each of its interfaces answers the rows of
    /// its table on the request's MigrationContext.
    /// </summary>
    public class BITableServices :
        IT_BI_FORM_RUN_ANALYSISService,
        IT_HM_NOTICE_RELEASEServices,
        IT_HM_RISK_TASKServices,
        IT_HM_HAZARD_TASKServices,
        IT_HM_EVALUATE_RESULTServices,
        IT_HM_JOBTASK_IDENTIFYServices,
        IT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices,
        IT_HM_ORDINARY_TASK_ANALYSISServices,
        IT_HM_CRUCIAL_TASK_ANALYSISServices,
        IT_HM_LICENSE_ANALYSISServices,
        IT_HM_FILE_PUBLISHServices,
        IT_BS_SAFE_CHECKServices,
        IT_BS_RISK_SUBMITServices,
        IT_BS_RISK_SUBMIT_CONTENT_DEALServices,
        IT_BS_RISK_SUBMIT_DELAY_APPLYServices,
        IT_FO_JOB_EVENT_RECORDServices,
        IT_FO_PRE_OPER_SCHServices,
        IT_FO_CRUCIAL_LICENSE_JOBServices,
        IT_FO_TECH_DISCLOSURE_FROMServices,
        IT_FO_JOB_ACTIVITY_RECORDServices,
        IT_FO_CURRENT_CLASS_RECORDServices,
        IT_FO_TEAM_ACTIVITYServices,
        IT_FO_PRE_SHIFT_MEETING_RECORDServices,
        IT_BI_NOTIFICATION_TASK_NEWServices,
        IT_FM_DEPARTMENTServices
    {
        /// <summary>
        /// Every returned query is bound to this context, so the context must still be alive when
        /// the caller enumerates. All queries from one instance also share its change tracker, so
        /// entities loaded through two interfaces are tracked together.
        /// </summary>
        private readonly MigrationContext context;

        public BITableServices(MigrationContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Each member returns the entity set itself with no filter, so enumerating it without a
        /// Where loads the whole table. The form-run set is the same table BIAnalysisService reads
        /// through Analyses.
        /// </summary>
        IQueryable<T_BI_FORM_RUN_ANALYSIS> IT_BI_FORM_RUN_ANALYSISService.GetQueryable() => context.Set<T_BI_FORM_RUN_ANALYSIS>();

        IQueryable<T_HM_NOTICE_RELEASE> IT_HM_NOTICE_RELEASEServices.GetQueryable() => context.Set<T_HM_NOTICE_RELEASE>();

        IQueryable<T_HM_RISK_TASK> IT_HM_RISK_TASKServices.GetQueryable() => context.Set<T_HM_RISK_TASK>();

        IQueryable<T_HM_HAZARD_TASK> IT_HM_HAZARD_TASKServices.GetQueryable() => context.Set<T_HM_HAZARD_TASK>();

        IQueryable<T_HM_EVALUATE_RESULT> IT_HM_EVALUATE_RESULTServices.GetQueryable() => context.Set<T_HM_EVALUATE_RESULT>();

        IQueryable<T_HM_JOBTASK_IDENTIFY> IT_HM_JOBTASK_IDENTIFYServices.GetQueryable() => context.Set<T_HM_JOBTASK_IDENTIFY>();

        IQueryable<T_HM_OPERATION_TASK_DISTINGUISH_ANALYZE> IT_HM_OPERATION_TASK_DISTINGUISH_ANALYZEServices.GetQueryable() => context.Set<T_HM_OPERATION_TASK_DISTINGUISH_ANALYZE>();

        IQueryable<T_HM_ORDINARY_TASK_ANALYSIS> IT_HM_ORDINARY_TASK_ANALYSISServices.GetQueryable() => context.Set<T_HM_ORDINARY_TASK_ANALYSIS>();

        IQueryable<T_HM_CRUCIAL_TASK_ANALYSIS> IT_HM_CRUCIAL_TASK_ANALYSISServices.GetQueryable() => context.Set<T_HM_CRUCIAL_TASK_ANALYSIS>();

        IQueryable<T_HM_LICENSE_ANALYSIS> IT_HM_LICENSE_ANALYSISServices.GetQueryable() => context.Set<T_HM_LICENSE_ANALYSIS>();

        IQueryable<T_HM_FILE_PUBLISH> IT_HM_FILE_PUBLISHServices.GetQueryable() => context.Set<T_HM_FILE_PUBLISH>();

        /// <summary>
        /// T_BS_SAFE_CHECK is also read directly by two BIAnalysisService reports; those reports
        /// differ only in whether they report the row ID or FORM_INSTANCE_ID.
        /// </summary>
        IQueryable<T_BS_SAFE_CHECK> IT_BS_SAFE_CHECKServices.GetQueryable() => context.Set<T_BS_SAFE_CHECK>();

        IQueryable<T_BS_RISK_SUBMIT> IT_BS_RISK_SUBMITServices.GetQueryable() => context.Set<T_BS_RISK_SUBMIT>();

        IQueryable<T_BS_RISK_SUBMIT_CONTENT_DEAL> IT_BS_RISK_SUBMIT_CONTENT_DEALServices.GetQueryable() => context.Set<T_BS_RISK_SUBMIT_CONTENT_DEAL>();

        IQueryable<T_BS_RISK_SUBMIT_DELAY_APPLY> IT_BS_RISK_SUBMIT_DELAY_APPLYServices.GetQueryable() => context.Set<T_BS_RISK_SUBMIT_DELAY_APPLY>();

        /// <summary>
        /// Job event records likewise feed two BIAnalysisService reports that differ only in the ID
        /// they report.
        /// </summary>
        IQueryable<T_FO_JOB_EVENT_RECORD> IT_FO_JOB_EVENT_RECORDServices.GetQueryable() => context.Set<T_FO_JOB_EVENT_RECORD>();

        IQueryable<T_FO_PRE_OPER_SCH> IT_FO_PRE_OPER_SCHServices.GetQueryable() => context.Set<T_FO_PRE_OPER_SCH>();

        IQueryable<T_FO_CRUCIAL_LICENSE_JOB> IT_FO_CRUCIAL_LICENSE_JOBServices.GetQueryable() => context.Set<T_FO_CRUCIAL_LICENSE_JOB>();

        IQueryable<T_FO_TECH_DISCLOSURE_FROM> IT_FO_TECH_DISCLOSURE_FROMServices.GetQueryable() => context.Set<T_FO_TECH_DISCLOSURE_FROM>();

        IQueryable<T_FO_JOB_ACTIVITY_RECORD> IT_FO_JOB_ACTIVITY_RECORDServices.GetQueryable() => context.Set<T_FO_JOB_ACTIVITY_RECORD>();

        IQueryable<T_FO_CURRENT_CLASS_RECORD> IT_FO_CURRENT_CLASS_RECORDServices.GetQueryable() => context.Set<T_FO_CURRENT_CLASS_RECORD>();

        IQueryable<T_FO_TEAM_ACTIVITY> IT_FO_TEAM_ACTIVITYServices.GetQueryable() => context.Set<T_FO_TEAM_ACTIVITY>();

        IQueryable<T_FO_PRE_SHIFT_MEETING_RECORD> IT_FO_PRE_SHIFT_MEETING_RECORDServices.GetQueryable() => context.Set<T_FO_PRE_SHIFT_MEETING_RECORD>();

        IQueryable<T_BI_NOTIFICATION_TASK_NEW> IT_BI_NOTIFICATION_TASK_NEWServices.GetQueryable() => context.Set<T_BI_NOTIFICATION_TASK_NEW>();

        IQueryable<T_FM_DEPARTMENT> IT_FM_DEPARTMENTServices.GetQueryable() => context.Set<T_FM_DEPARTMENT>();
    }
}
