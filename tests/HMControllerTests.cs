/*
 * Tests the HM controller's scheduled jobs against the shared API fixture. Each test seeds rows
 * for its own organization id, posts a job name with that id to the controller route, and reads
 * tables back to check what the job wrote. Most tests post the same job twice to show that a
 * second run adds nothing. The daily-task test shifts the process time zone so the job can be
 * posted at a chosen local hour.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;
using Xunit;

namespace NORNEZA.WebApi.Tests;

[Collection("api")]
public class HMControllerTests(ApiFixture api)
{
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test gets a fresh organization id
    /// and can pick out its own rows by ORG_ID.
    /// </summary>
    private readonly Guid org = Guid.NewGuid();

    /// <summary>
    /// The job name is appended to the controller route, and parameter travels as Parameter1, null
    /// when omitted. The whole response is passed as the assertion message so that a failing job
    /// shows what the server answered.
    /// </summary>
    private async Task Post(string job, string parameter = null)
    {
        var result = await api.Post("/api/PP/HMController/" + job, new { OrgId = org, Parameter1 = parameter });
        Assert.True(result.GetProperty("isSuccessful").GetBoolean(), result.ToString());
    }

    /// <summary>
    /// Reads every row of T through the fixture and filters it in memory. Callers filter by org or
    /// parent id because other tests in the api collection write to the same database.
    /// </summary>
    private List<T> Rows<T>(Func<T, bool> match) where T : class => ApiFixture.Read<T>().Where(match).ToList();

    [Fact]
    public async Task CreateAnnualRiskEvaluatePlanIssuesThePlanOnTheScheduledDayOnly()
    {
        // The chain runs from role to approver to a vice department headed by the approver to a
        // workshop under that department. The risk row is liable to the workshop, so its charge
        // user has to be found through the workshop's parent.
        var role = new T_PF_APPROVAL_ROLE { NAME = "审批" };
        var approver = new T_FM_USER { ORG_ID = org, NAME = "李四", APPROVE_ROLE_ID = role.ID };
        var vice = new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = (int)FMDepartmentType.Vice, USER_ID = approver.ID };
        var workshop = new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = (int)FMDepartmentType.Department, PARENT_ID = vice.ID };
        // The schedule starts today with a yearly cycle, so it is due on the first post.
        var schedule = new T_HM_EVALUATION_SCHEDULE { ORG_ID = org, START_TIME = DateTime.Today, Cycle = HMCycleEnum.每年, APPROVE_ROLE_ID = role.ID };
        Guid area = Guid.NewGuid(), hazardArea = Guid.NewGuid(), identifying = Guid.NewGuid();
        ApiFixture.Insert(role, approver, vice, workshop, schedule,
            new T_HM_EVALUATE_RISK { ORG_ID = org, DEPARTMENT_LIABLE_ID = workshop.ID, AREA_ID = area, IDENTIFYING_ID = identifying, LEVEL = FMDepartmentType.Department },
            new T_HM_EVALUATE_HAZARD { ORG_ID = org, DEPARTMENT_LIABLE_ID = workshop.ID, AREA_ID = hazardArea, IDENTIFYING_ID = identifying });

        await Post("CreateAnnualRiskEvaluatePlan");
        // The second post on the same day must not make a second plan, because the first run has
        // already moved START_TIME a year ahead (checked at the end of the test).
        await Post("CreateAnnualRiskEvaluatePlan");

        var plan = Rows<T_HM_EVALUATION_PLAN>(p => p.ORG_ID == org).Single();
        // The plan is released to the user who holds the schedule's approval role and stays at the
        // 未提交 status.
        Assert.Equal(((Guid?)approver.ID, FOPreMeetingStatusEnum.未提交), (plan.RELEASE_USER_ID, plan.STATUS));
        var details = Rows<T_HM_EVALUATION_DETAIL>(d => d.PLAN_ID == plan.ID);
        // One detail is made for each source row, and RISK_TYPE tells the risk detail from the
        // hazard detail.
        var risk = details.Single(d => d.RISK_TYPE == HMRiskTypeEnmu.风险);
        var hazard = details.Single(d => d.RISK_TYPE == HMRiskTypeEnmu.危害因素);
        // The risk detail's LEVEL text is expected as "_1_" and the hazard's, whose row sets no
        // LEVEL, as "0". The charge user is the head of the workshop's parent vice department.
        Assert.Equal(("_1_", "0", vice.USER_ID), (risk.LEVEL, hazard.LEVEL, risk.CHARGE_USER_ID));
        Assert.Equal(area, Rows<T_HM_EVALUATION_DETAIL_AREA>(a => a.DETAIL_ID == risk.ID).Single().AREA_ID);
        Assert.Equal(hazardArea, Rows<T_HM_EVALUATION_DETAIL_AREA>(a => a.DETAIL_ID == hazard.ID).Single().AREA_ID);
        // Both details carry the shared identifying id, so exactly two identifying rows point to
        // it.
        Assert.Equal(2, Rows<T_HM_EVALUATION_DETAIL_IDENTIFYING>(i => i.IDENTIFYING_ID == identifying).Count);
        var task = Rows<T_FM_NOTIFICATION_TASK>(t => t.SOURCE_DATA_ID == plan.ID).Single();
        Assert.Equal((approver.ID, "HM043"), (task.USER_ID, task.SOURCE_FORMCODE));
        // The schedule's next start is moved forward exactly one year from today. This is what
        // keeps the second post from issuing the plan again.
        Assert.Equal(DateTime.Today.AddYears(1), Rows<T_HM_EVALUATION_SCHEDULE>(s => s.ID == schedule.ID).Single().START_TIME);
    }

    [Fact]
    public async Task CreateAnnualRiskEvaluatePlanIssuesARunOnceScheduleOnce()
    {
        var role = new T_PF_APPROVAL_ROLE { NAME = "审批" };
        var approver = new T_FM_USER { ORG_ID = org, NAME = "李四", APPROVE_ROLE_ID = role.ID };
        // A run-once schedule that started three days ago is still picked up, and two posts must
        // give exactly one plan.
        var schedule = new T_HM_EVALUATION_SCHEDULE { ORG_ID = org, START_TIME = DateTime.Today.AddDays(-3), Cycle = HMCycleEnum.只执行一次, APPROVE_ROLE_ID = role.ID };
        ApiFixture.Insert(role, approver, schedule);

        await Post("CreateAnnualRiskEvaluatePlan");
        await Post("CreateAnnualRiskEvaluatePlan");

        var plan = Rows<T_HM_EVALUATION_PLAN>(p => p.ORG_ID == org).Single();
        Assert.Equal(approver.ID, Rows<T_FM_NOTIFICATION_TASK>(t => t.SOURCE_DATA_ID == plan.ID).Single().USER_ID);
    }

    [Fact]
    public async Task UpdateEvaluateTimeAnswersTrue()
    {
        // Nothing is seeded here, so only the success flag is checked.
        await Post("updateEvaluateTime");
    }

    [Fact]
    public async Task UpdateOperationLinkSplitsTheTextsOnceAndMarksTheLink()
    {
        // The texts are split on the full-width semicolon, and empty pieces are dropped. For
        // example, "甲；；乙；" yields only 甲 and 乙.
        var link = new T_HM_OPERATION_LINK { ORG_ID = org, SafeConfirmsStr = "甲；；乙；", SafeMeasuresStr = "丙", DealMeasuresStr = "丁；戊" };
        ApiFixture.Insert(link);

        await Post("updateOperationLink");
        // Exact row counts after two runs show that the second run did not split the texts again,
        // because the first run marked the link (checked last).
        await Post("updateOperationLink");

        // Order sorts by code point, so the expectation lists 乙 before 甲 whatever order the rows
        // were inserted in.
        Assert.Equal(new[] { "乙", "甲" }, Rows<T_HM_OPERATION_TASK_SAFE_CONFIRM>(c => c.OPERATION_LINK_ID == link.ID).Select(c => c.NAME).Order());
        Assert.Equal("丙", Rows<T_HM_OPERATION_TASK_SAFE_MEASURE>(c => c.OPERATION_LINK_ID == link.ID).Single().NAME);
        var deal = Rows<T_HM_OPERATION_TASK_DEAL_MEASURE>(c => c.OPERATION_LINK_ID == link.ID);
        // Each deal measure is expected with NUM 1.
        Assert.Equal(new[] { ("丁", 1), ("戊", 1) }, deal.Select(c => (c.NAME, c.NUM)).Order());
        Assert.Equal(DisableStatusEnum.不可用, Rows<T_HM_OPERATION_LINK>(l => l.ID == link.ID).Single().IS_RUN);
    }

    [Fact]
    public async Task UpdateHazardLinksMeasuresAndAddsTheMissingOnes()
    {
        // The individual measure already exists under the same name as the hazard's text, while
        // the engineering text "通风" has no row yet.
        var helmet = new T_HM_INDIVIDUAL_MEASURES { ORG_ID = org, NAME = "戴安全帽" };
        var hazard = new T_HM_EVALUATE_HAZARD { ORG_ID = org, IndividualMeasuresStr = "戴安全帽", EngineeringMeasuresStr = "通风" };
        ApiFixture.Insert(helmet, hazard);

        await Post("updateHazard");

        // The existing measure is linked by its id rather than copied.
        Assert.Equal(helmet.ID, Rows<T_HM_EVALUATE_HAZARD_INDIVIDUAL_MEASURES>(l => l.EVALUATE_HAZARD_ID == hazard.ID).Single().INDIVIDUAL_MEASURES_ID);
        // Single proves that exactly one engineering measure was created for the missing name.
        var added = Rows<T_HM_ENGINEERING_MEASURES>(m => m.ORG_ID == org).Single();
        Assert.Equal("通风", added.NAME);
        Assert.Equal(added.ID, Rows<T_HM_EVALUATE_HAZARD_ENGINEERING_MEASURES>(l => l.EVALUATE_HAZARD_ID == hazard.ID).Single().ENGINEERING_MEASURES_ID);
    }

    [Fact]
    public async Task EverydayTaskIssuesTheDailyJobsOfEachPostUserAtEightOnly()
    {
        // The user reaches the post through its person's POST_ID. Both daily links are assigned to
        // that post.
        var post = new T_FM_USER_POST { ORG_ID = org, NAME = "焊工" };
        var person = new T_FM_PERSON { ORG_ID = org, POST_ID = post.ID };
        var department = new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = (int)FMDepartmentType.Department };
        var user = new T_FM_USER { ORG_ID = org, NAME = "王五", PERSON_ID = person.ID, DEPARTMENT_ID = department.ID };
        var hotWork = new T_HM_WORK_PERMIT_TYPE { ORG_ID = org, NAME = "动火" };
        // A link with a work permit type becomes a crucial license job, and a link without one
        // (general) becomes a job event record.
        var permitted = new T_HM_OPERATION_LINK { ORG_ID = org, CYCLE_TYPE = CycleEnum.每日, WORK_PERMIT_TYPE_ID = hotWork.ID, OPERATION_STEP_ID = Guid.NewGuid() };
        var general = new T_HM_OPERATION_LINK { ORG_ID = org, CYCLE_TYPE = CycleEnum.每日, OPERATION_STEP_ID = Guid.NewGuid() };
        ApiFixture.Insert(post, person, department, user, hotWork, permitted, general,
            new T_HM_OPERATION_LINK_POST { ORG_ID = org, OPERATION_LINK_ID = permitted.ID, POST_ID = post.ID },
            new T_HM_OPERATION_LINK_POST { ORG_ID = org, OPERATION_LINK_ID = general.ID, POST_ID = post.ID },
            new T_HM_OPERATION_TASK_SAFE_CONFIRM { ORG_ID = org, OPERATION_LINK_ID = permitted.ID, NAME = "确认", NUM = 1 },
            new T_HM_OPERATION_TASK_DEAL_MEASURE { ORG_ID = org, OPERATION_LINK_ID = general.ID, NAME = "处理", NUM = 2 });

        // At local hour 7 nothing may be issued. At 8 the same job issues the jobs once.
        await AtLocalHour(7, () => Post("everydayTask"));
        Assert.Empty(Rows<T_FO_CRUCIAL_LICENSE_JOB>(j => j.ORG_ID == org));
        await AtLocalHour(8, () => Post("everydayTask"));

        var job = Rows<T_FO_CRUCIAL_LICENSE_JOB>(j => j.ORG_ID == org).Single();
        // The license job is applied for by the post user, flagged IS_AUTO 1, and takes its step
        // from the permitted link.
        Assert.Equal(((Guid?)user.ID, 1, permitted.OPERATION_STEP_ID), (job.APPLY_USER_ID, job.IS_AUTO, job.OPERATION_STEP_ID));
        Assert.Equal("确认", Rows<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM>(c => c.CRUCIAL_LICENSE_JOB_ID == job.ID).Single().NAME);
        var record = Rows<T_FO_JOB_EVENT_RECORD>(r => r.ORG_ID == org).Single();
        Assert.Equal((Guid?)user.ID, Rows<T_FO_JOB_EVENT_PERSON>(p => p.JOB_EVENT_RECORD_ID == record.ID).Single().USER_ID);
        Assert.Equal(("处理", 2), Rows<T_FO_JOB_EVENT_MEASURE>(m => m.JOB_EVENT_RECORD_ID == record.ID).Select(m => (m.DealMeasuresStr, m.NUM)).Single());
        var tasks = Rows<T_FM_NOTIFICATION_TASK>(t => t.USER_ID == user.ID);
        // Sorting by form code puts FO015 for the event record before FO017 for the license job.
        Assert.Equal(new[] { (record.ID, "FO015"), (job.ID, "FO017") }, tasks.Select(t => (t.SOURCE_DATA_ID.Value, t.SOURCE_FORMCODE)).OrderBy(t => t.Item2));
    }

    /// <summary>Runs the call with the local clock (TZ) set so that it is about the given hour.</summary>
    private static async Task AtLocalHour(int hour, Func<Task> call)
    {
        // The offset makes UTC plus offset land on the wanted hour. Adding 36 keeps the dividend
        // positive, so the result lies in -12..11. For example, hour 8 at UTC 20 gives
        // (8-20+36)%24-12 = -12, and 20-12 = 8.
        int offset = (hour - DateTime.UtcNow.Hour + 36) % 24 - 12;
        // Etc/GMT zone names carry the inverted sign, so a positive offset is written as
        // Etc/GMT-N.
        Environment.SetEnvironmentVariable("TZ", $"Etc/GMT{(offset >= 0 ? "-" : "+")}{Math.Abs(offset)}");
        // Drops the cached local zone so TimeZoneInfo.Local rereads TZ in this process.
        TimeZoneInfo.ClearCachedData();
        try
        {
            await call();
        }
        finally
        {
            // Runs even when the call throws. It removes TZ and clears the cache again so later
            // tests see the machine's own zone.
            Environment.SetEnvironmentVariable("TZ", null);
            TimeZoneInfo.ClearCachedData();
        }
    }
}
