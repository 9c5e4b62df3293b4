/*
 * Queries the BI report endpoints through query-string parameters and checks which rows of one
 * organisation they answer. Call sends a GET or a bodyless POST and parses the JSON. Rows keeps
 * only the array items whose sendOrgID is the test's organisation and sorts one field as strings,
 * so the comparisons do not depend on order or on other organisations' rows. Each test inserts
 * rows in and around the year 2030 and expects only those of the requested period, status or plan.
 */
using System.Net.Http.Json;
using System.Text.Json;
using NORNEZA.MS.Domain.Entities;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.SC.BI;
using Xunit;

namespace NORNEZA.WebApi.Tests;

/// <summary>
/// The BI report tables of BIAnalysisController: read-only, answered as JSON. Their rows lie in
/// 2030, so that jobs counting past rows of every organisation do not see them.
/// </summary>
[Collection("api")]
public class BIAnalysisReportTests(ApiFixture api)
{
    /// <summary>
    /// 10 May 2030; the tests shift it by months or years to place rows outside the requested
    /// period.
    /// </summary>
    private static readonly DateTime Day = new(2030, 5, 10);

    private async Task<JsonElement> Call(string job, string query, bool get = false)
    {
        var url = "/api/PP/BIAnalysis/" + job + "?" + query;
        // The POST has no content, so every parameter travels in the query string.
        var response = get ? await api.Client.GetAsync(url) : await api.Client.PostAsync(url, null);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>The answered rows sent by the organisation, by one of their fields.</summary>
    private async Task<List<string>> Rows(string job, string query, Guid org, string field, bool get = false) =>
        (await Call(job, query, get)).EnumerateArray()
            .Where(r => r.GetProperty("sendOrgID").ToString() == org.ToString())
            .Select(r => r.GetProperty(field).ToString()).OrderBy(v => v).ToList();

    /// <summary>
    /// For table 20 in May 2030 only the total 5 comes back. The 2030 year query adds the July
    /// row's 7 and leaves out the 2029 row's 1. GetRunAnalysis, given may's ID, returns the form
    /// names of all three 2030 rows, not only may's. The range plan is found by its RangePlanID,
    /// answering its plan and place.
    /// </summary>
    [Fact]
    public async Task AnalysisTablesAnswerTheFormRunAnalysesOfThePeriod()
    {
        var org = Guid.NewGuid();
        var may = new T_BI_FORM_RUN_ANALYSIS { ORG_ID = org, NUM = 20, FORM_NAME = "检查任务制定", TOTAL_QTY = 5, FINISH_QTY = 4, ANALYSIS_DATE = Day };
        var range = new T_HM_RangePlan { ORG_ID = org, PlanID = Guid.NewGuid(), PlanRangePlaceID = Guid.NewGuid(), RangePlanID = Guid.NewGuid() };
        ApiFixture.Insert(may, range,
            new T_BI_FORM_RUN_ANALYSIS { ORG_ID = org, NUM = 20, FORM_NAME = "检查任务制定", TOTAL_QTY = 7, ANALYSIS_DATE = Day.AddMonths(2) },
            new T_BI_FORM_RUN_ANALYSIS { ORG_ID = org, NUM = 21, FORM_NAME = "检查记录", TOTAL_QTY = 9, ANALYSIS_DATE = Day },
            new T_BI_FORM_RUN_ANALYSIS { ORG_ID = org, NUM = 20, FORM_NAME = "检查任务制定", TOTAL_QTY = 1, ANALYSIS_DATE = Day.AddYears(-1) });

        Assert.Equal(["5"], await Rows("GetSendOrgDataByTableID", "tableID=20&year=2030&month=5", org, "value"));
        Assert.Equal(["5", "7"], await Rows("GetSendOrgDataForAnalysisTableYear", "tableID=20&year=2030", org, "value"));
        Assert.Equal(["5", "7"], await Rows("GetRegionFormListData", $"tableID=20&orgID={org}&isCompany=false&year=2030", org, "value"));
        // An unknown orgID yields no rows for the organisation.
        Assert.Empty(await Rows("GetRegionFormListData", $"tableID=20&orgID={Guid.NewGuid()}&isCompany=false&year=2030", org, "value"));
        Assert.Equal(["检查任务制定", "检查任务制定", "检查记录"], await Rows("GetRunAnalysis", $"formInstancesId={may.ID}&year=2030", org, "analyzeContent"));
        Assert.Equal(["5", "7", "9"], await Rows("GetYearAnalysisTable", "year=2030", org, "totalQty"));
        var parm = await Call("GetAnalysisParmByNodeInstanceID", $"formRunGuid={range.RangePlanID}", get: true);
        Assert.Equal((range.PlanID, range.PlanRangePlaceID), (parm.GetProperty("planID").GetGuid(), parm.GetProperty("planRangePlaceID").GetGuid()));
    }

    /// <summary>
    /// Unit and bare share area type 装置 and area has 厂区; only unit has range plans, completed 12, 4
    /// and 8 times. All three places appear in the range analysis, the 装置 table answers only unit,
    /// and the 厂区 table answers only area. The plan's target sums to 12 + 4 + 8 = 24. Unit's target
    /// is the least of its plans, 4, and bare's is 0 because it has no range plan.
    /// </summary>
    [Fact]
    public async Task RangeTablesAnswerPlacesByAreaTypeAndTheTargetOfTheLeastRangePlan()
    {
        var org = Guid.NewGuid();
        var plan = Guid.NewGuid();
        var unit = new T_HM_PLAN_RANGE_PLACE { ORG_ID = org, PLAN_ID = plan, AREA_TYPE = "装置", CREATE_TIME = Day };
        var bare = new T_HM_PLAN_RANGE_PLACE { ORG_ID = org, PLAN_ID = plan, AREA_TYPE = "装置", CREATE_TIME = Day };
        var area = new T_HM_PLAN_RANGE_PLACE { ORG_ID = org, PLAN_ID = plan, AREA_TYPE = "厂区", CREATE_TIME = Day };
        T_HM_RangePlan Range(int times) => new() { ORG_ID = org, PlanID = plan, PlanRangePlaceID = unit.ID, RangePlanID = Guid.NewGuid(), CompleteTimes = times, CREATE_TIME = Day };
        ApiFixture.Insert(unit, bare, area, Range(12), Range(4), Range(8));

        Assert.Equal(3, (await Rows("GetPlanRangeAnalysis", "year=2030&isRetrospect=false", org, "planRangePlaceID")).Count);
        Assert.Equal([unit.ID.ToString()], await Rows("GetHMPlanRangePlaceForZhuang", "year=2030&isRetrospect=false", org, "planRangePlaceID"));
        Assert.Equal([area.ID.ToString()], await Rows("GetHMPlanRangePlaceForChang", "year=2030&isRetrospect=false", org, "planRangePlaceID"));
        Assert.Equal(24m, (await Call("GetTargetNum", $"planId={plan}", get: true)).GetDecimal());
        Assert.Equal(4m, (await Call("GetTargetNum", $"planId={plan}&rangePlaceId={unit.ID}", get: true)).GetDecimal());
        Assert.Equal(0m, (await Call("GetTargetNum", $"planId={plan}&rangePlaceId={bare.ID}", get: true)).GetDecimal());
    }

    /// <summary>
    /// Both plans share the date, but only released has a notice release, so only it is answered.
    /// The risk record dated 2031 drops out of 2030, and the license table finds no rows because
    /// none are inserted.
    /// </summary>
    [Fact]
    public async Task HMTablesAnswerTheRecordsOfTheYearAndNoticesOnlyOfReleasedPlans()
    {
        var org = Guid.NewGuid();
        var released = new T_HM_EVALUATION_PLAN { ORG_ID = org, CREATE_TIME = Day };
        var record = new T_HM_RISK_RECORD { ORG_ID = org, CREATE_TIME = Day };
        ApiFixture.Insert(released, record, new T_HM_EVALUATION_PLAN { ORG_ID = org, CREATE_TIME = Day },
            new T_HM_NOTICE_RELEASE { ORG_ID = org, EVALUATION_PLAN_ID = released.ID },
            new T_HM_RISK_RECORD { ORG_ID = org, CREATE_TIME = Day.AddYears(1) },
            new T_HM_FILE_PUBLISH { ORG_ID = org, CREATE_TIME = Day });

        Assert.Equal([released.ID.ToString()], await Rows("GetHMNoticeTable", "year=2030", org, "planID"));
        Assert.Equal([record.ID.ToString()], await Rows("GetHMRiskRecordTable", "year=2030", org, "formInstanceID"));
        Assert.Single(await Rows("GetHMFilePublishTable", "year=2030", org, "formInstanceID"));
        Assert.Empty(await Rows("GetHMLicenseTable", "year=2030", org, "formInstanceID"));
    }

    /// <summary>
    /// The submitted safe check (SUBMIT_STATE "1") alone is answered unless isRetrospect is true,
    /// which adds the draft. Likewise, only the meeting record with COMMIT_STATE 1 is answered.
    /// </summary>
    [Fact]
    public async Task BSAndWZITablesKeepOnlySubmittedFormsUnlessRetrospect()
    {
        var org = Guid.NewGuid();
        Guid submitted = Guid.NewGuid(), draft = Guid.NewGuid(), meeting = Guid.NewGuid();
        ApiFixture.Insert(
            new T_BS_SAFE_CHECK { ORG_ID = org, CREATE_TIME = Day, SUBMIT_STATE = "1", FORM_INSTANCE_ID = submitted, SAFE_CHECK_ID = submitted },
            new T_BS_SAFE_CHECK { ORG_ID = org, CREATE_TIME = Day, SUBMIT_STATE = "0", FORM_INSTANCE_ID = draft, SAFE_CHECK_ID = draft },
            new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, CREATE_TIME = Day, COMMIT_STATE = 1, FORM_INSTANCE_ID = meeting, PRE_SHIFT_MEETING_RECORD_ID = meeting },
            new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, CREATE_TIME = Day, FORM_INSTANCE_ID = draft, PRE_SHIFT_MEETING_RECORD_ID = draft });

