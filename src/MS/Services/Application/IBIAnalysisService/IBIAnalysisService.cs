/*
 * Declares the read side of the BI reports, with three result types. Form and organisation lookups
 * answer DictionaryDataForBi, the year's analysis list answers AnalysisDto, and the module tables
 * answer BIAnalysisDto. The table methods fall into groups by prefix (HM, BS, WZI, ZCO, Sum), one
 * method per statistic. Most take a year, and the plan-range, BS and WZI ones also take
 * isRetrospect.
 */
using NORNEZA.MS.Services.Contracts.Dtos;

namespace NORNEZA.MS.Services.Application.IBIAnalysisService
{
    /// <summary>
    /// The BI report tables: each method reads the table its name names, for the year (and month,
    /// analysis table or organisation) given, and answers one DTO per row.
    /// </summary>
    public interface IBIAnalysisService
    {
        /// <summary>
        /// Takes both a year and a month, whereas the next method narrows the same table id by year
        /// only.
        /// </summary>
        IEnumerable<DictionaryDataForBi> GetSendOrgDataByTableID(string tableID, int year, int month);
        IEnumerable<DictionaryDataForBi> GetSendOrgDataForAnalysisTableYear(string tableID, int year);
        /// <summary>
        /// orgID and month are nullable, so a caller may leave the organisation or the month unset.
        /// </summary>
        IEnumerable<DictionaryDataForBi> GetRegionFormListData(string tableID, Guid? orgID, bool isCompany, int year, int? month);
        /// <summary>
        /// Answers a single DTO, not a sequence, for one form run guid.
        /// </summary>
        BIAnalysisDto GetAnalysisParmByNodeInstanceID(Guid formRunGuid);
        IEnumerable<BIAnalysisDto> GetRunAnalysis(Guid formInstancesId, int year);
        IEnumerable<AnalysisDto> GetYearAnalysisTable(int year);

        /// <summary>
        /// The plan-range group: each of its three methods takes a year and isRetrospect and
        /// answers BIAnalysisDto rows.
        /// </summary>
        IEnumerable<BIAnalysisDto> GetPlanRangeAnalysis(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetHMPlanRangePlaceForZhuang(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetHMPlanRangePlaceForChang(int year, bool isRetrospect);
        /// <summary>
        /// Answers a nullable decimal, so it may return null; planId is required and rangePlanID is
        /// optional.
        /// </summary>
        decimal? GetTargetNum(Guid planId, Guid? rangePlanID);

        /// <summary>
        /// The HM tables take only a year, with no isRetrospect flag.
        /// </summary>
        IEnumerable<BIAnalysisDto> GetHMSafeCheckTable(int year);
        IEnumerable<BIAnalysisDto> GetHMNoticeTable(int year);
        IEnumerable<BIAnalysisDto> GetHMRiskRecordTable(int year);
        IEnumerable<BIAnalysisDto> GetHMHazardRecordTable(int year);
        IEnumerable<BIAnalysisDto> GetHMEvalResultTable(int year);
        IEnumerable<BIAnalysisDto> GetHMJobTaskIdentifyTable(int year);
        IEnumerable<BIAnalysisDto> GetHMOperationCountTable(int year);
        IEnumerable<BIAnalysisDto> GetHMOrdinaryTable(int year);
        IEnumerable<BIAnalysisDto> GetHMCrucialTable(int year);
        IEnumerable<BIAnalysisDto> GetHMLicenseTable(int year);
        IEnumerable<BIAnalysisDto> GetHMFilePublishTable(int year);

        /// <summary>
        /// The BS tables all take a year and isRetrospect.
        /// </summary>
        IEnumerable<BIAnalysisDto> GetBSSafeCheckTable(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetBSProjectCheckCountTable(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetBSRiskSubmitTable(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetBSSubmitContentDealTable(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetBSRiskSubmitDelayTable(int year, bool isRetrospect);

        /// <summary>
        /// Like the BS tables, the WZI tables take a year and isRetrospect.
        /// </summary>
        IEnumerable<BIAnalysisDto> GetWZIEventCountTable(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetWZIPreOperSchTable(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetWZILicenseMonthlyTable(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetWZITechDisclosureFromTable(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetWZIJobActivityRecordTable(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetWZICurrentClassRecordTable(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetWZITeamActivityTable(int year, bool isRetrospect);
        IEnumerable<BIAnalysisDto> GetWZIPreShiftMeetingRecordTable(int year, bool isRetrospect);

        /// <summary>
        /// The ZCO tables take a year and no isRetrospect flag, except
        /// GetZCOCheckListDealStatusTable, which takes no parameters at all.
        /// </summary>
        IEnumerable<BIAnalysisDto> GetZCODepStopCountTable(int year);
        IEnumerable<BIAnalysisDto> GetZCOOHSETargetTable(int year);
        IEnumerable<BIAnalysisDto> GetZCOLicenseJobTable(int year);
        IEnumerable<BIAnalysisDto> GetZCOCheckListDealStatusTable();
        IEnumerable<BIAnalysisDto> GetZCOTaskRisksSafeMeasureCheckTable(int year);
        IEnumerable<BIAnalysisDto> GetZCOShiJianCountTable(int year);
        IEnumerable<BIAnalysisDto> GetZCOMenjinshenQingCountTable(int year);
        IEnumerable<BIAnalysisDto> GetZCOPECTargetTable(int year);
        IEnumerable<BIAnalysisDto> GetZCOXUNHuanCountTable(int year);
        IEnumerable<BIAnalysisDto> GetZCOPlanCountTable(int year);

        /// <summary>
        /// GetSumStatisticsTable takes no parameters, while GetSumDepStatisticsTable takes a year.
        /// </summary>
        IEnumerable<BIAnalysisDto> GetSumStatisticsTable();
        IEnumerable<BIAnalysisDto> GetSumDepStatisticsTable(int year);
    }
}
