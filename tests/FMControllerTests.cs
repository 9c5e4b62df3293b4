/*
 * Calls the FM controller's ranking, counting and task jobs and checks the rows each writes for
 * one organisation. Each test inserts completion, hazard, ticket, risk, indicator or check rows
 * for a new organisation, then posts with OrgId in the body or a header, often with a sync task ID
 * as Keyword. It then reads back the ranking, rectification, risk level, indicator and reason rows
 * and asserts worked counts. Several tests rerun a job to show that it replaces or skips rows, or
 * insert a foreign row to show that it is left alone. The helpers Form, InsertWorkTickets and
 * InsertIndicators build the shared input.
 */
using System.Net.Http.Json;
using System.Text.Json;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.SE;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.PP.Domain.Entities.TK;
using Xunit;

namespace NORNEZA.WebApi.Tests;

[Collection("api")]
public class FMControllerTests(ApiFixture api)
{
    private const string Path = "/api/PP/FMController/";

    /// <summary>
    /// Builds one form's finished and total counts for a team; the ranking jobs sum these rows per
    /// team.
    /// </summary>
    private static T_FM_DEPARTMENT_COMPLETION Form(Guid org, Guid team, string form, int finish, int total) =>
        new() { ORG_ID = org, TEAM_ID = team, TEAM_NAME = "班组", FORM_NAME = form, FINISH_COUNT = finish, TOTAL_COUNT = total };

    /// <summary>A stored ranking row of another organisation, which the ranking jobs leave alone.</summary>
    private static T_FM_DEPARTMENT_COMPLETION_SORT ForeignRanking()
    {
        var row = new T_FM_DEPARTMENT_COMPLETION_SORT { ORG_ID = Guid.NewGuid(), TEAM_NAME = "他厂班组", NUM = 1 };
        ApiFixture.Insert(row);
        return row;
    }

    [Fact]
    public async Task CreateDepartmentCompletionRanksTeamsByTheirRateOverAllFourForms()
    {
        var org = Guid.NewGuid();
        Guid teamA = Guid.NewGuid(), teamB = Guid.NewGuid();
        // teamA finishes 3 + 1 of 4 + 1 forms, giving 0.8, and teamB finishes 1 + 0 of 4 + 0,
        // giving 0.25, so teamA ranks first; each form lands in its own finish and total columns.
        ApiFixture.Insert(Form(org, teamA, "班前会议", 3, 4), Form(org, teamA, "岗位当班", 1, 1),
            Form(org, teamB, "班组安全活动记录", 1, 4), Form(org, teamB, "岗位交接班", 0, 0));
        var foreign = ForeignRanking();

        var result = await api.Post(Path + "CreateDepartmentCompletion", new { OrgId = org });

        Assert.True(result.GetProperty("data").GetBoolean());
        Assert.Contains(ApiFixture.Read<T_FM_DEPARTMENT_COMPLETION_SORT>(), r => r.ID == foreign.ID);
        var rows = ApiFixture.Read<T_FM_DEPARTMENT_COMPLETION_SORT>().Where(r => r.ORG_ID == org).OrderBy(r => r.NUM).ToList();
        Assert.Equal(new[] { teamA, teamB }, rows.Select(r => r.TEAM_ID.Value));
        Assert.Equal((0.8, 3, 1), (rows[0].CALC, rows[0].TEAM_FINISH_COUNT, rows[0].POST_TOTAL_COUNT));
        Assert.Equal((0.25, 1, 4), (rows[1].CALC, rows[1].ACTIVITY_FINISH_COUNT, rows[1].ACTIVITY_TOTAL_COUNT));
    }

    [Fact]
    public async Task CreateDepartmentCompletionSortKeepsOnlyTheBestEight()
    {
        var org = Guid.NewGuid();
        // Nine teams finish 1 to 9 of 9; the team with 1 drops out and the others rank from 9 down
        // to 2, which is what Skip(1).Reverse() yields.
        var teams = Enumerable.Range(1, 9).Select(i => (Id: Guid.NewGuid(), Finish: i)).ToList();
        ApiFixture.Insert(teams.Select(t => Form(org, t.Id, "班前会议", t.Finish, 9)).ToArray());
        var foreign = ForeignRanking();

        await api.Post(Path + "CreateDepartmentCompletionSort", new { OrgId = org });

        Assert.Contains(ApiFixture.Read<T_FM_DEPARTMENT_COMPLETION_SORT>(), r => r.ID == foreign.ID);
        var rows = ApiFixture.Read<T_FM_DEPARTMENT_COMPLETION_SORT>().Where(r => r.ORG_ID == org).OrderBy(r => r.NUM).ToList();
        Assert.Equal(Enumerable.Range(1, 8), rows.Select(r => r.NUM));
        Assert.Equal(teams.Skip(1).Reverse().Select(t => t.Id), rows.Select(r => r.TEAM_ID.Value));
    }