        Assert.Equal([submitted.ToString()], await Rows("GetBSSafeCheckTable", "year=2030&isRetrospect=false", org, "formInstanceID"));
        Assert.Equal(2, (await Rows("GetBSSafeCheckTable", "year=2030&isRetrospect=true", org, "formInstanceID")).Count);
        Assert.Equal([meeting.ToString()], await Rows("GetWZIPreShiftMeetingRecordTable", "year=2030&isRetrospect=false", org, "formInstanceID"));
        Assert.Empty(await Rows("GetWZITeamActivityTable", "year=2030&isRetrospect=false", org, "formInstanceID"));
    }

    /// <summary>
    /// All calls are GETs. The department stop table answers only its 2030 row. The check list
    /// table takes no year and still answers the row dated 2025. The ShiJian count reads job event
    /// records, and the plan count has no rows to find.
    /// </summary>
    [Fact]
    public async Task ZCOTablesAnswerTheRecordsOfTheYear()
    {
        var org = Guid.NewGuid();
        ApiFixture.Insert(new T_ZCO_DEP_STOP { ORG_ID = org, CREATE_TIME = Day }, new T_ZCO_DEP_STOP { ORG_ID = org, CREATE_TIME = Day.AddYears(-1) },
            new T_ZCO_CHECK_LIST_DEAL { ORG_ID = org, CREATE_TIME = Day.AddYears(-5) }, new T_FO_JOB_EVENT_RECORD { ORG_ID = org, CREATE_TIME = Day });

        Assert.Single(await Rows("GetZCODepStopCountTable", "year=2030", org, "formInstanceID", get: true));
        Assert.Single(await Rows("GetZCOCheckListDealStatusTable", "", org, "formInstanceID", get: true));
        Assert.Single(await Rows("GetZCOShiJianCountTable", "year=2030", org, "formInstanceID", get: true));
        Assert.Empty(await Rows("GetZCOPlanCountTable", "year=2030", org, "formInstanceID", get: true));
    }

    /// <summary>
    /// The module name includes the organisation's GUID, so its row can be picked out among the
    /// totals of all organisations. Without a year, the sum covers both rows: 5 + 3 = 8 total and 1
    /// + 2 = 3 finished. The department sum for 2030 gives only 5. The evaluation notice list
    /// answers six rows, each reading 无.
    /// </summary>
    [Fact]
    public async Task SummariesTotalTheAnalysesAndEvaluationNoticesFallBackToSixEmptyRows()
    {
        var org = Guid.NewGuid();
        var module = "模块" + org;
        ApiFixture.Insert(new T_BI_FORM_RUN_ANALYSIS { ORG_ID = org, MOUDLE_NAME = module, TOTAL_QTY = 5, FINISH_QTY = 1, ANALYSIS_DATE = Day },
            new T_BI_FORM_RUN_ANALYSIS { ORG_ID = org, MOUDLE_NAME = module, TOTAL_QTY = 3, FINISH_QTY = 2, ANALYSIS_DATE = Day.AddYears(1) });

        var sum = (await Call("GetSumStatisticsTable", "")).EnumerateArray().Single(r => r.GetProperty("analyzeContent").GetString() == module);
        Assert.Equal((8, 3), (sum.GetProperty("totalQty").GetInt32(), sum.GetProperty("finishQty").GetInt32()));
        Assert.Equal(["5"], await Rows("GetSumDepStatisticsTable", "year=2030", org, "totalQty"));
        var notices = (await Call("GetNTAEvaluationListForClose", "year=2030")).EnumerateArray().ToList();
        Assert.Equal(6, notices.Count);
        Assert.All(notices, n => Assert.Equal("无", n.GetProperty("analyzeContent").GetString()));
    }
}
