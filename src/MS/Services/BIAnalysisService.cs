/*
 * Builds the rows of the BI report tables from the database context. Most public methods hand one
 * entity set to Rows, which keeps the rows created in a given calendar year and maps each to a
 * BIAnalysisDto; an optional delegate can override the identifying fields. The form-run analysis
 * methods take a different path. Analyses cuts T_BI_FORM_RUN_ANALYSIS to a year or a month by
 * ANALYSIS_DATE, and SentData picks one form number and projects each organisation's form name and
 * total. The two summary methods group form-run analyses by module or by organisation and sum
 * their quantities. Every query ends in ToList or FirstOrDefault inside its method, so callers get
 * loaded results, and nothing here writes to the database.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;
using NORNEZA.MS.Domain.Entities;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.SC.BI;
using NORNEZA.MS.Services.Application.IBIAnalysisService;
using NORNEZA.MS.Services.Contracts.Dtos;

namespace NORNEZA.MS.Services
{
    /// <summary>
    /// The BI report tables, read from the tables their names name. Records of a year are those
    /// made (CREATE_TIME) in it; form-run analyses count by their ANALYSIS_DATE.
    /// </summary>
    public class BIAnalysisService : IBIAnalysisService
    {
        /// <summary>
        /// These are exact AREA_TYPE values that PlanRangePlaces matches:
        /// GetHMPlanRangePlaceForZhuang passes Unit and GetHMPlanRangePlaceForChang passes
        /// PlantArea.
        /// </summary>
        private const string Unit = "装置";
        private const string PlantArea = "厂区";

        /// <summary>
        /// This is the one context that every query of this class runs on. Each method loads its
        /// results before returning, so nothing it returns depends on the context staying open.
        /// </summary>
        private readonly MigrationContext context;

        public BIAnalysisService(MigrationContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// One DTO per row made in the year (every row where no year is given): its ID as
        /// FormInstanceID, organisation and creation time; fill sets what the table adds.
        /// </summary>
        private List<BIAnalysisDto> Rows<T>(IQueryable<T> rows, int? year, Action<T, BIAnalysisDto> fill = null) where T : EntityBase
        {
            // A null year skips the filter, so every row of the table is mapped whatever its
            // CREATE_TIME.
            if (year != null)
            {
                // The range is half-open. For year Y, start is 1 January of Y at midnight and end
                // is 1 January of Y+1, so a row made in the last minute of Y counts and one made
                // at the first instant of Y+1 falls to the next year.
                var start = new DateTime(year.Value, 1, 1);
                var end = start.AddYears(1);
                rows = rows.Where(t => t.CREATE_TIME >= start && t.CREATE_TIME < end);
            }
            // AsEnumerable ends the SQL part here. The year filter above and any Where the caller
            // added run in the database, while the projection and the fill delegate run in memory,
            // because an Action cannot be translated to SQL. Each matching row is loaded as a
            // whole entity.
            return rows.AsEnumerable().Select(t =>
            {
                // The defaults are set first so that fill can overwrite them; several callers
                // replace FormInstanceID with the row's FORM_INSTANCE_ID, RangePlanID or plan ID.
                var dto = new BIAnalysisDto { FormInstanceID = t.ID, SendOrgID = t.ORG_ID, AnalyzeDate = t.CREATE_TIME };
                fill?.Invoke(t, dto);
                return dto;
            }).ToList();
        }

        /// <summary>The form-run analyses of the year, or of one month of it.</summary>
        private IQueryable<T_BI_FORM_RUN_ANALYSIS> Analyses(int year, int? month)
        {
            // For month 3 of year Y, the window runs from 1 March to 1 April of Y; with no month,
            // it runs from 1 January of Y to 1 January of Y+1. A month outside 1 to 12 makes the
            // DateTime constructor throw ArgumentOutOfRangeException. The query is returned
            // unexecuted so callers can add filters.
            var start = new DateTime(year, month ?? 1, 1);
            var end = month == null ? start.AddYears(1) : start.AddMonths(1);
            return context.Set<T_BI_FORM_RUN_ANALYSIS>().Where(t => t.ANALYSIS_DATE >= start && t.ANALYSIS_DATE < end);
        }

        /// <summary>What each organisation sent for one analysis table (its form number).</summary>
        private List<DictionaryDataForBi> SentData(IQueryable<T_BI_FORM_RUN_ANALYSIS> analyses, string tableID)
        {
            // tableID is compared with the text form of NUM, so "7" matches NUM 7 but "07" does
            // not. The analyses query passed in, with any organisation filter the caller added,
            // runs here once through ToList.
            return analyses.Where(t => t.NUM.ToString() == tableID)
                .Select(t => new DictionaryDataForBi { SendOrgID = t.ORG_ID, Key = t.FORM_NAME, Value = t.TOTAL_QTY }).ToList();
        }

        public IEnumerable<DictionaryDataForBi> GetSendOrgDataByTableID(string tableID, int year, int month)
        {
            return SentData(Analyses(year, month), tableID);
        }

        public IEnumerable<DictionaryDataForBi> GetSendOrgDataForAnalysisTableYear(string tableID, int year)
        {
            return SentData(Analyses(year, null), tableID);
        }

        /// <summary>A company sees every organisation's data; otherwise only orgID's.</summary>
        public IEnumerable<DictionaryDataForBi> GetRegionFormListData(string tableID, Guid? orgID, bool isCompany, int year, int? month)
        {
            // The isCompany test is inside the expression, so it is sent with the query as a
            // parameter. When it is true, every row in the time window passes regardless of orgID.
            return SentData(Analyses(year, month).Where(t => isCompany || t.ORG_ID == orgID), tableID);
        }

        /// <summary>The plan and plan place of the range plan the workflow node runs.</summary>
        public BIAnalysisDto GetAnalysisParmByNodeInstanceID(Guid formRunGuid)
        {
            // Returns null when no range plan has that ID. FormInstanceID here is the range plan's
            // own ID, not a form instance.
            return context.Set<T_HM_RangePlan>().Where(t => t.RangePlanID == formRunGuid)
                .Select(t => new BIAnalysisDto { FormInstanceID = t.RangePlanID, PlanID = t.PlanID, PlanRangePlaceID = t.PlanRangePlaceID, SendOrgID = t.ORG_ID })
                .FirstOrDefault();
        }

        /// <summary>The form-run analyses of the year of the organisation of the master row.</summary>
        public IEnumerable<BIAnalysisDto> GetRunAnalysis(Guid formInstancesId, int year)
        {
            // The master row is looked up by its ID only to learn its organisation. If no row has
            // that ID, orgId takes its type's default, and the next query then matches only rows
            // with that ORG_ID.
            var orgId = context.Set<T_BI_FORM_RUN_ANALYSIS>().Where(t => t.ID == formInstancesId).Select(t => t.ORG_ID).FirstOrDefault();
            return Analyses(year, null).Where(t => t.ORG_ID == orgId)
                .Select(t => new BIAnalysisDto { FormInstanceID = t.ID, SendOrgID = t.ORG_ID, AnalyzeDate = t.ANALYSIS_DATE, AnalyzeContent = t.FORM_NAME, TotalQty = t.TOTAL_QTY, FinishQty = t.FINISH_QTY })
                .ToList();
        }

        public IEnumerable<AnalysisDto> GetYearAnalysisTable(int year)
        {
            // Only the year filters these rows, not the organisation, so every organisation's
            // analyses for the year come back, with FINISH_RATE passed through as stored.
            return Analyses(year, null).Select(t => new AnalysisDto
            {
                SendOrgID = t.ORG_ID,
                AnalyzeDate = t.ANALYSIS_DATE,
                ModuleName = t.MOUDLE_NAME,
                FormName = t.FORM_NAME,
                TotalQty = t.TOTAL_QTY,
                FinishQty = t.FINISH_QTY,
                FinishRate = t.FINISH_RATE
            }).ToList();
        }

        public IEnumerable<BIAnalysisDto> GetPlanRangeAnalysis(int year, bool isRetrospect)
        {
            // These T_HM_RangePlan rows are filtered by CREATE_TIME through Rows. The fill
            // replaces FormInstanceID with RangePlanID, which is the same value
            // GetAnalysisParmByNodeInstanceID reports for that range plan.
            return Rows(context.Set<T_HM_RangePlan>(), year, (t, dto) =>
            {
                dto.FormInstanceID = t.RangePlanID;
                dto.PlanID = t.PlanID;
                dto.PlanRangePlaceID = t.PlanRangePlaceID;
            });
        }

        private List<BIAnalysisDto> PlanRangePlaces(int year, string areaType)
        {
            // The AREA_TYPE filter is applied before Rows adds the year filter, so both run in one
            // SQL query. FormInstanceID stays the place's own ID and is repeated as
            // PlanRangePlaceID.
            return Rows(context.Set<T_HM_PLAN_RANGE_PLACE>().Where(t => t.AREA_TYPE == areaType), year, (t, dto) =>
            {
                dto.PlanID = t.PLAN_ID;
                dto.PlanRangePlaceID = t.ID;
            });
        }

        public IEnumerable<BIAnalysisDto> GetHMPlanRangePlaceForZhuang(int year, bool isRetrospect)
        {
            return PlanRangePlaces(year, Unit);
        }

        public IEnumerable<BIAnalysisDto> GetHMPlanRangePlaceForChang(int year, bool isRetrospect)
        {
            return PlanRangePlaces(year, PlantArea);
        }

        /// <summary>The checks the plan asks: those of one range plan, or of all its range plans.</summary>
        public decimal? GetTargetNum(Guid planId, Guid? rangePlanID)
        {
            // When rangePlanID is null, the second condition is true for every row, so all range
            // plans of the plan are summed. For example, CompleteTimes values of 2, 3 and 5 give
            // 10, or 3 when the second range plan's ID is given. The cast to decimal? makes the
            // sum nullable.
            return context.Set<T_HM_RangePlan>().Where(t => t.PlanID == planId && (rangePlanID == null || t.RangePlanID == rangePlanID))
                .Sum(t => (decimal?)t.CompleteTimes);
        }

        /// <summary>
        /// This reads the same table as GetBSSafeCheckTable, but here FormInstanceID is the row's
        /// own ID rather than its FORM_INSTANCE_ID.
        /// </summary>
        public IEnumerable<BIAnalysisDto> GetHMSafeCheckTable(int year) => Rows(context.Set<T_BS_SAFE_CHECK>(), year);

        /// <summary>The evaluation plans of the year, each as PlanID.</summary>
        public IEnumerable<BIAnalysisDto> GetHMNoticeTable(int year) => Rows(context.Set<T_HM_EVALUATION_PLAN>(), year, (t, dto) => dto.PlanID = t.ID);

        public IEnumerable<BIAnalysisDto> GetHMRiskRecordTable(int year) => Rows(context.Set<T_HM_RISK_RECORD>(), year);

        public IEnumerable<BIAnalysisDto> GetHMHazardRecordTable(int year) => Rows(context.Set<T_HM_HAZARD_RECORD>(), year);

        public IEnumerable<BIAnalysisDto> GetHMEvalResultTable(int year) => Rows(context.Set<T_HM_EVALUATE_RESULT>(), year);

        public IEnumerable<BIAnalysisDto> GetHMJobTaskIdentifyTable(int year) => Rows(context.Set<T_HM_JOBTASK_IDENTIFY>(), year);

        public IEnumerable<BIAnalysisDto> GetHMOperationCountTable(int year) => Rows(context.Set<T_HM_OPERATION_TASK_DISTINGUISH_ANALYZE>(), year);

        public IEnumerable<BIAnalysisDto> GetHMOrdinaryTable(int year) => Rows(context.Set<T_HM_ORDINARY_TASK_ANALYSIS>(), year);

        public IEnumerable<BIAnalysisDto> GetHMCrucialTable(int year) => Rows(context.Set<T_HM_CRUCIAL_TASK_ANALYSIS>(), year);

        public IEnumerable<BIAnalysisDto> GetHMLicenseTable(int year) => Rows(context.Set<T_HM_LICENSE_ANALYSIS>(), year);

        public IEnumerable<BIAnalysisDto> GetHMFilePublishTable(int year) => Rows(context.Set<T_HM_FILE_PUBLISH>(), year);

        // The BS and WZI records answer their form instance; the caller keeps the submitted ones
        // unless back-filled records (isRetrospect) are asked for.
        public IEnumerable<BIAnalysisDto> GetBSSafeCheckTable(int year, bool isRetrospect) => Rows(context.Set<T_BS_SAFE_CHECK>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        /// <summary>
        /// Returns exactly the rows of GetBSSafeCheckTable, including its FORM_INSTANCE_ID
        /// override.
        /// </summary>
        public IEnumerable<BIAnalysisDto> GetBSProjectCheckCountTable(int year, bool isRetrospect) => GetBSSafeCheckTable(year, isRetrospect);

        public IEnumerable<BIAnalysisDto> GetBSRiskSubmitTable(int year, bool isRetrospect) => Rows(context.Set<T_BS_RISK_SUBMIT>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        public IEnumerable<BIAnalysisDto> GetBSSubmitContentDealTable(int year, bool isRetrospect) => Rows(context.Set<T_BS_RISK_SUBMIT_CONTENT_DEAL>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        public IEnumerable<BIAnalysisDto> GetBSRiskSubmitDelayTable(int year, bool isRetrospect) => Rows(context.Set<T_BS_RISK_SUBMIT_DELAY_APPLY>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        public IEnumerable<BIAnalysisDto> GetWZIEventCountTable(int year, bool isRetrospect) => Rows(context.Set<T_FO_JOB_EVENT_RECORD>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        public IEnumerable<BIAnalysisDto> GetWZIPreOperSchTable(int year, bool isRetrospect) => Rows(context.Set<T_FO_PRE_OPER_SCH>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        public IEnumerable<BIAnalysisDto> GetWZILicenseMonthlyTable(int year, bool isRetrospect) => Rows(context.Set<T_FO_CRUCIAL_LICENSE_JOB>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        public IEnumerable<BIAnalysisDto> GetWZITechDisclosureFromTable(int year, bool isRetrospect) => Rows(context.Set<T_FO_TECH_DISCLOSURE_FROM>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        public IEnumerable<BIAnalysisDto> GetWZIJobActivityRecordTable(int year, bool isRetrospect) => Rows(context.Set<T_FO_JOB_ACTIVITY_RECORD>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        public IEnumerable<BIAnalysisDto> GetWZICurrentClassRecordTable(int year, bool isRetrospect) => Rows(context.Set<T_FO_CURRENT_CLASS_RECORD>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        public IEnumerable<BIAnalysisDto> GetWZITeamActivityTable(int year, bool isRetrospect) => Rows(context.Set<T_FO_TEAM_ACTIVITY>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        public IEnumerable<BIAnalysisDto> GetWZIPreShiftMeetingRecordTable(int year, bool isRetrospect) => Rows(context.Set<T_FO_PRE_SHIFT_MEETING_RECORD>(), year, (t, dto) => dto.FormInstanceID = t.FORM_INSTANCE_ID);

        public IEnumerable<BIAnalysisDto> GetZCODepStopCountTable(int year) => Rows(context.Set<T_ZCO_DEP_STOP>(), year);

        public IEnumerable<BIAnalysisDto> GetZCOOHSETargetTable(int year) => Rows(context.Set<T_ZCO_OHSE_TARGET>(), year);

        /// <summary>
        /// This reads the same table as GetWZILicenseMonthlyTable but keeps the row's ID as
        /// FormInstanceID instead of its form instance.
        /// </summary>
        public IEnumerable<BIAnalysisDto> GetZCOLicenseJobTable(int year) => Rows(context.Set<T_FO_CRUCIAL_LICENSE_JOB>(), year);

        /// <summary>
        /// This is the only report called with a null year, so it returns every row of the table
        /// whatever its creation time.
        /// </summary>
        public IEnumerable<BIAnalysisDto> GetZCOCheckListDealStatusTable() => Rows(context.Set<T_ZCO_CHECK_LIST_DEAL>(), null);

        public IEnumerable<BIAnalysisDto> GetZCOTaskRisksSafeMeasureCheckTable(int year) => Rows(context.Set<T_ZCO_TASK_RISKS_SAFE_MEASURE_CHECK>(), year);

        /// <summary>
        /// This reads the same table as GetWZIEventCountTable, with the row's own ID as
        /// FormInstanceID.
        /// </summary>
        public IEnumerable<BIAnalysisDto> GetZCOShiJianCountTable(int year) => Rows(context.Set<T_FO_JOB_EVENT_RECORD>(), year);

        public IEnumerable<BIAnalysisDto> GetZCOMenjinshenQingCountTable(int year) => Rows(context.Set<T_ZCO_MENJIN_SHENQING>(), year);

        public IEnumerable<BIAnalysisDto> GetZCOPECTargetTable(int year) => Rows(context.Set<T_ZCO_PEC_TARGET>(), year);

        public IEnumerable<BIAnalysisDto> GetZCOXUNHuanCountTable(int year) => Rows(context.Set<T_ZCO_XUNHUAN>(), year);

        public IEnumerable<BIAnalysisDto> GetZCOPlanCountTable(int year) => Rows(context.Set<T_ZCO_PLAN>(), year);

        /// <summary>Company-wide totals of the form-run analyses, one row per module.</summary>
        public IEnumerable<BIAnalysisDto> GetSumStatisticsTable()
        {
            // Unlike the other summaries, this reads the rows of every year. Two rows of one
            // module with TOTAL_QTY 4 and 6 and FINISH_QTY 3 and 5 give one row with TotalQty 10
            // and FinishQty 8. The GroupBy and Sum are translated to a SQL GROUP BY.
            return context.Set<T_BI_FORM_RUN_ANALYSIS>().GroupBy(t => t.MOUDLE_NAME)
                .Select(g => new BIAnalysisDto { AnalyzeContent = g.Key, TotalQty = g.Sum(t => t.TOTAL_QTY), FinishQty = g.Sum(t => t.FINISH_QTY) })
                .ToList();
        }

        /// <summary>The totals of the year's form-run analyses, one row per organisation.</summary>
        public IEnumerable<BIAnalysisDto> GetSumDepStatisticsTable(int year)
        {
            // These are the same sums as GetSumStatisticsTable, but over the year window from
            // Analyses and keyed by ORG_ID. SendOrgID carries the group key, and AnalyzeContent is
            // left unset.
            return Analyses(year, null).GroupBy(t => t.ORG_ID)
                .Select(g => new BIAnalysisDto { SendOrgID = g.Key, TotalQty = g.Sum(t => t.TOTAL_QTY), FinishQty = g.Sum(t => t.FINISH_QTY) })
                .ToList();
        }
    }
}