    [Fact]
    public async Task CreateDepartmentCompletionNewCountsTheFormsOfTheLastMonth()
    {
        var org = Guid.NewGuid();
        Guid team = Guid.NewGuid(), parent = Guid.NewGuid(), other = Guid.NewGuid(), section = Guid.NewGuid();
        var today = DateTime.Today;
        T_FM_DEPARTMENT_COMPLETION_NEW_CACl Row(int type, DateTime work, DateTime day, Guid? owner = null) =>
            new() { ORG_ID = owner ?? org, TEAM_ID = team, TEAM_NAME = "甲班", PARTENT_ID = parent, PARTENT_NAME = "车间", TYPE = type, WORK_TIME = work, DATE_ROW = day };
        // Of this organisation's three type-1 rows, only the one whose WORK_TIME and DATE_ROW both
        // lie five days back is expected to count. The type-3 row adds to the activity total, and
        // the row of another owner is ignored.
        ApiFixture.Insert(Row(1, today.AddDays(-5), today.AddDays(-5)), Row(1, today.AddDays(-5), today),
            Row(3, today.AddDays(-3), today.AddDays(-3)), Row(1, today, today.AddDays(-5)), Row(1, today.AddDays(-5), today.AddDays(-5), Guid.NewGuid()),
            new T_FM_DEPARTMENT_COMPLETION_NEW_CACl { ORG_ID = org, TEAM_ID = other, TEAM_NAME = "乙班", DEPARTMENT_ID = section, DEPARTMENT_NAME = "工段", PARTENT_NAME = "车间", TYPE = 2, WORK_TIME = today.AddDays(-2), DATE_ROW = today.AddDays(-2) });
        var foreign = ForeignRanking();

        await api.Post(Path + "CreateDepartmentCompletionNew", new { OrgId = org });

        var rows = ApiFixture.Read<T_FM_DEPARTMENT_COMPLETION_SORT>();
        var row = Assert.Single(rows, r => r.TEAM_ID == team);
        // A team without its own department takes PARTENT_ID and PARTENT_NAME as its department.
        Assert.Equal((parent, "车间", org), (row.DEPARTMENT_ID.Value, row.DEPARTMENT_NAME, row.ORG_ID.Value));
        // A rate of 0.5 matches one finished form out of the two counted.
        Assert.Equal((1, 1, 1, 0.5), (row.TEAM_TOTAL_COUNT, row.TEAM_FINISH_COUNT, row.ACTIVITY_TOTAL_COUNT, row.CALC));
        // A team with a department of its own keeps that department's name.
        var own = Assert.Single(rows, r => r.TEAM_ID == other);
        Assert.Equal((section, "工段", 1), (own.DEPARTMENT_ID.Value, own.DEPARTMENT_NAME, own.POST_TOTAL_COUNT));
        Assert.Contains(rows, r => r.ID == foreign.ID);
    }

    [Fact]
    public async Task CreateRiskLevelAnswersTrue()
    {
        var result = await api.Post(Path + "CreateRiskLevel", new { OrgId = Guid.NewGuid() });

        Assert.True(result.GetProperty("data").GetBoolean());
    }

