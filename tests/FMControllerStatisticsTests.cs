/*
 * Calls the FM controller's statistics jobs and checks the completion, target, post and rate rows
 * they write. Departments builds a company, a workshop and a team department whose PATH strings
 * chain their IDs, and the jobs are expected to resolve a team's company and workshop from that
 * chain. Each test inserts records for a new organisation, posts with OrgId in the body, the query
 * or a header, and reads the results back. Several tests also insert a row of another organisation
 * and check that it survives. Member reads JSON answers without caring about the case of member
 * names.
 */
using System.Net.Http.Json;
using System.Text.Json;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.SE;
using NORNEZA.MS.Domain.Enums;
using Xunit;

namespace NORNEZA.WebApi.Tests;

/// <summary>
/// FMController's statistics jobs: the form completions of departments and teams and the pages of
/// their targets, the post setting of units, the training-plan rates and the hazard counts per
/// department.
/// </summary>
[Collection("api")]
public class FMControllerStatisticsTests(ApiFixture api)
{
    /// <summary>
    /// Every endpoint here is reached by appending its action name to this prefix.
    /// </summary>
    private const string Path = "/api/PP/FMController/";

    /// <summary>A member of an answer, whatever case the JSON gives its name.</summary>
    private static JsonElement Member(JsonElement e, string name) => e.EnumerateObject().Single(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>A company, its workshop and a team department below it, of one organisation.</summary>
    private static (T_FM_DEPARTMENT company, T_FM_DEPARTMENT workshop, T_FM_DEPARTMENT group) Departments(Guid org, int groupType = 2)
    {
        var company = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "公司", DEPARTMENT_TYPE = 0 };
        var workshop = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "车间", DEPARTMENT_TYPE = 1, PARENT_ID = company.ID };
        var group = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "班组", DEPARTMENT_TYPE = groupType, PARENT_ID = workshop.ID };
        // For example, the group's PATH becomes "companyId/workshopId/groupId", and the jobs are
        // expected to read its company and workshop from it.
        company.PATH = company.ID.ToString();
        workshop.PATH = company.PATH + "/" + workshop.ID;
        group.PATH = workshop.PATH + "/" + group.ID;
        ApiFixture.Insert(company, workshop, group);
        return (company, workshop, group);
    }

    [Fact]
    public async Task DepartmentCompletionStatisticsCountsEachFormOfATeamUnderItsWorkshopAndCompany()
    {
        var org = Guid.NewGuid();
        var (company, workshop, group) = Departments(org);
        // The team sits in the lowest department; the statistics row must still name its company
        // and its workshop.
        var team = new T_FM_TEAM { ORG_ID = org, NAME = "甲班", DEPARTMENT_ID = group.ID };
        var yesterday = DateTime.Now.AddDays(-1);
        // A row of another organisation must survive the run, so the job replaces only this
        // organisation's rows.
        var otherOrgs = new T_FM_DEPARTMENT_COMPLETION { ORG_ID = Guid.NewGuid(), TOTAL_COUNT = 1 };
        // Meetings from yesterday count and the one four months back does not, giving total 2: one
        // complete and on time, and one waiting. The single activity with TA_STATUS 2 and OVERTIME
        // YES counts as finished and overtime.
        ApiFixture.Insert(team, otherOrgs,
            new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, TEAM_ID = team.ID, DEPARTMENT_ID = group.ID, CREATE_TIME = yesterday, PRE_MEETING_STATUS = FOPreMeetingStatusEnum.COMPLETE },
            new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, TEAM_ID = team.ID, DEPARTMENT_ID = group.ID, CREATE_TIME = yesterday },
            new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, TEAM_ID = team.ID, DEPARTMENT_ID = group.ID, CREATE_TIME = DateTime.Now.AddMonths(-4) },
            new T_FO_TEAM_ACTIVITY { ORG_ID = org, TEAM_ID = team.ID, CREATE_TIME = yesterday, TA_STATUS = 2, OVERTIME = FOISOVERTIME.YES });

        var result = await api.Post(Path + "DepartmentCompletionStatistics", new { OrgId = org });

        // This endpoint answers with a bare JSON boolean rather than a wrapped result.
        Assert.True(result.GetBoolean());
        var rows = ApiFixture.Read<T_FM_DEPARTMENT_COMPLETION>().Where(r => r.TEAM_ID == team.ID).ToList();
        var meetings = rows.Single(r => r.FORM_NAME == "班前会议");
        Assert.Equal((2, 1, 1, 1, 0), (meetings.TOTAL_COUNT, meetings.FINISH_COUNT, meetings.WAITTING_COUNT, meetings.ONTIME_COUNT, meetings.OVERTIME_COUNT));
        // DEPARTMENT_ID holds the company, not the team's own department, and SHOP_DEPARTMENT_ID
        // holds the workshop.
        Assert.Equal((company.ID, "公司", workshop.ID, "车间", "甲班"), (meetings.DEPARTMENT_ID, meetings.DEPARTMENT_NAME, meetings.SHOP_DEPARTMENT_ID, meetings.SHOP_DEPARTMENT_NAME, meetings.TEAM_NAME));
        var activities = rows.Single(r => r.FORM_NAME == "班组安全活动记录");
        Assert.Equal((1, 1, 1), (activities.TOTAL_COUNT, activities.FINISH_COUNT, activities.OVERTIME_COUNT));
        Assert.Contains(ApiFixture.Read<T_FM_DEPARTMENT_COMPLETION>(), r => r.ID == otherOrgs.ID);
    }

    [Fact]
    public async Task InspectiondepartmentCompletionCountsEachMonthUpToItsLastSecond()
    {
        var org = Guid.NewGuid();
        var (company, workshop, group) = Departments(org);
        var team = new T_FM_TEAM { ORG_ID = org, NAME = "乙班", DEPARTMENT_ID = group.ID };
        // lastMonth is the first day of the previous month and lastSecond is that month's final
        // second, so both ends of the month are included.
        var lastMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1);
        var lastSecond = lastMonth.AddMonths(1).AddSeconds(-1);
        var otherOrgs = new T_FM_DEPARTMENT_COMPLETION { ORG_ID = Guid.NewGuid(), TOTAL_COUNT = 1 };
        // Last month's two records are one with status 3 and one with status 1, giving total 2,
        // one finished and one waiting; the record from a minute ago forms a second row for the
        // current month.
        ApiFixture.Insert(team, otherOrgs,
            new T_FO_CHANGE_SHIFT_RECORD { ORG_ID = org, TEAM_ID = team.ID, DEPARTMENT_ID = group.ID, CREATE_TIME = lastSecond, SHIFT_STATUS = 3 },
            new T_FO_CHANGE_SHIFT_RECORD { ORG_ID = org, TEAM_ID = team.ID, DEPARTMENT_ID = group.ID, CREATE_TIME = lastMonth, SHIFT_STATUS = 1 },
            new T_FO_CHANGE_SHIFT_RECORD { ORG_ID = org, TEAM_ID = team.ID, DEPARTMENT_ID = group.ID, CREATE_TIME = DateTime.Now.AddMinutes(-1), SHIFT_STATUS = 3 });

        // OrgId travels in the query string and the body is empty.
        await api.Post(Path + "InspectiondepartmentCompletion?OrgId=" + org, new { });

        var rows = ApiFixture.Read<T_FM_DEPARTMENT_COMPLETION>().Where(r => r.ORG_ID == org).OrderBy(r => r.MONTH).ToList();
        Assert.Equal(2, rows.Count);
        Assert.Equal((lastMonth, lastSecond, 2, 1, 1), (rows[0].START_TIME, rows[0].END_TIME, rows[0].TOTAL_COUNT, rows[0].FINISH_COUNT, rows[0].WAITTING_COUNT));
        Assert.Equal((company.ID, workshop.ID, "岗位交接班"), (rows[0].DEPARTMENT_ID, rows[0].SHOP_DEPARTMENT_ID, rows[0].FORM_NAME));
        // The current month's row is labelled in the form yyyy年M月.
        Assert.Equal($"{DateTime.Now.Year}年{DateTime.Now.Month}月", rows[1].MONTHStr);
        Assert.Contains(ApiFixture.Read<T_FM_DEPARTMENT_COMPLETION>(), r => r.ID == otherOrgs.ID);
    }

    [Fact]
    public async Task SavedDepartmentTargetsAreListedWithTheDepartmentsCountsAndFoundByInitials()
    {
        var org = Guid.NewGuid();
        var department = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "安全环保部" };
        // This completion row is counted for the department because its SHOP_DEPARTMENT_ID is that
        // department.
        ApiFixture.Insert(department, new T_FM_DEPARTMENT_COMPLETION { ORG_ID = org, SHOP_DEPARTMENT_ID = department.ID, TOTAL_COUNT = 4, FINISH_COUNT = 3 });

        // The save answers with TARGET_TYPE 201 for a department target.
        var saved = await api.Post(Path + "SaveDeparCompletionsAsync", new[] { new { DEPARTMENT_ID = department.ID, YEAR_TARGET = 0.9m, MONTH_TARGET = 0.8m, TYPE = "A" } });

        Assert.Equal(201, Member(saved[0], "TARGET_TYPE").GetInt32());
        // The keyword aqhb finds the department by the initials of its name, yearTarget filters by
        // the saved 0.9, and PageSize 50 keeps the result on one page.
        var page = await api.Client.GetFromJsonAsync<JsonElement>(Path + "LoadDepartmentCompletionsAsync?keyword=aqhb&yearTarget=0.9&PageSize=50");
        var row = Member(page, "data").EnumerateArray().Single();
        Assert.Equal(1, Member(Member(page, "pager"), "Total").GetInt32());
        // Each row carries the department under Key, together with the saved targets and the
        // summed completion counts.
        Assert.Equal(("安全环保部", 0.8m, "A"), (Member(Member(row, "Key"), "NAME").GetString(), Member(row, "MONTH_TARGET").GetDecimal(), Member(row, "TYPE").GetString()));
        Assert.Equal((4, 3), (Member(row, "TOTAL_COUNT").GetInt32(), Member(row, "FINISH_COUNT").GetInt32()));
    }

    [Fact]
    public async Task SavedClassTeamAndTeamTargetsReplaceTheEarlierOnesOnTheirPages()
    {
        var org = Guid.NewGuid();
        // Names end with the organisation ID so that the teamName filter matches only this test's
        // teams.
        var classTeam = new T_FM_TEAM { ORG_ID = org, NAME = "丙班" + org, TYPE = 101, TEAM_NAMESHORT = "丙" };
        var team = new T_FM_TEAM { ORG_ID = org, NAME = "丁组" + org, TYPE = 102 };
        ApiFixture.Insert(classTeam, team);

        await api.Post(Path + "SaveClassTeamCompletionsAsync", new[] { new { CLASS_TEAM_ID = classTeam.ID, YEAR_TARGET = 0.5m } });
        // The second save for the same class team replaces the first: the page shows 0.7 and the
        // table still holds a single row.
        await api.Post(Path + "SaveClassTeamCompletionsAsync", new[] { new { CLASS_TEAM_ID = classTeam.ID, YEAR_TARGET = 0.7m } });
        await api.Post(Path + "SaveTeamCompletionsAsync", new[] { new { TEAM_ID = team.ID, MONTH_TARGET = 0.6m } });

        var classPage = await api.Client.GetFromJsonAsync<JsonElement>(Path + "LoadClassTeamCompletionsAsync?teamName=" + classTeam.NAME + "&TEAM_NAMESHORT=丙");
        var classRow = Member(classPage, "data").EnumerateArray().Single();
        Assert.Equal((classTeam.ID, 0.7m), (Member(Member(classRow, "Key"), "ID").GetGuid(), Member(classRow, "YEAR_TARGET").GetDecimal()));
        Assert.Single(ApiFixture.Read<T_FM_CLAZZ_TEAM_COMPLETION>());
        var teamPage = await api.Client.GetFromJsonAsync<JsonElement>(Path + "LoadTeamCompletionsAsync?teamName=" + team.NAME);
        Assert.Equal(0.6m, Member(Member(teamPage, "data")[0], "MONTH_TARGET").GetDecimal());
    }

    [Fact]
    public async Task CertainOrgPosRecordsTheUnitsBelowTheTopWithTheAccuratePostsOfTeams()
    {
        var org = Guid.NewGuid();
        // TYPE 30 marks the top unit, which gets no completion row, while units of TYPE 40 and 20
        // do.
        var top = new T_FM_CHART_TYPE { ORG_ID = org, TYPE = 30 };
        var teamType = new T_FM_CHART_TYPE { ORG_ID = org, TYPE = 40 };
        var officeType = new T_FM_CHART_TYPE { ORG_ID = org, TYPE = 20 };
        var root = new T_FM_ORG_CHART { ORG_ID = org, CHART_TYPE = top.ID };
        var team = new T_FM_ORG_CHART { ORG_ID = org, CHART_TYPE = teamType.ID };
        var office = new T_FM_ORG_CHART { ORG_ID = org, CHART_TYPE = officeType.ID };
        var otherOrgs = new T_FM_ORG_CHART { ORG_ID = Guid.NewGuid(), CHART_TYPE = teamType.ID };
        // Standard posts of TYPE 1 add up, 3 + 2 = 5, for the team unit; the TYPE 0 post with NUM
        // 7 is left out, and the office unit has none, so it gets 0.
        ApiFixture.Insert(top, teamType, officeType, root, team, office, otherOrgs,
            new T_FM_STANDARD_POST { ORG_ID = org, ORG_CHART_ID = team.ID, TYPE = 1, NUM = 3 },
            new T_FM_STANDARD_POST { ORG_ID = org, ORG_CHART_ID = team.ID, TYPE = 1, NUM = 2 },
            new T_FM_STANDARD_POST { ORG_ID = org, ORG_CHART_ID = team.ID, TYPE = 0, NUM = 7 });
        // OrgId is sent as a request header instead of in the body, and ids=0 goes in the query.
        var request = new HttpRequestMessage(HttpMethod.Post, Path + "CertainOrgPos?ids=0") { Content = JsonContent.Create(new { }) };
        request.Headers.Add("OrgId", org.ToString());

        (await api.Client.SendAsync(request)).EnsureSuccessStatusCode();

        var rows = ApiFixture.Read<T_FM_DEPARTMENT_COMPLETION>().Where(r => new Guid?[] { root.ID, team.ID, office.ID }.Contains(r.CHART_ID)).ToList();
        Assert.Equal(2, rows.Count);
        Assert.DoesNotContain(ApiFixture.Read<T_FM_DEPARTMENT_COMPLETION>(), r => r.CHART_ID == otherOrgs.ID);
        Assert.Equal(5, rows.Single(r => r.CHART_ID == team.ID).STD_POST_TOTAL_COUNT);
        Assert.Equal(0, rows.Single(r => r.CHART_ID == office.ID).STD_POST_TOTAL_COUNT);
        // Three notification tasks titled 定岗任务 are expected for the organisation.
        Assert.Equal(3, ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Count(t => t.ORG_ID == org && t.NOTICE_TITLE == "定岗任务"));
    }

    [Fact]
    public async Task GetWorkTicketCompletionTaskCountsAMonthsJobsOfATeamAsFinishedOnTimeOrLate()
    {
        var org = Guid.NewGuid();
        var (company, workshop, group) = Departments(org);
        var now = DateTime.Now;
        // Both IS_PUBLISH 5 jobs count as finished; this one counts as late because a task with
        // NOTICE_STATUS 2 points at it.
        var late = new T_FO_CRUCIAL_LICENSE_JOB { ORG_ID = org, DEPARTMENT_ID = group.ID, IS_PUBLISH = 5, CREATE_TIME = now };
        var otherOrgs = new T_FM_WORK_TICKET_COMPLETION { ORG_ID = Guid.NewGuid(), TOTAL_COUNT = 1 };
        // The result is total 3, finished 2 (one on time, one late) and waiting 1, the last being
        // the IS_PUBLISH 1 job.
        ApiFixture.Insert(late, otherOrgs,
            new T_FO_CRUCIAL_LICENSE_JOB { ORG_ID = org, DEPARTMENT_ID = group.ID, IS_PUBLISH = 5, CREATE_TIME = now },
            new T_FO_CRUCIAL_LICENSE_JOB { ORG_ID = org, DEPARTMENT_ID = group.ID, IS_PUBLISH = 1, CREATE_TIME = now },
            new T_FM_NOTIFICATION_TASK { ORG_ID = org, NOTICE_STATUS = 2, SOURCE_DATA_ID = late.ID, CREATE_TIME = now });

        await api.Post(Path + "GetWorkTicketCompletionTask?OrgId=" + org, new { });

        var row = ApiFixture.Read<T_FM_WORK_TICKET_COMPLETION>().Single(r => r.ORG_ID == org);
        Assert.Equal((3, 2, 1, 1, 1), (row.TOTAL_COUNT, row.FINISH_COUNT, row.WAITTING_COUNT, row.ONTIME_COUNT, row.OVER_FINISH_COUNT));
        Assert.Equal((company.ID, workshop.ID, group.ID), (row.DEPARTMENT_ID, row.SHOP_DEPARTMENT_ID, row.TEAM_ID));
        // END_TIME is the last second of the current month.
        Assert.Equal(new DateTime(now.Year, now.Month, 1).AddMonths(1).AddSeconds(-1), row.END_TIME);
        Assert.Contains(ApiFixture.Read<T_FM_WORK_TICKET_COMPLETION>(), r => r.ID == otherOrgs.ID);
    }

    [Fact]
    public async Task PlanFinishPrecentRatesTheArchivedTrainingsOfThisYearsPlanPerDepartment()
    {
        var org = Guid.NewGuid();
        var department = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "培训部" };
        // Only this year's plan counts, and each of its two details adds one to planCount.
        var plan = new T_SE_YEAR_TRAIN_PLAN { ORG_ID = org, PLAN_YEAR = DateTime.Now.Year, STATUS = 1 };
        var done = new T_SE_YEAR_TRAIN_PLAN_DETAIL { ORG_ID = org, YEAR_TRAIN_PLAN_ID = plan.ID, RESPONSIBILITY_DEP_ID = department.ID };
        var otherOrgs = new T_BI_TRAIN_PLAN_COUNT { ORG_ID = Guid.NewGuid(), planCount = 1 };
        // The detail with a STATUS 30 notification counts as active, and its STATUS 0 notification
        // adds nothing, so the rate is 1 of 2 = 0.5.
        ApiFixture.Insert(department, plan, done, otherOrgs,
            new T_SE_YEAR_TRAIN_PLAN_DETAIL { ORG_ID = org, YEAR_TRAIN_PLAN_ID = plan.ID, RESPONSIBILITY_DEP_ID = department.ID },
            new T_SE_TRAIN_NOTIFY { ORG_ID = org, TRAIN_PLAN_DETAIL_ID = done.ID, STATUS = 30 },
            new T_SE_TRAIN_NOTIFY { ORG_ID = org, TRAIN_PLAN_DETAIL_ID = done.ID, STATUS = 0 });

        await api.Post(Path + "PlanFinishPrecent?OrgId=" + org, new { });

        var row = ApiFixture.Read<T_BI_TRAIN_PLAN_COUNT>().Single(r => r.ORG_ID == org);
        Assert.Equal(("培训部", 2, 1, 0.5), (row.DepName, row.planCount, row.activeCount, row.finishPrecent));
        Assert.Contains(ApiFixture.Read<T_BI_TRAIN_PLAN_COUNT>(), r => r.ID == otherOrgs.ID);
    }

    [Fact]
    public async Task CountJobCompetionStatisticTakesItsOrgFromTheQueryAndGivesRecordsTheirCreatorsDepartment()
    {
        var org = Guid.NewGuid();
        var (company, workshop, _) = Departments(org);
        // The records carry no department of their own; they take the creator's workshop, so the
        // company and workshop come from that workshop's path.
        var user = new T_FM_USER { ORG_ID = org, DEPARTMENT_ID = workshop.ID };
        var now = DateTime.Now;
        var otherOrgs = new T_FM_JOB_ACTIVITY_COMPLETION { ORG_ID = Guid.NewGuid(), TOTAL_COUNT = 1 };
        // The FORM_STATUS 2 record is waiting and the FORM_STATUS 4 record is finished, so the
        // general row counts total 2; the IS_PUBLISH 5 crucial job is one finished crucial row.
        ApiFixture.Insert(user, otherOrgs,
            new T_FO_JOB_EVENT_RECORD { ORG_ID = org, CREATER_ID = user.ID, FORM_STATUS = 2, CREATE_TIME = now },
            new T_FO_JOB_EVENT_RECORD { ORG_ID = org, CREATER_ID = user.ID, FORM_STATUS = 4, CREATE_TIME = now },
            new T_FO_CRUCIAL_LICENSE_JOB { ORG_ID = org, DEPARTMENT_ID = company.ID, IS_PUBLISH = 5, CREATE_TIME = now });

        // Both variants are called on GET with OrgId in the query and answer with a bare boolean;
        // the rows are checked after both have run.
        var result = await api.Client.GetFromJsonAsync<bool>(Path + "CountJobCompetionStatistic?OrgId=" + org);
        var windows = await api.Client.GetFromJsonAsync<bool>(Path + "CountJobCompetionStatistic2?OrgId=" + org);

        Assert.True(result && windows);
        var rows = ApiFixture.Read<T_FM_JOB_ACTIVITY_COMPLETION>().Where(r => r.ORG_ID == org).ToList();
        var general = rows.Single(r => r.FORM_NAME == "一般作业活动记录");
        Assert.Equal((2, 1, 1, company.ID, workshop.ID), (general.TOTAL_COUNT, general.WAITTING_COUNT, general.FINISH_COUNT, general.DEPARTMENT_ID, general.SHOP_DEPARTMENT_ID));
        var crucial = rows.Single(r => r.FORM_NAME == "关键/许可作业活动记录");
        Assert.Equal((1, 1, company.ID), (crucial.TOTAL_COUNT, crucial.FINISH_COUNT, crucial.DEPARTMENT_ID));
        Assert.Contains(ApiFixture.Read<T_FM_JOB_ACTIVITY_COMPLETION>(), r => r.ID == otherOrgs.ID);
    }

    [Fact]
    public async Task ExecCalcuteDepAndRiskReasonCountsHazardsPerDepartmentRollsThemUpAndUpdatesItsRowsOnARerun()
    {
        var org = Guid.NewGuid();
        var (company, workshop, group) = Departments(org);
        var now = DateTime.Now;
        var task = new T_FM_SYNC_TASK { ORG_ID = org, SYNC_PARAM = "x" };
        var reported = new T_BS_SAFE_CHECK_DETAIL { ORG_ID = org, DEPARTMENT_ID = group.ID, CHECKRESULT = 20, CREATE_TIME = now };
        // This unit has no parent and its PATH is only its own ID, so its counts stay with it
        // alone.
        var unit = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "无上级单元", DEPARTMENT_TYPE = 3 };
        unit.PATH = unit.ID.ToString();
        // The group has two reported hazards, one tied to a check detail and one overdue, and two
        // check details with CHECKRESULT 20; the unit has one hazard.
        ApiFixture.Insert(task, reported, unit,
            new T_BS_RISK_SUBMIT_CONTENT { ORG_ID = org, DEPARTMENT_ID = unit.ID, CREATE_TIME = now },
            new T_BS_RISK_SUBMIT_CONTENT { ORG_ID = org, DEPARTMENT_ID = group.ID, CREATE_TIME = now, SAFE_CHECK_DETAIL_ID = reported.ID },
            new T_BS_RISK_SUBMIT_CONTENT { ORG_ID = org, DEPARTMENT_ID = group.ID, CREATE_TIME = now, OVERDUE_FLAG = true },
            new T_BS_SAFE_CHECK_DETAIL { ORG_ID = org, DEPARTMENT_ID = group.ID, CHECKRESULT = 20, CREATE_TIME = now });
        var path = $"{Path}ExecCalcuteDepAndRiskReason?OrgId={org}&Keyword={task.ID}&Parameter1=2";

        // The job runs twice with the same arguments and still leaves sixteen rows, so a rerun
        // updates its rows instead of adding new ones.
        await api.Post(path, new { });
        await api.Post(path, new { });

        var rows = ApiFixture.Read<T_BI_HOME_BSRISKREASON>().Where(r => r.ORG_ID == org && r.TYPE == BSCaculateType.Month1 && r.MONTH == now.Month).ToList();
        // Four departments, the company, the workshop, the group and the unit, each get four rows
        // for the month.
        Assert.Equal(4 * 4, rows.Count);
        int Count(T_FM_DEPARTMENT d, int kind) => rows.Single(r => r.DEPARTMENT_ID == d.ID && r.SOURCEVAL == kind).COUNT;
        // The group's kind 5 and 15 counts reappear in the workshop and the company, so counts
        // roll up along the PATH chain.
        Assert.Equal((1, 1, 3), (Count(group, 5), Count(group, 10), Count(group, 15)));
        Assert.Equal((1, 3), (Count(workshop, 5), Count(workshop, 15)));
        Assert.Equal((1, 3, 1), (Count(company, 5), Count(company, 15), Count(unit, 15)));
        Assert.Equal(40m, rows.Single(r => r.DEPARTMENT_ID == group.ID && r.NUMS == 4).PERCENT);
        var stamped = ApiFixture.Read<T_FM_SYNC_TASK>().Single(t => t.ID == task.ID);
        // The sync task's SYNC_PARAM is emptied and its UPDATE_SUCCES_TIME set when the run
        // succeeds.
        Assert.Equal("", stamped.SYNC_PARAM);
        Assert.NotNull(stamped.UPDATE_SUCCES_TIME);
    }
}
