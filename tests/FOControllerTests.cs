/*
 * Integration tests for the FO jobs behind /api/PP/FOController. Each test seeds rows through
 * ApiFixture under its own organisation id, posts one job name with an optional Parameter1, then
 * reads the tables back and checks what the job created or changed. The helpers build users and
 * scheduled shifts, and every later read filters by the test's org or by ids it made. Times are
 * laid out around today at 09:00, so which shifts count as starting or ending is decided by minute
 * offsets from that point.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Enums;
using Xunit;

namespace NORNEZA.WebApi.Tests;

/// <summary>
/// The xUnit collection "api" makes these tests share one ApiFixture and keeps them from running in
/// parallel with other classes in that collection.
/// </summary>
[Collection("api")]
public class FOControllerTests(ApiFixture api)
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets a fresh org id, and
    /// filtering by ORG_ID keeps its rows apart from other tests' rows.
    /// </summary>
    private readonly Guid org = Guid.NewGuid();
    /// <summary>
    /// Today at 09:00 is the reference time. For example, start.AddMinutes(30) is 09:30 and
    /// start.AddHours(-8) is 01:00.
    /// </summary>
    private readonly DateTime start = DateTime.Today.AddHours(9);

    /// <summary>
    /// Sends the org and an optional Parameter1 to the named job. If isSuccessful is false, the
    /// whole JSON response becomes the assertion message.
    /// </summary>
    private async Task Post(string job, string parameter = null)
    {
        var result = await api.Post("/api/PP/FOController/" + job, new { OrgId = org, Parameter1 = parameter });
        Assert.True(result.GetProperty("isSuccessful").GetBoolean(), result.ToString());
    }

    /// <summary>
    /// Loads every stored row of T through the fixture and filters it in memory. Predicates should
    /// therefore narrow the rows to ids or to the org made by this test.
    /// </summary>
    private List<T> Rows<T>(Func<T, bool> match) where T : class => ApiFixture.Read<T>().Where(match).ToList();

    /// <summary>A person with a user, on a post, stored.</summary>
    private T_FM_USER User(string name, Guid? post = null, int enable = 0)
    {
        var person = new T_FM_PERSON { ORG_ID = org, NAME = name, POST_ID = post };
        // The user points to its person through PERSON_ID. Teams and shift details link to the
        // person, and the job results are expected to name the user.
        var user = new T_FM_USER { ORG_ID = org, NAME = name, PERSON_ID = person.ID, ENABLE_STATUS = enable };
        ApiFixture.Insert(person, user);
        return user;
    }

    /// <summary>A team led by the leader's person, and its shift with the people's persons on it.</summary>
    private T_FM_DEPARTMENT_SCHEDULING Shift(T_FM_USER leader, DateTime from, DateTime to, params T_FM_USER[] people)
    {
        var team = new T_FM_TEAM { ORG_ID = org, NAME = "甲班", CHARGE_PERSON_ID = leader.PERSON_ID };
        var config = new T_FM_DEPARTMENT_CALENDAR_CONFIG { ORG_ID = org, IS_HANDOVER = true };
        // DEPARTMENT_ID is set to the org id, which is why later assertions find this shift's
        // records with DEPARTMENT_ID == org. DATE_TIME keeps only the calendar day of the start.
        var shift = new T_FM_DEPARTMENT_SCHEDULING { ORG_ID = org, TEAM_ID = team.ID, DEPARTMENT_ID = org, DEPARTMENT_CALENDAR_CONFIG_ID = config.ID, DATE_TIME = from.Date, START_TIME = from, END_TIME = to };
        ApiFixture.Insert(team, config, shift);
        // One detail row per person passed in. A shift built with no people gets no detail rows.
        ApiFixture.Insert(people.Select(p => new T_FM_DEPARTMENT_SCHEDULING_DETAIL { ORG_ID = org, DEPARTMENT_SCHEDULING_ID = shift.ID, PERSON_ID = p.PERSON_ID }).ToArray());
        return shift;
    }

    [Fact]
    public async Task CreatePreShiftMeetingMakesTheMeetingOfEachShiftStartingWithinTheHour()
    {
        var leader = User("组长");
        // This shift starts at 09:30, inside the hour after the 09:00 parameter. Its second person
        // has ENABLE_STATUS 1, and only the leader is expected to attend.
        var shift = Shift(leader, start.AddMinutes(30), start.AddHours(8), leader, User("停用", enable: 1));
        // Starts at 10:30, outside the hour, so no meeting is expected for it.
        Shift(leader, start.AddMinutes(90), start.AddHours(9), leader);
        // A completed team activity with a pending FO010 notice. The job is expected to set that
        // notice to 已执行.
        var activity = new T_FO_TEAM_ACTIVITY { ORG_ID = org, TA_STATUS = (int)TeamActivityStatusEnum.已完成 };
        var notice = new T_FM_NOTIFICATION_TASK { ORG_ID = org, SOURCE_DATA_ID = activity.ID, SOURCE_FORMCODE = "FO010", CREATE_TIME = DateTime.Now };
        ApiFixture.Insert(activity, notice);

        // The "s" format sends the start as a sortable yyyy-MM-ddTHH:mm:ss string.
        await Post("CreatePreShiftMeeting", start.ToString("s"));

        var meeting = Rows<T_FO_PRE_SHIFT_MEETING_RECORD>(m => m.ORG_ID == org).Single();
        // The meeting name joins the start date as yyyyMMdd, the team name and the 班前会议 suffix.
        Assert.Equal((shift.ID, (Guid?)leader.ID, start.ToString("yyyyMMdd") + "甲班-班前会议"), (meeting.DEPARTMENT_SCHEDULING_ID.Value, meeting.USER_ID, meeting.NAME));
        Assert.Equal(leader.ID, Rows<T_FO_PRE_SHIFT_MEETING_RECORD_USER>(u => u.PRE_SHIFT_MEETING_RECORD_ID == meeting.ID).Single().USER_ID);
        Assert.True(Rows<T_FM_DEPARTMENT_SCHEDULING>(s => s.ID == shift.ID).Single().RUN_STATUS);
        Assert.Equal(leader.ID, Rows<T_FM_NOTIFICATION_TASK>(t => t.SOURCE_DATA_ID == meeting.ID && t.SOURCE_FORMCODE == "FO003").Single().USER_ID);
        Assert.Equal((int)EntityStatusEnum.已执行, Rows<T_FM_NOTIFICATION_TASK>(t => t.ID == notice.ID).Single().NOTICE_STATUS);
    }

    [Fact]
    public async Task CreateTeamActivityMakesOneForEachTeamUnderFourThisMonthOnceInSixDays()
    {
        var leader = User("组长");
        var member = User("组员");
        var team = new T_FM_TEAM { ORG_ID = org, NAME = "甲班", CHARGE_PERSON_ID = leader.PERSON_ID };
        var busy = new T_FM_TEAM { ORG_ID = org, NAME = "乙班", CHARGE_PERSON_ID = leader.PERSON_ID };
        var sync = new T_FM_SYNC_TASK { INTERFACE_ADDRESS = "PP/FOController/CreateTeamActivity" };
        // A member whose person has no user is left out.
        var stranger = new T_FM_PERSON { ORG_ID = org, NAME = "临时工" };
        ApiFixture.Insert(team, busy, stranger, new T_FM_TEAM_PERSON { ORG_ID = org, TEAM_ID = team.ID, PERSON_ID = member.PERSON_ID },
            new T_FM_TEAM_PERSON { ORG_ID = org, TEAM_ID = team.ID, PERSON_ID = stranger.ID });
        // ACTIVITY_TIME is now, which puts all four rows in the current month.
        ApiFixture.Insert(Enumerable.Range(0, 4).Select(_ => new T_FO_TEAM_ACTIVITY { ORG_ID = org, TEAM_ID = busy.ID, ACTIVITY_TIME = DateTime.Now }).ToArray());

        // Without its sync row the job is not held back; with it, it runs once in six days.
        await Post("CreateTeamActivity");
        // Traced through the three posts: the first, with no sync row, creates one activity; the
        // second creates one; the third falls inside six days and creates none. That makes two in
        // total.
        ApiFixture.Insert(sync);
        await Post("CreateTeamActivity");
        await Post("CreateTeamActivity");

        var activities = Rows<T_FO_TEAM_ACTIVITY>(a => a.ORG_ID == org && a.TEAM_ID == team.ID);
        Assert.Equal(2, activities.Count);
        // Only the first activity's fields are checked. Both runs use the same team, title and
        // leader.
        var activity = activities[0];
        Assert.Equal(("甲班-班组安全活动", (Guid?)leader.ID, (int)TeamActivityStatusEnum.等待中), (activity.TITLE, activity.NOTE_AKER_ID, activity.TA_STATUS));
        Assert.NotEmpty(activity.CODE);
        // Only the member shows up as an activity user. The stranger's person has no user and is
        // left out.
        Assert.Equal((Guid?)member.ID, Rows<T_FO_TEAM_ACTIVITY_USER>(u => u.TEAM_ACTIVITY_ID == activity.ID).Single().USER_ID);
        Assert.Equal(leader.ID, Rows<T_FM_NOTIFICATION_TASK>(t => t.SOURCE_DATA_ID == activity.ID && t.SOURCE_FORMCODE == "FO010").Single().USER_ID);
        Assert.Equal(4, Rows<T_FO_TEAM_ACTIVITY>(a => a.TEAM_ID == busy.ID).Count);
        // A run that is not held back records its success time on the sync row.
        Assert.NotNull(Rows<T_FM_SYNC_TASK>(s => s.ID == sync.ID).Single().UPDATE_SUCCES_TIME);
    }

    [Fact]
    public async Task CreateCurrentClassRecordMakesARecordPerPostOfEachEndingShiftWithTheNextShift()
    {
        Guid welder = Guid.NewGuid(), fitter = Guid.NewGuid();
        ApiFixture.Insert(new T_FM_USER_POST { ID = welder, NAME = "焊工" }, new T_FM_USER_POST { ID = fitter, NAME = "钳工" });
        var leader = User("组长", welder);
        // The ending shift runs from 01:00 to 09:30. The leader and 焊工二 are welders and 钳工一 is a
        // fitter, so two post records are expected: welder with 2 users and fitter with 1.
        var shift = Shift(leader, start.AddHours(-8), start.AddMinutes(30), leader, User("焊工二", welder), User("钳工一", fitter));
        var next = Shift(leader, start.AddMinutes(30), start.AddHours(8));
        // Shift makes a new calendar config on every call, so the next shift is given the first
        // shift's config to make them related.
        next.DEPARTMENT_CALENDAR_CONFIG_ID = shift.DEPARTMENT_CALENDAR_CONFIG_ID;
        ApiFixture.Update(next);
        // A shift of another department, processed after the first, has no next shift.
        var alone = Shift(leader, start.AddHours(-7), start.AddMinutes(40), User("钳工二", fitter));
        alone.DEPARTMENT_ID = Guid.NewGuid();
        ApiFixture.Update(alone);

        await Post("CreateCurrentClassRecord", start.ToString("s"));

        Assert.Equal(Guid.Empty, Rows<T_FO_CURRENT_CLASS_RECORD>(r => r.DEPARTMENT_ID == alone.DEPARTMENT_ID).Single().NEXT_CLASS_TEAM_ID);
        var records = Rows<T_FO_CURRENT_CLASS_RECORD>(r => r.ORG_ID == org && r.DEPARTMENT_ID == org);
        // OrderBy on a bool puts false first, so the fitter record sorts before the welder record.
        Assert.Equal(new[] { (fitter, 1), (welder, 2) }, records.OrderBy(r => r.NAME.Contains("焊工"))
            .Select(r => (r.DEPARTMENT_POST_ID.Value, Rows<T_FO_CURRENT_CLASS_RECORD_USER>(u => u.CURRENT_CLASS_RECORD_ID == r.ID).Count)));
        // NEXT_CLASS_TEAM_ID holds the next shift's scheduling id, not a team id.
        Assert.All(records, r => Assert.Equal((next.ID, shift.TEAM_ID, (Guid?)leader.ID), (r.NEXT_CLASS_TEAM_ID.Value, r.CLASS_TEAM_ID, r.CHARGE_USER_ID)));
        // The expected four matches the number of people on the two ending shifts, both of which
        // are in this org.
        Assert.Equal(4, Rows<T_FM_NOTIFICATION_TASK>(t => t.ORG_ID == org && t.SOURCE_FORMCODE == "FO005").Count);
        Assert.True(Rows<T_FM_DEPARTMENT_SCHEDULING>(s => s.ID == shift.ID).Single().SHIFT_CLASS_RUN_STATUS);
    }

    [Fact]
    public async Task CreateDailyJobsIssuesEachPostStepsJobsFromTodaysStartedMeetings()
    {
        var post = Guid.NewGuid();
        var users = new[] { User("甲", post), User("乙", post) };
        var meeting = new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, MEETING_TIME = DateTime.Now, START_TIME = DateTime.Today };
        // Casting through the enum's underlying integer stores the 缺席 value as the meeting status.
        var absent = new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, MEETING_TIME = DateTime.Now, START_TIME = DateTime.Today, PRE_MEETING_STATUS = (FOPreMeetingStatusEnum)PreMeetingEnum.缺席 };
        var step = new T_HM_OPERATION_STEP { ORG_ID = org, NAME = "焊接" };
        var hotWork = new T_HM_WORK_PERMIT_TYPE { ORG_ID = org, NAME = "动火" };
        // This link has a work permit type and is expected to produce a crucial license job. The
        // general link below has none and is expected to produce a job event record instead.
        var permitted = new T_HM_OPERATION_LINK { ORG_ID = org, CYCLE_TYPE = CycleEnum.每日, WORK_PERMIT_TYPE_ID = hotWork.ID, OPERATION_STEP_ID = step.ID };
        var general = new T_HM_OPERATION_LINK { ORG_ID = org, CYCLE_TYPE = CycleEnum.每日, OPERATION_STEP_ID = Guid.NewGuid() };
        ApiFixture.Insert(meeting, step, hotWork, permitted, general,
            new T_HM_OPERATION_LINK_POST { ORG_ID = org, OPERATION_LINK_ID = permitted.ID, POST_ID = post },
            new T_HM_OPERATION_LINK_POST { ORG_ID = org, OPERATION_LINK_ID = general.ID, POST_ID = post },
            new T_HM_OPERATION_TASK_SAFE_MEASURE { ORG_ID = org, OPERATION_LINK_ID = permitted.ID, NAME = "措施", NUM = 1 },
            new T_HM_OPERATION_TASK_SAFE_CONFIRM { ORG_ID = org, OPERATION_LINK_ID = general.ID, NAME = "确认", NUM = 1 });
        ApiFixture.Insert(users.Select(u => new T_FO_PRE_SHIFT_MEETING_RECORD_USER { ORG_ID = org, PRE_SHIFT_MEETING_RECORD_ID = meeting.ID, USER_ID = u.ID }).ToArray());
        // The absent meeting has only the first user as an attendee.
        ApiFixture.Insert(absent, new T_FO_PRE_SHIFT_MEETING_RECORD_USER { ORG_ID = org, PRE_SHIFT_MEETING_RECORD_ID = absent.ID, USER_ID = users[0].ID });

        await Post("CreateDailyJobs");

        var job = Rows<T_FO_CRUCIAL_LICENSE_JOB>(j => j.ORG_ID == org).Single();
        Assert.Contains(users, u => u.ID == job.APPLY_USER_ID);
        Assert.Equal("措施", Rows<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE>(m => m.CRUCIAL_LICENSE_JOB_ID == job.ID).Single().NAME);
        var title = "关键许可作业票 - 焊接(" + DateTime.Today.ToString("yyyyMMdd") + ")";
        // Two notices are expected for the job, each titled with the step name and today's date as
        // yyyyMMdd.
        Assert.Equal(new[] { title, title }, Rows<T_FM_NOTIFICATION_TASK>(t => t.SOURCE_DATA_ID == job.ID).Select(t => t.NOTICE_TITLE));
        var record = Rows<T_FO_JOB_EVENT_RECORD>(r => r.ORG_ID == org).Single();
        // Both attendees of the started meeting become job event persons. The absent meeting adds
        // none.
        Assert.Equal(2, Rows<T_FO_JOB_EVENT_PERSON>(p => p.JOB_EVENT_RECORD_ID == record.ID).Count);
        Assert.False(Rows<T_FO_JOB_EVENT_DETAIL>(d => d.JOB_EVENT_RECORD_ID == record.ID).Single().IS_CONFIRM);
        Assert.Equal(2, Rows<T_FM_NOTIFICATION_TASK>(t => t.SOURCE_DATA_ID == record.ID && t.SOURCE_FORMCODE == "FO015").Count);
        Assert.Equal(WFDisableStatusEnum.启用, Rows<T_FO_PRE_SHIFT_MEETING_RECORD>(m => m.ID == meeting.ID).Single().IS_RUN);
        Assert.Equal(WFDisableStatusEnum.禁用, Rows<T_FO_PRE_SHIFT_MEETING_RECORD>(m => m.ID == absent.ID).Single().IS_RUN);
    }

    [Fact]
    public async Task ExecuteJobRefillsTheEmptyChecklistsOfPublishedJobsFromTheirLink()
    {
        var step = Guid.NewGuid();
        var link = new T_HM_OPERATION_LINK { ORG_ID = org, OPERATION_STEP_ID = step };
        // IS_PUBLISH 1 and the shared OPERATION_STEP_ID tie this job to the link whose checklists
        // are copied.
        var job = new T_FO_CRUCIAL_LICENSE_JOB { ORG_ID = org, OPERATION_STEP_ID = step, IS_PUBLISH = 1, CREATE_TIME = DateTime.Now };
        // A confirm row with an empty name counts as an empty checklist. The assertion expects it
        // replaced by the link's confirm, not kept next to it.
        var blank = new T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM { ORG_ID = org, CRUCIAL_LICENSE_JOB_ID = job.ID, NAME = "" };
        ApiFixture.Insert(link, job, blank,
            new T_FO_CRUCIAL_LICENSE_SAFE_MEASURE { ORG_ID = org, CRUCIAL_LICENSE_JOB_ID = job.ID, NAME = "原有" },
            new T_HM_OPERATION_TASK_SAFE_CONFIRM { ORG_ID = org, OPERATION_LINK_ID = link.ID, NAME = "确认", CODE = "C1", NUM = 2 },
            new T_HM_OPERATION_TASK_SAFE_MEASURE { ORG_ID = org, OPERATION_LINK_ID = link.ID, NAME = "措施" },
            new T_HM_OPERATION_TASK_DEAL_MEASURE { ORG_ID = org, OPERATION_LINK_ID = link.ID, NAME = "处理" });

        await Post("ExecuteJob");

        // Single() proves the blank row was replaced, since the link's name, code and NUM 2 are
        // the only confirm left.
        Assert.Equal(("确认", "C1", 2), Rows<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM>(c => c.CRUCIAL_LICENSE_JOB_ID == job.ID).Select(c => (c.NAME, c.CODE, c.NUM)).Single());
        // The job already had a named safe measure, so the link's 措施 is not added.
        Assert.Equal("原有", Rows<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE>(c => c.CRUCIAL_LICENSE_JOB_ID == job.ID).Single().NAME);
        // The job had no deal measure, so the link's one is copied in.
        Assert.Equal("处理", Rows<T_FO_CRUCIAL_LICENSE_DEAL_MEASURE>(c => c.CRUCIAL_LICENSE_JOB_ID == job.ID).Single().NAME);
    }

    [Fact]
    public async Task ExecuteJobActivityRefillsTheRecordsOfTheGivenDaysAndWantsBothDays()
    {
        var step = Guid.NewGuid();
        var link = new T_HM_OPERATION_LINK { ORG_ID = org, OPERATION_STEP_ID = step };
        var record = new T_FO_JOB_ACTIVITY_RECORD { ORG_ID = org, OPERATION_STEP_ID = step, CREATE_TIME = DateTime.Now };
        ApiFixture.Insert(link, record,
            new T_FO_JOB_ACTIVITY_DETAIL { ORG_ID = org, JOB_ACTIVITY_RECORD_ID = record.ID, SafeConfirmsStr = "" },
            new T_HM_OPERATION_TASK_SAFE_CONFIRM { ORG_ID = org, OPERATION_LINK_ID = link.ID, NAME = "确认", NUM = 3 },
            new T_HM_OPERATION_TASK_DEAL_MEASURE { ORG_ID = org, OPERATION_LINK_ID = link.ID, NAME = "处理" });

        // Calls api.Post directly because the Post helper would fail the test on this expected
        // refusal.
        var refused = await api.Post("/api/PP/FOController/ExecuteJobActivity", new { OrgId = org, Parameter1 = DateTime.Today.ToString("yyyy-MM-dd") });
        Assert.Equal("必须传入开始日期和结束日期，以|符号分隔", refused.GetProperty("errorMessage").GetString());
        // Start and end dates are joined by "|", here today and tomorrow.
        await Post("ExecuteJobActivity", DateTime.Today.ToString("yyyy-MM-dd") + "|" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));

        // The blank detail is filled with the link's confirm name and NUM 3. Single() shows no
        // second detail was added.
        Assert.Equal(("确认", 3), Rows<T_FO_JOB_ACTIVITY_DETAIL>(d => d.JOB_ACTIVITY_RECORD_ID == record.ID).Select(d => (d.SafeConfirmsStr, d.NUM)).Single());
        // No flow rows are expected, since none were seeded for this record.
        Assert.Empty(Rows<T_FO_JOB_ACTIVITY_FLOW>(f => f.JOB_ACTIVITY_RECORD_ID == record.ID));
        Assert.Equal("处理", Rows<T_FO_JOB_ACTIVITY_MEASURE>(m => m.JOB_ACTIVITY_RECORD_ID == record.ID).Single().DealMeasuresStr);
    }
}
