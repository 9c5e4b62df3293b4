/*
 * Runs the home-page hazard statistics job through the api fixture and reads back what it wrote.
 * The output is per-month rectification rows for each mine, yearly counts and top check contents,
 * the sync task's cleared parameter, and the sync log with its detail. Two tests post the same
 * body twice to check that a rerun reuses or replaces rows instead of adding to them. One test
 * checks that a window longer than twelve months is refused.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using Xunit;

namespace NORNEZA.WebApi.Tests;

[Collection("api")]
public class BIHomeControllerTests(ApiFixture api)
{
    [Fact]
    public async Task InsertBIHomeSafeWritesTheHazardStatisticsOfEachMine()
    {
        var org = Guid.NewGuid();
        var mine = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "矿山" };
        // The workshop and the group sit under mine, so their hazards count towards it. idle is a
        // second mine whose only hazard has no state.
        var workshop = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "车间", PARENT_ID = mine.ID, DEPARTMENT_TYPE = 1 };
        var group = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "班组", PARENT_ID = workshop.ID, DEPARTMENT_TYPE = 2 };
        var idle = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "矿山二" };
        var task = new T_FM_SYNC_TASK { ORG_ID = org, CODE = "BI_HOME", SYNC_PARAM = "old" };
        // lastMonth is the third day of the month before the current one. The four hazards created
        // on it under the mine fill the mine's later month row.
        var lastMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1).AddDays(2);
        // year matches the date passed in Parameter1, and the 2031 hazards feed the year counts
        // and the top rows.
        var year = new DateTime(2031, 3, 1);
        T_BS_RISK_SUBMIT_CONTENT Hazard(T_FM_DEPARTMENT department, DateTime created, int? state, string content) =>
            new() { ORG_ID = org, DEPARTMENT_ID = department.ID, CREATE_TIME = created, RiskContentState = state, CHECKCONTENT = content };
        // The old top row for 2031 must be replaced by the run.
        ApiFixture.Insert(mine, workshop, group, idle, task, Hazard(idle, lastMonth, null, null),
            Hazard(group, lastMonth, 60, null), Hazard(workshop, lastMonth, 10, null), Hazard(mine, lastMonth, 80, null), Hazard(mine, lastMonth, null, null),
            Hazard(mine, year, 60, "消防"), Hazard(mine, year, null, "消防"), Hazard(workshop, year, null, "用电"),
            new T_BI_HRISK_TOP { ORG_ID = org, YEAR = 2031, CHECKCONTENT = "旧" });

        // Parameter1 carries the month window and the date, separated by '|'. Keyword names the
        // sync task whose SYNC_PARAM ends up as an empty string.
        var body = new { OrgId = org, Keyword = task.ID.ToString(), Parameter1 = "caculateMonth=2|2031-03-01" };
        await api.Post("/api/PP/BIHome/InsertBIHomeSafe", body);
        // A rerun reuses the rows of the same month and year and replaces the year's top rows.
        var result = await api.Post("/api/PP/BIHome/InsertBIHomeSafe", body);

        Assert.True(result.GetProperty("data").GetBoolean());
        var months = ApiFixture.Read<T_BI_HRISKCHANGE_PEC>().Where(r => r.DEPARTMENT_ID == mine.ID).OrderBy(r => r.YEAR * 100 + r.MONTH).ToList();
        Assert.Equal(2, months.Count);
        Assert.Equal((0, "100.00%"), (months[0].CHANGE_PERCENT, months[0].CHANGE_PERCENT_SHOW));
        // Last month holds four hazards for the mine and its sub-departments, with states 60, 10,
        // 80 and none. Two of them are counted in COUNT_DEL, and 2 of 4 gives 50 and "50%".
        Assert.Equal((4, 2, 50m, "50%"), (months[1].COUNT, months[1].COUNT_DEL, months[1].CHANGE_PERCENT, months[1].CHANGE_PERCENT_SHOW));
        // idle's single hazard has no state, so its month row has COUNT 1 at 0 and "0%".
        var unrectified = ApiFixture.Read<T_BI_HRISKCHANGE_PEC>().Single(r => r.DEPARTMENT_ID == idle.ID && r.COUNT == 1);
        Assert.Equal((0m, "0%"), (unrectified.CHANGE_PERCENT, unrectified.CHANGE_PERCENT_SHOW));
        // The year counts take the hazards of the mine's sub-departments too.
        var count = Assert.Single(ApiFixture.Read<T_BI_HRISK_COUNT>(), r => r.DEPARTMENT_ID == mine.ID && r.YEAR == 2031);
        // Of the three 2031 hazards under the mine, the one with a state counts as changed and the
        // two without one count as unchanged.
        Assert.Equal((1, 2), (count.COUNT_CHANGE, count.COUNT_UNCHANGE));
        var top = ApiFixture.Read<T_BI_HRISK_TOP>().Where(r => r.YEAR == 2031).OrderByDescending(r => r.COUNT).Select(r => (r.CHECKCONTENT, r.COUNT));
        // The top rows group the 2031 hazards by CHECKCONTENT, counting two for the first content
        // and one for the second. The old row for 2031 is gone.
        Assert.Equal(new[] { ("消防", 2), ("用电", 1) }, top);
        Assert.Equal("", ApiFixture.Read<T_FM_SYNC_TASK>().Single(t => t.ID == task.ID).SYNC_PARAM);
        // Every department of type 0 counts as a mine, whatever its organisation, so the rows
        // the rerun wrote are counted from the tables: the months, the year counts, the top rows
        // and as many top rows of the first run deleted.
        var written = ApiFixture.Read<T_BI_HRISKCHANGE_PEC>().Count(r => months.Any(m => m.YEAR == r.YEAR && m.MONTH == r.MONTH))
            + ApiFixture.Read<T_BI_HRISK_COUNT>().Count(r => r.YEAR == 2031) + 2 * top.Count();
        var log = ApiFixture.Read<T_FM_SYNC_LOG>().Where(l => l.ORG_ID == org).MaxBy(l => l.START_TIME);
        Assert.Equal(written, Assert.Single(ApiFixture.Read<T_FM_SYNC_LOG_DETAIL>(), d => d.SYNC_LOG_ID == log.ID).DATA_COUNT);
        Assert.Equal(written, log.DATA_COUNT);
    }

    [Fact]
    public async Task InsertBIHomeSafeRerunForLastYearKeepsOneRowAMonth()
    {
        var mine = new T_FM_DEPARTMENT { ORG_ID = Guid.NewGuid(), NAME = "矿山" };
        ApiFixture.Insert(mine);
        // The twelve months up to the last one span the turn of the year (but in January).
        var body = new { OrgId = mine.ORG_ID, Parameter1 = $"caculateMonth=12|{DateTime.Now.Year - 1}-06-01" };

        await api.Post("/api/PP/BIHome/InsertBIHomeSafe", body);
        await api.Post("/api/PP/BIHome/InsertBIHomeSafe", body);

        // After two runs there are twelve rows, one per month, so the rerun found each month's row
        // on both sides of the new year.
        Assert.Equal(12, ApiFixture.Read<T_BI_HRISKCHANGE_PEC>().Count(r => r.DEPARTMENT_ID == mine.ID));
    }

    [Fact]
    public async Task InsertBIHomeSafeRefusesMoreThanTwelveMonths()
    {
        var org = Guid.NewGuid();
        ApiFixture.Insert(new T_FM_DEPARTMENT { ORG_ID = org, NAME = "矿山" });

        var result = await api.Post("/api/PP/BIHome/InsertBIHomeSafe", new { OrgId = org, Parameter1 = "caculateMonth=13|2031-03-01" });

        // A window of 13 months is refused: data is false and nothing is written for the
        // organisation.
        Assert.False(result.GetProperty("data").GetBoolean());
        Assert.DoesNotContain(ApiFixture.Read<T_BI_HRISK_COUNT>(), r => r.ORG_ID == org);
    }
}
