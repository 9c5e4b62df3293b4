/*
 * Posts to the safety-check statistics endpoints and checks the rows that each call writes from
 * the seeded checks and hazards. Check builds one safety check per call, and each test seeds its
 * own organisation through it. The tests cover the monthly statistics of one organisation, the
 * yearly counts per check level with the recomputed hazard months, a New Year's Day run recounting
 * the year before, and the yearly counts per inspection object and check type.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using Xunit;

namespace NORNEZA.WebApi.Tests;

[Collection("api")]
public class BISAFEControllerTests(ApiFixture api)
{
    /// <summary>
    /// finished maps to SafeCheckState.Finished and anything else to state 0. level and checkObject
    /// stay null unless they are given.
    /// </summary>
    private static T_BS_SAFE_CHECK Check(Guid org, DateTime created, Guid? type, bool inTime, bool finished, Guid? level = null, int? checkObject = null) =>
        new() { ORG_ID = org, CREATE_TIME = created, CHECK_TYPE_ID = type, CHECK_TYPE_LEVEL_ID = level, CHECKOBJECT = checkObject, ISFINISHINTTIME = inTime, STATECHECK = finished ? SafeCheckState.Finished : 0 };

    [Fact]
    public async Task AddSafeInfoReplacesTheSafetyCheckStatisticsOfTheOrganisation()
    {
        var org = Guid.NewGuid();
        var type = new T_BS_CHECK_TYPE { ORG_ID = org, NAME = "日常检查", NUM = 1 };
        var task = new T_FM_SYNC_TASK { ORG_ID = org };
        // other has a different code and must survive. The old BI002_BSSAFECHECK summary and the
        // 2043 month row are replaced.
        var other = new T_BI_SUMMARY { ORG_ID = org, CODE = "BI000" };
        ApiFixture.Insert(type, task, other, new T_BS_CHECK_TYPE { ORG_ID = org, NAME = "专项检查", NUM = 2 },
            new T_BI_BSSAFECHECK { ORG_ID = org, YEAR = 2043 }, new T_BI_SUMMARY { ORG_ID = org, CODE = "BI002_BSSAFECHECK" },
            Check(org, new DateTime(2044, 2, 3), type.ID, true, true), Check(org, new DateTime(2044, 5, 10), type.ID, false, false),
            Check(org, new DateTime(2044, 5, 20), type.ID, true, true), Check(Guid.NewGuid(), new DateTime(2044, 5, 10), type.ID, true, true));

        // Parameter1 is the run date, and the task named by Keyword gets it as
        // CURR_TASK_START_TIME.
        var result = await api.Post("/api/PP/BISAFE/AddSafeInfo", new { OrgId = org, Keyword = task.ID.ToString(), Parameter1 = "2044-05-15" });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        var months = ApiFixture.Read<T_BI_BSSAFECHECK>().Where(r => r.ORG_ID == org).OrderBy(r => r.MONTH).ToList();
        // There are rows for January to May only, the months up to the run date, and the 2043 row
        // is gone.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, months.Select(r => r.MONTH));
        Assert.Equal((2044, 1, 1, 1), (months[1].YEAR, months[1].CHECK_COUNT, months[1].FINISH_COUNT, months[1].INTTIME_COUNT));
        // May counts only the 10 May check. The 20 May check is after the run date, and the other
        // organisation's check is left out.
        Assert.Equal((1, 0), (months[4].CHECK_COUNT, months[4].FINISH_COUNT));
        var byType = Assert.Single(ApiFixture.Read<T_BI_BSCHECKTYPE>(), r => r.ORG_ID == org);
        // Only the type that has checks gets a row: its two checks are those of Feb and 10 May,
        // one of them finished.
        Assert.Equal(("日常检查", 2, 1), (byType.NAME, byType.CHECK_COUNT, byType.FINISH_COUNT));
        var summaries = ApiFixture.Read<T_BI_SUMMARY>().Where(r => r.ORG_ID == org).ToList();
        Assert.Contains(summaries, r => r.ID == other.ID);
        var summary = summaries.Single(r => r.CODE == "BI002_BSSAFECHECK");
        // Both 50% figures are 1 of the 2 checks.
        Assert.Equal((2, 1, 0, 1, "50%", "50%"), (summary.Count1, summary.Count2, summary.Count3, summary.Count4, summary.Parameter7, summary.Parameter8));
        // 7 is the five month rows plus the one type row plus the one summary.
        Assert.Equal(7, ApiFixture.Read<T_BI_RUNLOG>().Single(r => r.ORG_ID == org).DATA_COUNT);
        Assert.Equal(new DateTime(2044, 5, 15), ApiFixture.Read<T_FM_SYNC_TASK>().Single(t => t.ID == task.ID).CURR_TASK_START_TIME);
    }

    [Fact]
    public async Task AddSafeInfoYearCountsChecksPerLevelAndRecomputesTheRecentHazardMonths()
    {
        var org = Guid.NewGuid();
        var company = new T_FM_ENUMS { CODE = "HMLevleEnum", VALUE = 1, NAME = "公司级", NUM = 1 };
        var level = new T_BS_CHECK_TYPE_LEVEL { ORG_ID = org, CheckLevel_ENUMS_ID = company.ID };
        // Builds a stored 2049 hazard month row with given in-time and late counts, for Develop
        // unless another mine type is given.
        T_BI_BSCHECKTYPE_YEAR Stored(int month, int inTime, int late, BSMineTypeEnum mineType = BSMineTypeEnum.Develop) =>
            new() { ORG_ID = org, YEAR = 2049, MONTH = month, MineType = mineType, INTTIMECOUNT = inTime, OUTTIMECOUNT = late };
        // april holds 9 late hazards that no longer match the table, so the run must recompute it
        // in place and keep its ID.
        var april = Stored(4, 0, 9);
        // The seed has two company-level May checks (one in time and finished, one late and open)
        // and one late but finished check with no level.
        ApiFixture.Insert(company, level, new T_FM_ENUMS { CODE = "HMLevleEnum", VALUE = 2, NAME = "部门级", NUM = 2 },
            Check(org, new DateTime(2049, 5, 2), null, true, true, level.ID), Check(org, new DateTime(2049, 5, 3), null, false, false, level.ID),
            Check(org, new DateTime(2049, 5, 4), null, false, true),
            new T_BS_RISK_SUBMIT_CONTENT { ORG_ID = org, CREATE_TIME = new DateTime(2049, 5, 10), ISFINISHINTTIME = true, OKDATE = new DateTime(2049, 5, 12) },
            new T_BS_RISK_SUBMIT_CONTENT { ORG_ID = org, CREATE_TIME = new DateTime(2049, 4, 10) },
            april, Stored(2, 4, 0), Stored(1, 100, 0, (BSMineTypeEnum)7));

        // Here the date comes first and caculateMonth=3 follows the '|'.
        var result = await api.Post("/api/PP/BISAFE/AddSafeInfoYear", new { OrgId = org, Parameter1 = "2049-05-15|caculateMonth=3" });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        var levels = ApiFixture.Read<T_BI_BSSAFECHECK_YEAR>().Where(r => r.YEAR == 2049).OrderBy(r => r.ROW_NO).ToList();
        // The company level counts its two May checks, and the check without a level is not
        // counted there.
        Assert.Equal(((FMDepartmentType)1, "公司级", 2, 2), (levels[0].LEVEL, levels[0].NAME, levels[0].COUNTMAY, levels[0].COUNTTOTAL));
        // The department level has no checks, so it gets 0 for May, the run's month, but null for
        // April.
        Assert.Equal((0, (int?)null), (levels[1].COUNTMAY, levels[1].COUNTAPRIL));
        var hazards = ApiFixture.Read<T_BI_BSCHECKTYPE_YEAR>().Where(r => r.YEAR == 2049 && r.MineType == BSMineTypeEnum.Develop).ToList();
        var may = hazards.Single(r => r.MONTH == 5);
        // The 10 May hazard was rectified in time on 12 May, which gives May 1 of 1 at 100%.
        Assert.Equal((1, 1, 100m), (may.INTTIMECOUNT, may.ALLCOUNT, may.FINISHPERCENT));
        var recomputed = hazards.Single(r => r.MONTH == 4);
        // April's stored 9 late hazards become 0, and the one open hazard of 10 April is counted
        // as unfinished.
        Assert.Equal((april.ID, 0, 1, 0m), (recomputed.ID, recomputed.OUTTIMECOUNT, recomputed.NOTFINISHCOUN, recomputed.FINISHPERCENT));
        var summaries = ApiFixture.Read<T_BI_SUMMARY>().Where(r => r.CODE == "BI051_BSCOMPANYYEAR").ToList();
        var checks = summaries.Single(r => r.PART == 1);
        // 66.67% and 33.33% are 2 and 1 of the year's 3 checks: two checks are finished and one is
        // in time.
        Assert.Equal((3, 1, 1, 1, "66.67%", "33.33%"), (checks.Count1, checks.Count2, checks.Count3, checks.Count4, checks.Parameter7, checks.Parameter8));
        // May, April and March are recomputed; February, stored, is added (the other object's January is not).
        var rectified = summaries.Single(r => r.PART == 3);
        // 6 is May's 1 plus April's 1 plus February's stored 4. 5 is May's 1 in time plus
        // February's 4, and 5 of 6 is 83.33%.
        Assert.Equal((6, 0, 5, "83.33%"), (rectified.Count1, rectified.Count2, rectified.Count3, rectified.Parameter7));
    }

    [Fact]
    public async Task AddSafeInfoYearOnNewYearsDayRecountsDecemberIntoTheYearBefore()
    {
        var org = Guid.NewGuid();
        var team = new T_FM_ENUMS { CODE = "HMLevleEnum", VALUE = 5, NAME = "班组级", NUM = 5 };
        var level = new T_BS_CHECK_TYPE_LEVEL { ORG_ID = org, CheckLevel_ENUMS_ID = team.ID };
        // The 2047 row already holds 3 for November, which the run must keep.
        var lastYear = new T_BI_BSSAFECHECK_YEAR { ORG_ID = org, YEAR = 2047, LEVEL = (FMDepartmentType)5, NAME = "班组级", COUNTNOVEMBER = 3 };
        ApiFixture.Insert(team, level, lastYear,
            Check(org, new DateTime(2047, 12, 31, 18, 0, 0), null, true, true, level.ID), Check(org, new DateTime(2047, 12, 30), null, true, true, level.ID));

        var result = await api.Post("/api/PP/BISAFE/AddSafeInfoYear", new { OrgId = org, Parameter1 = "2048-01-01" });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        var rows = ApiFixture.Read<T_BI_BSSAFECHECK_YEAR>().Where(r => r.LEVEL == (FMDepartmentType)5).ToList();
        var december = rows.Single(r => r.YEAR == 2047);
        // COUNTTOTAL 5 is November's 3 plus December's 2.
        Assert.Equal((2, 5), (december.COUNTDECEMBER, december.COUNTTOTAL));
        // January has no checks yet: December's are not written into it.
        Assert.Null(rows.Single(r => r.YEAR == 2048).COUNTJANUARY);
    }

    [Fact]
    public async Task AddDepartmentSafeInfoYearCountsEachInspectionObjectByCheckType()
    {
        var org = Guid.NewGuid();
        var type = new T_BS_CHECK_TYPE { ORG_ID = org, NAME = "日常检查", NUM = 1 };
        var april = Check(org, new DateTime(2047, 4, 6), type.ID, true, true, checkObject: 9);
        // An object without typed checks comes first: it writes nothing and leaves nothing to the next.
        ApiFixture.Insert(Check(org, new DateTime(2047, 4, 1), null, false, false, checkObject: 8));
        // Object 7 has a stored hazard month older than the window: it is not counted for object 9.
        ApiFixture.Insert(type, april, Check(org, new DateTime(2047, 5, 6), type.ID, false, false, checkObject: 9),
            new T_BI_BSCHECKTYPE_YEAR { ORG_ID = org, YEAR = 2047, MONTH = 1, MineType = (BSMineTypeEnum)7, INTTIMECOUNT = 100 },
            new T_BS_RISK_SUBMIT_CONTENT { ORG_ID = org, CREATE_TIME = new DateTime(2047, 4, 8), ISFINISHINTTIME = true, OKDATE = new DateTime(2047, 4, 9), SAFE_CHECK_ID = april.ID });

        // No caculateMonth is given, yet object 9 still gets month rows for March, April and May.
        var result = await api.Post("/api/PP/BISAFE/AddDepartmentSafeInfoYear", new { OrgId = org, Parameter1 = "2047-05-15" });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        // There is one row for object 9 and its check type, with one check in April and one in
        // May.
        var row = Assert.Single(ApiFixture.Read<T_BI_BSSAFECHECKTYPE_YEAR>(), r => r.YEAR == 2047);
        Assert.Equal(((BSMineTypeEnum)9, type.ID, "日常检查"), (row.MineType, row.CHECK_TYPE_ID.Value, row.NAME));
        Assert.Equal((1, 1, 2, (int?)null), (row.COUNTAPRIL, row.COUNTMAY, row.COUNTTOTAL, row.COUNTJUNE));
        var summaries = ApiFixture.Read<T_BI_SUMMARY>().Where(r => r.CODE == "BI052_BSSafeCheckYear").ToList();
        var checks = Assert.Single(summaries, r => r.PART == 1);
        // The summary is keyed by the check's inspection object, here 9.
        Assert.Equal(((BSMineTypeEditEnum)9, 2, 1, 1), (checks.MineType, checks.Count1, checks.Count2, checks.Count4));
        // The single hazard raised from the April check was rectified the next day, so it is
        // counted in both Count1 and Count3.
        Assert.Equal((1, 1), (summaries.Single(r => r.PART == 3).Count1, summaries.Single(r => r.PART == 3).Count3));
        var months = ApiFixture.Read<T_BI_BSCHECKTYPE_YEAR>().Where(r => r.YEAR == 2047 && r.MineType == (BSMineTypeEnum)9).ToList();
        Assert.Equal(new[] { 3, 4, 5 }, months.Select(r => r.MONTH).OrderBy(m => m));
        // April's in-time count of 1 comes from that hazard.
        Assert.Equal(1, months.Single(r => r.MONTH == 4).INTTIMECOUNT);
    }
}