    [Fact]
    public async Task UpdateRiskDealCountsTheRectificationsOfEachDepartment()
    {
        var org = Guid.NewGuid();
        var first = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "一车间" };
        var second = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "二车间" };
        var day = DateTime.Today;
        // LastDateUser is today and CHECKDATE lies lateDays from it, so a positive lateDays means
        // the check came after the deadline.
        T_BS_RISK_SUBMIT_CONTENT Hazard(T_FM_DEPARTMENT department, int state, int lateDays) =>
            new() { ORG_ID = org, DEPARTMENT_ID = department.ID, ISBACK = false, RiskContentState = state, LastDateUser = day, CHECKDATE = day.AddDays(lateDays) };
        // All five of the first department's hazards, in state 60 or 80 and none late, are
        // finished. The second has one finished, one late (state 60 checked two days after) and
        // one waiting (state 10).
        ApiFixture.Insert(first, second, Hazard(first, 60, 0), Hazard(first, 80, -1), Hazard(first, 60, -2), Hazard(first, 60, -3), Hazard(first, 60, -4),
            Hazard(second, 80, 0), Hazard(second, 60, 2), Hazard(second, 10, 0));
        var foreign = new T_FM_HIDDEN_DANGER_RECTIFICATION { ORG_ID = Guid.NewGuid() };
        ApiFixture.Insert(foreign);

        await api.Post(Path + "UpdateRiskDeal", new { OrgId = org });

        var rows = ApiFixture.Read<T_FM_HIDDEN_DANGER_RECTIFICATION>().Where(r => r.ORG_ID == org).OrderBy(r => r.NUM).ToList();
        // TEAM_ID holds the department's ID, and the department with five finished hazards ranks
        // first.
        Assert.Equal(new[] { (first.ID, 1, 5, 5, 0, 0), (second.ID, 2, 3, 1, 1, 1) },
            rows.Select(r => (r.TEAM_ID.Value, r.NUM, r.TOTAL_COUNT, r.FINISH_COUNT, r.OVER_FINISH_COUNT, r.WAITTING_COUNT)));
        Assert.Contains(ApiFixture.Read<T_FM_HIDDEN_DANGER_RECTIFICATION>(), r => r.ID == foreign.ID);
    }

    /// <summary>A department whose two users have four work-ticket tasks: two finished, one late, one open.</summary>
    private static T_FM_DEPARTMENT InsertWorkTickets(Guid org)
    {
        var department = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "检修车间" };
        var user = new T_FM_USER { ORG_ID = org, DEPARTMENT_ID = department.ID };
        var other = new T_FM_USER { ORG_ID = org, DEPARTMENT_ID = department.ID };
        var job = new T_FO_CRUCIAL_LICENSE_JOB { ORG_ID = org };
        T_FM_NOTIFICATION_TASK Task(T_FM_USER owner, int status) => new() { ORG_ID = org, SOURCE_DATA_ID = job.ID, USER_ID = owner.ID, NOTICE_STATUS = status };
        // Statuses 1, 1, 2 and 0 give two finished, one late and one waiting, and both users'
        // tasks are added to their shared department. The last task points at no job and is left
        // out, so the total is 4.
        ApiFixture.Insert(department, user, other, job, Task(user, 1), Task(other, 1), Task(other, 2), Task(user, 0),
            new T_FM_NOTIFICATION_TASK { ORG_ID = org, SOURCE_DATA_ID = Guid.NewGuid(), USER_ID = user.ID, NOTICE_STATUS = 1 });
        return department;
    }

    [Fact]
    public async Task CreateWorkTiketCompletionCountsOpenTasksAsWaiting()
    {
        var org = Guid.NewGuid();
        var department = InsertWorkTickets(org);
        var foreign = new T_FM_WORK_TICKET_COMPLETION { ORG_ID = Guid.NewGuid() };
        ApiFixture.Insert(foreign);

        await api.Post(Path + "CreateWorkTiketCompletion", new { OrgId = org });

        var row = Assert.Single(ApiFixture.Read<T_FM_WORK_TICKET_COMPLETION>(), r => r.ORG_ID == org);
        Assert.Equal((department.ID, "检修车间", 1), (row.TEAM_ID.Value, row.TEAM_NAME, row.NUM));
        Assert.Equal((4, 2, 1, 1), (row.TOTAL_COUNT, row.FINISH_COUNT, row.OVER_FINISH_COUNT, row.WAITTING_COUNT));
        Assert.Contains(ApiFixture.Read<T_FM_WORK_TICKET_COMPLETION>(), r => r.ID == foreign.ID);
    }

    [Fact]
    public async Task CreateWorkTiketCompletionNewWritesTheSameCounts()
    {
        var org = Guid.NewGuid();
        var department = InsertWorkTickets(org);

        await api.Post(Path + "CreateWorkTiketCompletionNew", new { OrgId = org });

        var row = Assert.Single(ApiFixture.Read<T_FM_WORK_TICKET_COMPLETION>(), r => r.ORG_ID == org);
        Assert.Equal((department.ID, 4, 1), (row.TEAM_ID.Value, row.TOTAL_COUNT, row.WAITTING_COUNT));
    }

    [Fact]
    public async Task GetRiskTypeReplacesTheRiskCountsOfTheOrganisation()
    {
        var org = Guid.NewGuid();
        var liable = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "采矿车间", DEPARTMENT_TYPE = (int)FMDepartmentType.workshop };
        T_HM_EVALUATE_RISK Risk(int mine, EvaluateLevelEnum level) => new() { ORG_ID = org, MineType = mine, EVALUATE_LEVEL = level, DEPARTMENT_LIABLE_ID = liable.ID };
        var missing = Guid.NewGuid();
        // MineType 0 risks appear in no counted row. The risk whose liable department does not
        // exist still counts by level but gets no department row.
        ApiFixture.Insert(liable, Risk(20, EvaluateLevelEnum.重大风险), Risk(20, EvaluateLevelEnum.重大风险), Risk(20, EvaluateLevelEnum.一般风险), Risk(0, EvaluateLevelEnum.低风险),
            new T_HM_EVALUATE_RISK { ORG_ID = org, MineType = 20, EVALUATE_LEVEL = EvaluateLevelEnum.较大风险, DEPARTMENT_LIABLE_ID = missing },
            new T_HM_EVALUATE_RISK { ORG_ID = org, EVALUATE_LEVEL = EvaluateLevelEnum.低风险, DEPARTMENT_LIABLE_ID = liable.ID });

        await api.Post(Path + "getRiskType", new { OrgId = org });
        // The second run must not double the rows, so the job replaces the organisation's counts.
        await api.Post(Path + "getRiskType", new { OrgId = org });

        // Every level of every production unit has a row, with 0 where it has no risk.
        var levels = ApiFixture.Read<T_BI_RISK_LEVEL1>().Where(r => r.ORG_ID == org).ToList();
        // One row per pair of level and production unit: the product of the two enum sizes.
        Assert.Equal(Enum.GetValues<EvaluateLevelEnum>().Length * Enum.GetValues<FMProductionUnit>().Length, levels.Count);
        Assert.Equal(new[] { (20, EvaluateLevelEnum.重大风险, 2), (20, EvaluateLevelEnum.较大风险, 1), (20, EvaluateLevelEnum.一般风险, 1) },
            levels.Where(r => r.RiskCount > 0).OrderBy(r => r.RiskType).Select(r => (r.MineType, r.RiskType.Value, r.RiskCount)));
        var departments = ApiFixture.Read<T_BI_RISK_LEVEL2>().Where(r => r.ORG_ID == org).ToList();
        Assert.Equal((liable.ID, "采矿车间", FMDepartmentType.workshop, 2), departments.Where(r => r.RiskType == EvaluateLevelEnum.重大风险).Select(r => (r.DEPARTMENT_ID.Value, r.DepName, r.DEPARTMENT_TYPE, r.RiskCount)).Single());
        Assert.DoesNotContain(departments, r => r.DEPARTMENT_ID == missing);
    }

    [Fact]
    public async Task BITaskWritesTheRiskLevelsAndTheTrainingPlanRates()
    {
        var org = Guid.NewGuid();
        var department = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "安全科" };
        // A plan of this year in progress, with one detail, should give planCount 1 and no active
        // training.
        var plan = new T_SE_YEAR_TRAIN_PLAN { ORG_ID = org, PLAN_YEAR = DateTime.Now.Year, STATUS = (int)YearPlanStatusEnum.进行中 };
        ApiFixture.Insert(department, plan,
            new T_HM_EVALUATE_RISK { ORG_ID = org, MineType = 20, EVALUATE_LEVEL = EvaluateLevelEnum.较大风险, DEPARTMENT_LIABLE_ID = department.ID },
            new T_SE_YEAR_TRAIN_PLAN_DETAIL { ORG_ID = org, YEAR_TRAIN_PLAN_ID = plan.ID, RESPONSIBILITY_DEP_ID = department.ID });

        var result = await api.Post(Path + "BITask", new { OrgId = org });

        Assert.True(result.GetProperty("data").GetBoolean());
        Assert.Single(ApiFixture.Read<T_BI_RISK_LEVEL1>(), r => r.ORG_ID == org && r.RiskCount == 1 && r.RiskType == EvaluateLevelEnum.较大风险);
        var rate = Assert.Single(ApiFixture.Read<T_BI_TRAIN_PLAN_COUNT>(), r => r.ORG_ID == org);
        Assert.Equal(("安全科", 1, 0), (rate.DepName, rate.planCount, rate.activeCount));
    }

    [Fact]
    public async Task ExecuteJobAddsOneDisclosureWithItsPeopleForEachPublishedJob()
    {
        var org = Guid.NewGuid();
        Guid monitor = Guid.NewGuid(), applicant = Guid.NewGuid(), worker = Guid.NewGuid();
        // Only the IS_PUBLISH 5 job without a disclosure form gets one; the already disclosed job
        // and the IS_PUBLISH 1 job get none.
        var job = new T_FO_CRUCIAL_LICENSE_JOB { ORG_ID = org, IS_PUBLISH = 5, MONITOR_USER_ID = monitor, APPLY_USER_ID = applicant, JOB_LOCATION = "井口" };
        var disclosed = new T_FO_CRUCIAL_LICENSE_JOB { ORG_ID = org, IS_PUBLISH = 5 };
        ApiFixture.Insert(job, disclosed, new T_FO_CRUCIAL_LICENSE_JOB { ORG_ID = org, IS_PUBLISH = 1 },
            new T_FO_CRUCIAL_LICENSE_PERSON { ORG_ID = org, CRUCIAL_LICENSE_JOB_ID = job.ID, USER_ID = worker },
            new T_FO_TECH_DISCLOSURE_FROM { ORG_ID = org, JOB_NAME_ID = disclosed.ID });

        // The job runs twice with OrgId in a header, and a single form is still expected, so a job
        // that already has a disclosure is skipped.
        for (int run = 0; run < 2; run++)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Path + "ExecuteJob") { Content = JsonContent.Create(new { }) };
            request.Headers.Add("OrgId", org.ToString());
            (await api.Client.SendAsync(request)).EnsureSuccessStatusCode();
        }

        var forms = ApiFixture.Read<T_FO_TECH_DISCLOSURE_FROM>().Where(f => f.ORG_ID == org && f.JOB_NAME_ID != disclosed.ID).ToList();
        var form = Assert.Single(forms);
        // The applicant becomes the disclosure person; the form is marked automatic with IS_AUTO 1
        // and starts with FORM_STATUS 2.
        Assert.Equal((job.ID, applicant, "井口", 1, 2), (form.JOB_NAME_ID.Value, form.DISCLOSURE_PERSON_ID.Value, form.JOB_LOCATION, form.IS_AUTO, form.FORM_STATUS));
        // The code is today's date as yyyyMMdd followed by 0001.
        Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + "0001", form.CODE);
        var people = ApiFixture.Read<T_FO_TECH_DISCLOSURE_PERSON>().Where(p => p.TECH_DISCLOSURE_FROM_ID == form.ID).ToList();
        // The people are the monitor and every person of the job, each with status DownMiningPost.
        Assert.Equal(new[] { monitor, worker }.OrderBy(g => g), people.Select(p => p.USER_ID.Value).OrderBy(g => g));
        Assert.All(people, p => Assert.Equal(FOUserShiftStatusEnum.DownMiningPost, p.DEAL_STATUS));
    }

    [Fact]
    public async Task CaculateRiskReasonRollsTheReasonCountsUpFromChildDepartments()
    {
        var org = Guid.NewGuid();
        var factory = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "分厂", DEPARTMENT_TYPE = (int)FMDepartmentType.subFactory };
        var workshop = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "车间", DEPARTMENT_TYPE = (int)FMDepartmentType.workshop, PARENT_ID = factory.ID };
        var linked = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "关联", DEPARTMENT_TYPE = (int)FMDepartmentType.relevance, PARENT_ID = workshop.ID };
        var first = new T_BS_RISK_REASON { ORG_ID = org, NAME = "A" };
        var second = new T_BS_RISK_REASON { ORG_ID = org, NAME = "B" };
        var task = new T_FM_SYNC_TASK { ORG_ID = org, SYNC_PARAM = "x" };
        T_BS_RISK_SUBMIT_CONTENT Hazard(T_FM_DEPARTMENT department) => new() { ORG_ID = org, DEPARTMENT_ID = department.ID };
        // The hazard is stored through the navigation property, so the links alone bring the
        // hazards into the database.
        T_BS_RISK_SUBMIT_CONTENT_REASON Link(T_BS_RISK_SUBMIT_CONTENT hazard, T_BS_RISK_REASON reason) =>
            new() { ORG_ID = org, Nav_RiskSubmitContent = hazard, RISK_REASON_ID = reason.ID, CREATE_TIME = DateTime.Now };
        T_BS_RISK_SUBMIT_CONTENT ofLinked = Hazard(linked), ofWorkshop = Hazard(workshop);
        ApiFixture.Insert(factory, workshop, linked, first, second, task, Link(ofLinked, first), Link(ofWorkshop, first), Link(ofWorkshop, second));

        await api.Post(Path + "CaculateRiskReason", new { OrgId = org, Keyword = task.ID.ToString() });

        var rows = ApiFixture.Read<T_BI_HOME_BSRISKREASON>().Where(r => r.ORG_ID == org && r.YEAR == DateTime.Now.Year).ToList();
        int Count(T_FM_DEPARTMENT department, T_BS_RISK_REASON reason) => rows.Single(r => r.DEPARTMENT_ID == department.ID && r.SOURCEID == reason.ID).COUNT;
        // The linked department's one hazard with reason A is added to the workshop, giving 1 + 1
        // = 2, and the workshop's totals are added to the factory, which gets 2 for A.
        Assert.Equal((1, 2, 1, 2), (Count(linked, first), Count(workshop, first), Count(workshop, second), Count(factory, first)));
        Assert.Equal(2, rows.Single(r => r.DEPARTMENT_ID == factory.ID && r.SOURCEID == second.ID).NUMS);
        var stamped = ApiFixture.Read<T_FM_SYNC_TASK>().Single(t => t.ID == task.ID);
        Assert.Equal("", stamped.SYNC_PARAM);
        // Unlike ExecCalcuteDepAndRiskReason, this job stamps TASK_END_TIME on the sync task.
        Assert.NotNull(stamped.TASK_END_TIME);
    }

    /// <summary>Departments, targets, indicator accounts and hidden dangers of one account type.</summary>
    private static (Guid Statistic, T_FM_DEPARTMENT Workshop, T_FM_DEPARTMENT Parent) InsertIndicators(Guid org, int accountType, IndicatorTargetType kind, bool withChild)
    {
        var parent = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "分厂", DEPARTMENT_TYPE = (int)FMDepartmentType.subFactory };
        var workshop = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "车间", DEPARTMENT_TYPE = (int)FMDepartmentType.workshop, PARENT_ID = parent.ID };
        // With withChild the office sits under the workshop; without it, the office has no parent.
        var child = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "科室", DEPARTMENT_TYPE = (int)FMDepartmentType.dept, PARENT_ID = withChild ? workshop.ID : null };
        var target = new IndicatorTarget { TARGET_TYPE = "GP", STATISTICS_ID = Guid.NewGuid(), QXPT_TYPE = (QxptAccountType)accountType };
        var account = new T_PP_TRAINING_PLAN_INDICATOR_ACCOUNT { ORG_ID = org, ACCOUNT_ID = Guid.NewGuid(), DEPARTMENT_ID = workshop.ID, QXPT_TYPE = target.QXPT_TYPE, TARGET_TYPE = kind };
        T_FM_HIDDEN_DANGER Danger() => new() { ORG_ID = org, DEPARTMENT_ID = workshop.ID, CREATE_TIME = DateTime.Now };
        // Three open hidden dangers count and the canceled one does not, so the workshop's TEXT
        // becomes 3. The preexisting home indicator row must be replaced.
        ApiFixture.Insert(parent, workshop, child, target, account, Danger(), Danger(), Danger(),
            new T_FM_HIDDEN_DANGER { ORG_ID = org, DEPARTMENT_ID = workshop.ID, CREATE_TIME = DateTime.Now, STATUS = HiddenDangerStatus.canceled },
            new T_PP_TRAINING_PLAN_INDICATOR { ORG_ID = org, DEPARTMENT_ID = workshop.ID, ACCOUNT_ID = account.ID, PERSON_NUMBER = 12 },
            new T_BI_HOME_INDICATOR { ORG_ID = org, DEPARTMENT_ID = workshop.ID });
        return (target.STATISTICS_ID, workshop, parent);
    }

    [Fact]
    public async Task CaculateCorrectReplacesTheIndicatorRowsOfTheOrganisation()
    {
        var org = Guid.NewGuid();
        var (statistic, workshop, _) = InsertIndicators(org, 1, IndicatorTargetType.TYPE, false);

        await api.Post(Path + "CaculateCorrect", new { OrgId = org });

        // A single row means the home indicator row inserted beforehand is gone and replaced by
        // the new one.
        var row = Assert.Single(ApiFixture.Read<T_BI_HOME_INDICATOR>(), r => r.ORG_ID == org);
        Assert.Equal((statistic, workshop.ID, 3m, 12m), (row.STATISTICS_ID, row.DEPARTMENT_ID, row.TEXT, row.PERSONNUM.Value));
        // An organisation without indicators makes no rows, and the run still succeeds.
        Assert.True((await api.Post(Path + "CaculateCorrect", new { OrgId = Guid.NewGuid() })).GetProperty("isSuccessful").GetBoolean());
    }

    [Fact]
    public async Task CaculateCorrectRollsWorkshopAndRelevanceCountsIntoTheirParentsOnce()
    {
        var org = Guid.NewGuid();
        var (_, workshop, parent) = InsertIndicators(org, 2, (IndicatorTargetType)1, true);
        var office = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "办公室", DEPARTMENT_TYPE = (int)FMDepartmentType.dept };
        T_FM_DEPARTMENT Linked(T_FM_DEPARTMENT above) => new() { ORG_ID = org, NAME = "关联", DEPARTMENT_TYPE = (int)FMDepartmentType.relevance, PARENT_ID = above.ID };
        T_FM_DEPARTMENT intoParent = Linked(parent), intoOffice = Linked(office);
        T_FM_HIDDEN_DANGER Danger(T_FM_DEPARTMENT department) => new() { ORG_ID = org, DEPARTMENT_ID = department.ID, CREATE_TIME = DateTime.Now };
        // The relevance department under the parent adds 1, and the one under the office adds 2.
        ApiFixture.Insert(office, intoParent, intoOffice, Danger(intoParent), Danger(intoOffice), Danger(intoOffice));

        await api.Post(Path + "CaculateCorrect", new { OrgId = org });

        var rows = ApiFixture.Read<T_BI_HOME_INDICATOR>().Where(r => r.ORG_ID == org).ToList();
        Assert.Equal(3m, rows.Single(r => r.DEPARTMENT_ID == workshop.ID).TEXT);
        // The parent gets the workshop's 3 plus its relevance child's 1, giving 4, and nothing is
        // counted twice.
        Assert.Equal(4m, rows.Single(r => r.DEPARTMENT_ID == parent.ID).TEXT);
        Assert.Equal(2m, rows.Single(r => r.DEPARTMENT_ID == office.ID).TEXT);
    }

    [Fact]
    public async Task CaculateCheckCountCountsTheChecksOfEachUnitPerMonth()
    {
        var org = Guid.NewGuid();
        var company = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "公司", DEPARTMENT_TYPE = (int)FMDepartmentType.Company };
        var department = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "部门", DEPARTMENT_TYPE = (int)FMDepartmentType.Department };
        var team = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "班组", DEPARTMENT_TYPE = (int)FMDepartmentType.Team, PARENT_ID = department.ID };
        var area = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "生产区域", DEPARTMENT_TYPE = (int)FMDepartmentType.Building };
        var post = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "岗位", DEPARTMENT_TYPE = (int)FMDepartmentType.岗位, PARENT_ID = area.ID };
        var type = new T_BS_CHECK_TYPE { ORG_ID = org, NAME = "日常检查" };
        var task = new T_FM_SYNC_TASK { ORG_ID = org };
        T_BS_SAFE_CHECK Check(T_FM_DEPARTMENT department, int monthsAgo) =>
            new() { ORG_ID = org, DEPARTMENTID = department.ID, CHECK_TYPE_ID = type.ID, CREATE_TIME = DateTime.Now.AddMonths(-monthsAgo) };
        // With Parameter1 2, each unit gets a row for this month and one for last month, and the
        // check from three months back is counted nowhere.
        ApiFixture.Insert(company, department, team, area, post, type, task, Check(company, 0), Check(company, 0), Check(company, 1), Check(team, 0), Check(company, 3),
            Check(area, 0), Check(post, 1));

        await api.Post(Path + "CaculateCheckCount", new { OrgId = org, Keyword = task.ID.ToString(), Parameter1 = "2" });

        var rows = ApiFixture.Read<T_BI_HOME_BSRISKREASON>().Where(r => r.ORG_ID == org && r.TYPE == BSCaculateType.FMBasic).ToList();
        int Count(T_FM_DEPARTMENT unit, int monthsAgo) => rows.Single(r => r.DEPARTMENT_ID == unit.ID && r.MONTH == DateTime.Now.AddMonths(-monthsAgo).Month).COUNT;
        // Four units, the company, the department, the production area and the team, times two
        // months gives 8 rows; the post has no row of its own.
        Assert.Equal(8, rows.Count);
        Assert.Equal((2, 1, 1, 0), (Count(company, 0), Count(company, 1), Count(team, 0), Count(team, 1)));
        // The team's check is added to its department, and the post's check of last month is added
        // to the area.
        Assert.Equal((1, 0, 1, 1), (Count(department, 0), Count(department, 1), Count(area, 0), Count(area, 1)));
        Assert.NotNull(ApiFixture.Read<T_FM_SYNC_TASK>().Single(t => t.ID == task.ID).TASK_END_TIME);
    }

    [Fact]
    public async Task SendMsgNotifiesThePersonAboutTheDataAndStampsTheTask()
    {
        var org = Guid.NewGuid();
        var user = new T_FM_USER { ORG_ID = org, NAME = "张三" };
        var task = new T_FM_SYNC_TASK { ORG_ID = org, CODE = "FM_SEND", SYNC_PARAM = "old" };
        var data = Guid.NewGuid();
        ApiFixture.Insert(user, task);

        // Parameter1 holds comma-separated KEY=value pairs, here DATA_ID and KEY, in any order;
        // KEY names the user to notify.
        await api.Post(Path + "SendMsg", new { OrgId = org, Keyword = task.ID.ToString(), Parameter1 = $"DATA_ID={data},KEY={user.ID}" });

        var notice = Assert.Single(ApiFixture.Read<T_FM_NOTIFICATION_TASK>(), t => t.USER_ID == user.ID);
        Assert.Equal((data, "张三", (int)NOTICETYPE.ProgramedTaskExecResultTask, 0), (notice.SOURCE_DATA_ID.Value, notice.USER_NAME, notice.NOTICE_TYPE, notice.NOTICE_STATUS));
        var stamped = ApiFixture.Read<T_FM_SYNC_TASK>().Single(t => t.ID == task.ID);
        // The run empties SYNC_PARAM and stamps CURR_TASK_START_TIME.
        Assert.Equal("", stamped.SYNC_PARAM);
        Assert.NotNull(stamped.CURR_TASK_START_TIME);

        // DATA_ID=x is not a Guid, so the call fails and adds no second notification.
        var failed = await api.Post(Path + "SendMsg", new { OrgId = org, Keyword = task.ID.ToString(), Parameter1 = $"KEY={user.ID},DATA_ID=x" });

        Assert.False(failed.GetProperty("isSuccessful").GetBoolean());
        // The expected text is taken from the FormatException that parsing "x" as a Guid throws,
        // so the check does not depend on the exact wording.
        Assert.Contains(Assert.Throws<FormatException>(() => new Guid("x")).Message, failed.GetProperty("errorMessage").GetString());
        Assert.Single(ApiFixture.Read<T_FM_NOTIFICATION_TASK>(), t => t.USER_ID == user.ID);
    }

    [Fact]
    public async Task GetShitScreenDataPostShiftMeetingCountsEachTeamsRecordsInTheRange()
    {
        var org = Guid.NewGuid();
        var team = new T_FM_TEAM { ORG_ID = org, NAME = "甲班" };
        var day = new DateTime(2001, 3, 5, 8, 0, 0);
        // Of the four shift records, the one that ends two days later falls outside the range,
        // which leaves 3: one status-4 overtime success and two status-1 failures. The deleted
        // meeting is not counted.
        ApiFixture.Insert(team,
            new T_FO_CURRENT_CLASS_RECORD { ORG_ID = org, CLASS_TEAM_ID = team.ID, CLASS_START_TIME = day, CLASS_END_TIME = day.AddHours(8), SHIFT_STATUS = 4, OVERTIME = FOISOVERTIME.OVERTIME },
            new T_FO_CURRENT_CLASS_RECORD { ORG_ID = org, CLASS_TEAM_ID = team.ID, CLASS_START_TIME = day, CLASS_END_TIME = day.AddHours(8), SHIFT_STATUS = 1 },
            new T_FO_CURRENT_CLASS_RECORD { ORG_ID = org, CLASS_TEAM_ID = team.ID, DEPARTMENT_ID = Guid.NewGuid(), CLASS_START_TIME = day, CLASS_END_TIME = day.AddHours(8), SHIFT_STATUS = 1 },
            new T_FO_CURRENT_CLASS_RECORD { ORG_ID = org, CLASS_TEAM_ID = team.ID, CLASS_START_TIME = day, CLASS_END_TIME = day.AddDays(2), SHIFT_STATUS = 4 },
            new T_FO_CHANGE_SHIFT_RECORD { ORG_ID = org, TEAM_ID = team.ID, CREATE_TIME = day, SHIFT_STATUS = 3, OVERTIME = FOISOVERTIME.NOTOVERTIME },
            new T_FO_TEAM_ACTIVITY { ORG_ID = org, TEAM_ID = team.ID, CREATE_TIME = day, TA_STATUS = 0 },
            new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, TEAM_ID = team.ID, MEETING_START_TIME = day, PRE_MEETING_STATUS = FOPreMeetingStatusEnum.PASS },
            new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, TEAM_ID = team.ID, MEETING_START_TIME = day, PRE_MEETING_STATUS = FOPreMeetingStatusEnum.PASS, IS_DELETED = true });

        var result = await api.Post(Path + "GetShitScreenDataPostShiftMeeting?StartDate=2001-03-05&EndDate=2001-03-06", new { });

        var entry = result.GetProperty("data").EnumerateArray().Single(e => e.GetProperty("group").GetProperty("id").GetGuid() == team.ID);
        int Get(string block, string count) => entry.GetProperty(block).GetProperty(count).GetInt32();
        Assert.Equal((3, 1, 2, 1), (Get("accessCount", "all"), Get("accessCount", "success"), Get("accessCount", "fail"), entry.GetProperty("accessCount").GetProperty("overtimeSuccess").GetProperty("over").GetInt32()));
        // The activity with TA_STATUS 0 counts toward all but not toward success.
        Assert.Equal((1, 1, 1, 0, 1, 1), (Get("workRemain", "all"), Get("workRemain", "success"), Get("teamActivity", "all"), Get("teamActivity", "success"), Get("preShiftMeeting", "all"), Get("preShiftMeeting", "success")));
    }

    [Fact]
    public async Task GetPPTestDataCountsTodaysRisksByLevelAndType()
    {
        // The type name carries a new Guid so that only this test's risks match it, since these
        // risks have no organisation.
        var type = new T_HM_RISK_TYPE { NAME = "类型" + Guid.NewGuid() };
        T_HM_EVALUATE_RISK Risk(EvaluateLevelEnum level, DateTime created) => new() { TYPE_ID = type.ID, EVALUATE_LEVEL = level, CREATE_TIME = created };
        // Risks created now and at today's midnight count, and yesterday's does not, so the type's
        // count is 2.
        ApiFixture.Insert(type, Risk(EvaluateLevelEnum.重大风险, DateTime.Now), Risk(EvaluateLevelEnum.一般风险, DateTime.Today), Risk(EvaluateLevelEnum.一般风险, DateTime.Today.AddDays(-1)));

        var result = await api.Post(Path + "GetPPTestData", new { });

        var data = result.GetProperty("data");
        var byType = data.GetProperty("riskTypeBaseData").EnumerateArray().Single(e => e.GetProperty("name").GetString() == type.NAME);
        Assert.Equal(2, byType.GetProperty("count").GetInt32());
        Assert.Contains(data.GetProperty("riskBaseData").EnumerateArray(), e => e.GetProperty("level").GetInt32() == (int)EvaluateLevelEnum.一般风险);
    }
}
