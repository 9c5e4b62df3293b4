/*
 * Covers the SC controller's meeting jobs: storing plan sets, beginning meetings and drafting
 * their minutes, ending a batch's meetings, giving duty meetings a recorder, running due plan
 * sets, sending follow-up tasks after meetings end, and turning begin requests into meetings. Each
 * test uses its own org id, seeds rows through the fixture and calls one endpoint. Most calls go
 * through the fixture's Post, while some use the raw client and read a bare boolean answer.
 * Afterwards each test checks the written rows and notification tasks.
 */
using System.Net.Http.Json;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.MS.Domain.Entities.SC;
using NORNEZA.MS.Domain.Enums;
using Xunit;
using static NORNEZA.BaseData.Domain.Enums.BASEnum;

namespace NORNEZA.WebApi.Tests;

[Collection("api")]
public class SCControllerTests(ApiFixture api)
{
    [Fact]
    public async Task CreateMeetingPlanSetStoresATimedPlanAndRunsAHandRunPlanAtOnce()
    {
        var org = Guid.NewGuid();
        var head = new T_FM_USER { ORG_ID = org, NAME = "部长" };
        var department = new T_FM_DEPARTMENT { ORG_ID = org, USER_ID = head.ID };
        ApiFixture.Insert(head, department);
        Guid timed = Guid.NewGuid(), byHand = Guid.NewGuid();
        // Builds the request that the login user sends for one plan. It names one department and
        // sets the run type that decides whether the plan runs now.
        object Body(Guid plan, string runType) => new
        {
            OrgId = org, LoginUserID = head.ID, List1 = new[] { new { ORG_ID_DEPARTMENT = department.ID } },
            T_SC_MT_PLAN_SET = new { ID = plan, ORG_ID = org, MEETINGTYPE = SCMEETINGTYPE.综合会议, CRMPLAN_RUN_TYPE = runType }
        };

        // With "TimeRun" the plan is only stored. With "HanldRun" it is also run at once.
        Assert.True((await api.Post("/api/PP/SC/CreateMeetingPlanSet", Body(timed, "TimeRun"))).GetProperty("data").GetBoolean());
        Assert.True((await api.Post("/api/PP/SC/CreateMeetingPlanSet", Body(byHand, "HanldRun"))).GetProperty("data").GetBoolean());

        var plans = ApiFixture.Read<T_SC_MT_PLAN_SET>().Where(p => p.ORG_ID == org).ToList();
        // Both plans record the login user as their creator.
        Assert.Equal(new[] { head.ID, head.ID }, plans.Select(p => p.CREATER_ID.Value));
        // Each stored plan gets its own row for the listed department, so the department has two
        // rows.
        Assert.Equal(2, ApiFixture.Read<T_SC_MT_PLAN_SET_DEPARTMENT>().Count(d => d.ORG_ID_DEPARTMENT == department.ID));
        // Single shows that only the hand-run plan made a meeting.
        var meeting = ApiFixture.Read<T_SC_MT_MEETING>().Single(m => m.ORG_ID == org);
        // The meeting points back to its plan and takes its creator and department from the
        // request.
        Assert.Equal((byHand, head.ID, department.ID), (meeting.PLANSET_ID.Value, meeting.CREATER_ID.Value, meeting.DEPARTMENT_ID.Value));
        var task = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Single(t => t.SOURCE_DATA_ID == meeting.ID);
        Assert.Equal((head.ID, "SC032"), (task.USER_ID, task.SOURCE_FORMCODE));
    }

    [Fact]
    public async Task MeetingBeginDraftsTheMinutesOfADueMeetingForItsRecorder()
    {
        var org = Guid.NewGuid();
        // The job is given its current time through Parameter1 instead of reading the clock, so
        // the test can use a fixed moment.
        var at = new DateTime(2031, 3, 5, 10, 0, 0);
        var recorder = new T_FM_USER { ORG_ID = org, NAME = "记录人" };
        var agenda = new T_SC_MT_CONTENT_NAME { ORG_ID = org, NAME = "议题" };
        var item = new T_SC_MT_CONTENT { ORG_ID = org, CONTENT_NAME_ID = agenda.ID };
        // The meeting was approved, began an hour before that moment and has a recorder, so it is
        // due.
        var meeting = new T_SC_MT_MEETING
        {
            ORG_ID = org, MEETINGTYPE = SCMEETINGTYPE.综合会议, STATUS = (PFStandardStatus)OperatingOptions.Approval,
            BEGIN_TIME = at.AddHours(-1), USER_ID_RECORDER = recorder.ID
        };
        // This participant gave no answer and has a preview row. The other participant asked for
        // leave.
        var unanswered = new T_SC_MT_MEETING_PALL { ORG_ID = org, MEETING_ID = meeting.ID, USER_ID = Guid.NewGuid(), PERSONTYPE = SCMEETINGPERSONTYPE.Ordinary };
        var print = new T_FM_NOTIFICATION_TASK { ORG_ID = org, SOURCE_FORMCODE = "SC028_SHOWPRINT", SOURCE_DATA_ID = meeting.ID };
        // A second due meeting with no recorder, used to check the case without a recorder.
        var unrecorded = new T_SC_MT_MEETING { ORG_ID = org, MEETINGTYPE = SCMEETINGTYPE.综合会议, STATUS = meeting.STATUS, BEGIN_TIME = meeting.BEGIN_TIME };
        ApiFixture.Insert(recorder, agenda, item, meeting, unanswered, print, unrecorded,
            new T_SC_MT_CONTENT_DEAL { ORG_ID = org, CONTENT_ID = item.ID },
            new T_SC_MT_MEETING_CONTENT { ORG_ID = org, MEETING_ID = meeting.ID, CONTENTNAME_ID = agenda.ID },
            new T_SC_MT_MEETING_PALL { ORG_ID = org, MEETING_ID = meeting.ID, USER_ID = Guid.NewGuid(), JOINRESULT = JoinTaskResult.Askforleave },
            new T_SC_MT_MEETING_PREVIEW { ORG_ID = org, MEETING_ID = meeting.ID, USER_ID = unanswered.USER_ID });

        var result = await api.Post("/api/PP/SC/MeetingBegin", new { OrgId = org, Parameter1 = at.ToString("yyyy-MM-dd HH:mm") });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        // Both due meetings are marked as begun.
        Assert.True(ApiFixture.Read<T_SC_MT_MEETING>().Single(m => m.ID == meeting.ID).ISBEGIN);
        Assert.True(ApiFixture.Read<T_SC_MT_MEETING>().Single(m => m.ID == unrecorded.ID).ISBEGIN);
        var unrecordedMinutes = ApiFixture.Read<T_SC_MT_MEETING_MINUTES>().Single(m => m.MEETING_ID == unrecorded.ID);
        var minutes = ApiFixture.Read<T_SC_MT_MEETING_MINUTES>().Single(m => m.MEETING_ID == meeting.ID);
        // The minutes start as a draft created by the recorder.
        Assert.Equal((PFStandardStatus.SaveDraft, recorder.ID), (minutes.STATUS, minutes.CREATER_ID.Value));
        var content = ApiFixture.Read<T_SC_MT_MEETING_MINUTES_CONTENT>().Single(c => c.MEETING_MINUTES_ID == minutes.ID);
        // The agenda's content items, and their deal rows, are copied into the minutes.
        Assert.Equal(item.ID, content.CONTENT_ID);
        Assert.Single(ApiFixture.Read<T_SC_MT_MEETING_MINUTES_CONTENT_DEAL>(), d => d.CONTENT_ID == content.ID);
        var join = ApiFixture.Read<T_SC_MT_MEETING_PJOIN>().Single(j => j.MEETING_MINUTES_ID == minutes.ID);
        // The participant who gave no answer and had a preview row joins the minutes as
        // PreviewCubJoin.
        Assert.Equal((unanswered.USER_ID, SCMEETINGPERSONTYPE.PreviewCubJoin), (join.USER_ID, join.PERSONTYPE));
        Assert.Single(ApiFixture.Read<T_SC_MT_MEETING_PASKFORLEAVE>(), l => l.MEETING_MINUTES_ID == minutes.ID);
        Assert.Single(ApiFixture.Read<T_SC_MT_MINUTES_PREVIEW>(), p => p.MEETING_MINUTES_ID == minutes.ID);
        // That participant's own answer is set to No once the meeting begins.
        Assert.Equal(JoinTaskResult.No, ApiFixture.Read<T_SC_MT_MEETING_PALL>().Single(p => p.ID == unanswered.ID).JOINRESULT);
        var tasks = ApiFixture.Read<T_FM_NOTIFICATION_TASK>();
        // The meeting's print task, found by form code and meeting id, gets NOTICE_STATUS 1.
        Assert.Equal(1, tasks.Single(t => t.ID == print.ID).NOTICE_STATUS);
        var task = tasks.Single(t => t.SOURCE_DATA_ID == minutes.ID);
        // The recorder is sent an SC034 task whose title names the meeting type.
        Assert.Equal((recorder.ID, "SC034", "综合会议会议纪要"), (task.USER_ID, task.SOURCE_FORMCODE, task.NOTICE_TITLE));
        // A meeting without a recorder begins all the same; only the recorder's to-do is not made.
        Assert.DoesNotContain(tasks, t => t.SOURCE_DATA_ID == unrecordedMinutes.ID);
    }

    [Fact]
    public async Task MeetingEndToOtherEndsTheMeetingsOfTheBatchPlans()
    {
        var org = Guid.NewGuid();
        var plan = new T_SC_MT_PLAN_SET { ORG_ID = org, BATCH_ID = Guid.NewGuid() };
        // The end row keeps the plan's id in MEETING_ID, and the job finds the plan through the
        // batch id sent as PKID.
        var end = new T_SC_MT_MEETING_END { ORG_ID = org, MEETING_ID = plan.ID };
        var held = new T_SC_MT_MEETING { ORG_ID = org, PLAN_SET_ID = plan.ID, ISBEGIN = true };
        var missed = new T_SC_MT_MEETING { ORG_ID = org, PLAN_SET_ID = plan.ID };
        ApiFixture.Insert(plan, end, held, missed);

        var result = await api.Post("/api/PP/SC/MeetingEndToOther", new { OrgId = org, PKID = plan.BATCH_ID });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        var ended = ApiFixture.Read<T_SC_MT_MEETING_END>().Single(e => e.ID == end.ID);
        // One run counts the plan's two meetings as the total and the one that began as held, and
        // marks the end row as ended.
        Assert.Equal((true, 1, 2, 1), (ended.ISEND, ended.RUN_COUNT, ended.TOTAL_COUNT.Value, ended.ACT_COUNT.Value));
        // Every meeting of the plan is ended, whether or not it began.
        Assert.All(ApiFixture.Read<T_SC_MT_MEETING>().Where(m => m.PLAN_SET_ID == plan.ID), m => Assert.True(m.ISEND));
    }

    [Fact]
    public async Task OtherToMeetingBeginGivesDutyMeetingsARecorderAndNotifiesIt()
    {
        var org = Guid.NewGuid();
        var batch = Guid.NewGuid();
        var head = new T_FM_USER { ORG_ID = org, NAME = "值班长" };
        var plan = new T_SC_MT_PLAN_SET { ORG_ID = org, BATCH_ID = batch, MEETINGTYPE = SCMEETINGTYPE.值班会, CREACTTYPE = CREACTTYPEEnum.V120100270518 };
        var production = new T_SC_MT_PLAN_SET { ORG_ID = org, BATCH_ID = batch, MEETINGTYPE = SCMEETINGTYPE.其他会议, CREACTTYPE = CREACTTYPEEnum.V120100270546 };
        var meeting = new T_SC_MT_MEETING { ORG_ID = org, PLAN_SET_ID = plan.ID, NAME = "日常值班会", CREACTTYPE = CREACTTYPEEnum.V120100270518 };
        // A cancelled meeting of the same duty plan must not get a recorder.
        var cancelled = new T_SC_MT_MEETING { ORG_ID = org, PLAN_SET_ID = plan.ID, CREACTTYPE = CREACTTYPEEnum.V120100270518, ISCANCEL = true };
        // The other meeting type from the same batch is used to check the organizer case.
        var unorganized = new T_SC_MT_MEETING { ORG_ID = org, PLAN_SET_ID = production.ID, CREACTTYPE = CREACTTYPEEnum.V120100270546 };
        ApiFixture.Insert(head, plan, production, meeting, cancelled, unorganized,
            new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = 1, USER_ID = head.ID });

        var result = await api.Post("/api/PP/SC/OtherToMeetingBegin", new { OrgId = org, PKID = batch });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        var meetings = ApiFixture.Read<T_SC_MT_MEETING>();
        var recorder = meetings.Single(m => m.ID == meeting.ID).USER_ID_RECORDER.Value;
        Assert.Null(meetings.Single(m => m.ID == cancelled.ID).USER_ID_RECORDER);
        // No production unit has a head to draw from, so the production meeting keeps no organizer.
        Assert.Null(meetings.Single(m => m.ID == unorganized.ID).CREATER_ID);
        // The recorder is drawn from the heads of all departments of the database.
        Assert.Contains(recorder, ApiFixture.Read<T_FM_DEPARTMENT>().Select(d => d.USER_ID));
        var tasks = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Where(t => t.SOURCE_DATA_ID == meeting.ID).ToList();
        Assert.All(tasks, t => Assert.Equal((recorder, "SC032"), (t.USER_ID, t.SOURCE_FORMCODE)));
        // The recorder may be the head of any department in the database, so the test accepts
        // either outcome. One SC032 task exists when the draw picked this org's head, and none
        // otherwise.
        Assert.Equal(recorder == head.ID ? 1 : 0, tasks.Count);
    }

    [Fact]
    public async Task RunSCPlanSetMakesTheMeetingsOfADuePlanOnceForTheRoleUsers()
    {
        var org = Guid.NewGuid();
        // The run moment is two minutes after the plans' 08:00 run time, on the weekday that the
        // plans name.
        var at = new DateTime(2031, 3, 7, 8, 2, 0);
        var role = Guid.NewGuid();
        var agenda = new T_SC_MT_CONTENT_NAME { ORG_ID = org, NAME = "周安全讨论" };
        var emergencyAgenda = new T_SC_MT_CONTENT_NAME { ORG_ID = org, NAME = "潜在紧急事件讨论" };
        var team = new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = (int)PFDepartmentTypeEnum.Class };
        var user = new T_FM_USER { ORG_ID = org, NAME = "班长", APPROVE_ROLE_ID = role, DEPARTMENT_ID = team.ID };
        // A weekly plan on the run's weekday whose role is held by the class-team user.
        var plan = new T_SC_MT_PLAN_SET
        {
            ORG_ID = org, CREATER_ID = user.ID, MEETINGTYPE = SCMEETINGTYPE.综合会议, PLANCHECKFREQUENCY = BSPLANCHECKFREQUENCYEnum.Week,
            WEEKDATA = (int)at.DayOfWeek, RUNSETTIME = at.Date.AddHours(8), APPROVE_ROLE_ID = role, CONTENTNAME_ID = agenda.ID
        };
        var emergency = new T_SC_MT_PLAN_SET
        {
            ORG_ID = org, CREATER_ID = user.ID, MEETINGTYPE = SCMEETINGTYPE.综合会议, PLANCHECKFREQUENCY = BSPLANCHECKFREQUENCYEnum.Week,
            WEEKDATA = (int)at.DayOfWeek, RUNSETTIME = plan.RUNSETTIME, APPROVE_ROLE_ID = role, CONTENTNAME_ID = emergencyAgenda.ID
        };
        // A second holder of the role has ENABLE_STATUS 1 and must not add meetings.
        ApiFixture.Insert(agenda, emergencyAgenda, team, user, plan, emergency,
            new T_FM_USER { ORG_ID = org, APPROVE_ROLE_ID = role, ENABLE_STATUS = 1 },
            new T_SC_MT_PLAN_SET { ORG_ID = org, CREATER_ID = user.ID, PLANCHECKFREQUENCY = BSPLANCHECKFREQUENCYEnum.Week, WEEKDATA = ((int)at.DayOfWeek + 1) % 7, RUNSETTIME = plan.RUNSETTIME, APPROVE_ROLE_ID = role });

        var body = new { OrgId = org, Parameter1 = at.ToString("yyyy-MM-dd HH:mm") };
        Assert.True((await api.Post("/api/PP/SC", body)).GetProperty("isSuccessful").GetBoolean());
        // The same run is posted again, and the count of two below shows no duplicates were made.
        await api.Post("/api/PP/SC", body);

        var meetings = ApiFixture.Read<T_SC_MT_MEETING>().Where(m => m.ORG_ID == org).ToList();
        Assert.Equal(2, meetings.Count);
        // The emergency discussion's meeting is made as an emergency one, and also only once.
        Assert.Equal(CREACTTYPEEnum.AutomaticEmergency, meetings.Single(m => m.PLANSET_ID == emergency.ID).CREACTTYPE);
        var meeting = meetings.Single(m => m.PLANSET_ID == plan.ID);
        // The meeting takes its creator from the plan, its department from the creator's class
        // team, and type Manual.
        Assert.Equal((plan.ID, user.ID, team.ID, CREACTTYPEEnum.Manual), (meeting.PLANSET_ID.Value, meeting.CREATER_ID.Value, meeting.DEPARTMENT_ID.Value, meeting.CREACTTYPE.Value));
        Assert.Equal(agenda.ID, ApiFixture.Read<T_SC_MT_MEETING_CONTENT>().Single(c => c.MEETING_ID == meeting.ID).CONTENTNAME_ID);
        var task = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Single(t => t.SOURCE_DATA_ID == meeting.ID);
        // The task title joins the meeting type with the agenda's name.
        Assert.Equal((user.ID, "SC032", "请召开综合会议-周安全讨论会议"), (task.USER_ID, task.SOURCE_FORMCODE, task.NOTICE_TITLE));
    }

    [Fact]
    public async Task GetSCFinishEndsPendingMeetingEndsAndSendsTheFollowUpTasks()
    {
        var org = Guid.NewGuid();
        var creator = new T_FM_USER { ORG_ID = org, NAME = "评估人" };
        var meeting = new T_SC_MT_MEETING { ORG_ID = org, MEETINGTYPE = SCMEETINGTYPE.综合会议, CREACTTYPE = CREACTTYPEEnum.变化识别与评估, CREATER_ID = creator.ID };
        // Each end row is created on a fixed day, and Parameter1 in the request is the next day.
        var end = new T_SC_MT_MEETING_END { ORG_ID = org, MEETING_ID = meeting.ID, CREATE_TIME = new DateTime(2019, 6, 1) };
        var trainer = new T_FM_USER { ORG_ID = org, NAME = "评估甲" };
        var training = new T_SC_MT_MEETING { ORG_ID = org, MEETINGTYPE = SCMEETINGTYPE.综合会议, CREACTTYPE = CREACTTYPEEnum.应急年度培训, CREATER_ID = trainer.ID };
        var head = new T_PF_APPROVAL_ROLE { NAME = "安环部负责人" };
        var reward = new T_SC_MT_MEETING { ORG_ID = org, MEETINGTYPE = SCMEETINGTYPE.综合会议, CREACTTYPE = CREACTTYPEEnum.认可与奖励 };
        ApiFixture.Insert(creator, meeting, end, trainer, training, head, reward, new T_FM_USER { ORG_ID = org, NAME = "负责人", APPROVE_ROLE_ID = head.ID, DEPARTMENT_ID = Guid.NewGuid() },
            new T_SC_MT_MEETING_END { ORG_ID = org, MEETING_ID = training.ID, CREATE_TIME = new DateTime(2019, 6, 1) },
            new T_SC_MT_MEETING_END { ORG_ID = org, MEETING_ID = reward.ID, CREATE_TIME = new DateTime(2019, 6, 1) },
            new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = 0, DEPARTMENT_STATUS = 2 });

        // A GET on the SC route runs the finish job and answers a bare boolean.
        var done = await api.Client.GetFromJsonAsync<bool>($"/api/PP/SC?OrgId={org}&Parameter1=2019-06-02");

        Assert.True(done);
        var ended = ApiFixture.Read<T_SC_MT_MEETING_END>().Single(e => e.ID == end.ID);
        // The pending end row is closed after one run.
        Assert.Equal((true, 1), (ended.ISEND, ended.RUN_COUNT));
        var tasks = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Where(t => t.ORG_ID == org).ToList();
        var task = tasks.Single(t => t.SOURCE_FORMCODE == "PR023");
        // A change-evaluation meeting sends PR023 to its creator.
        Assert.Equal((creator.ID, "变化识别评估表"), (task.USER_ID, task.NOTICE_TITLE));
        var law = tasks.Single(t => t.SOURCE_FORMCODE == "LR010");
        // An annual training meeting sends LR010 to its creator.
        Assert.Equal((trainer.ID, "法律法规更新与融入"), (law.USER_ID, law.NOTICE_TITLE));
        // No approval role is named for the safety officer, so the reward meeting sends no task.
        Assert.DoesNotContain(tasks, t => t.SOURCE_FORMCODE == "OG028");
    }

    [Fact]
    public async Task BathBeginMTTurnsAChangeRequestIntoAMeetingWithItsAgendaAndTask()
    {
        var org = Guid.NewGuid();
        var department = new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = 1 };
        var user = new T_FM_USER { ORG_ID = org, NAME = "变更人", DEPARTMENT_ID = department.ID };
        var agenda = new T_SC_MT_CONTENT_NAME { ORG_ID = org, NAME = "变化管理讨论" };
        var request = new T_SC_MT_MEETING_BEGIN { ORG_ID = org, SOURCETYPE = SOURCETYPE.变化管理, USER_ID = user.ID, CREATE_TIME = DateTime.Now };
        // A non-empty SYNC_PARAM makes clearing it visible.
        var sync = new T_FM_SYNC_TASK { ORG_ID = org, SYNC_PARAM = "x" };
        // An earlier accident-team request by a creator without a department, and a later policy
        // request whose agenda name is not found.
        var loner = new T_FM_USER { ORG_ID = org, NAME = "无部门" };
        // This request was created a minute before the change request, and its creator has no
        // department.
        var accident = new T_SC_MT_MEETING_BEGIN { ORG_ID = org, SOURCETYPE = SOURCETYPE.事故调查小组成立会, USER_ID = loner.ID, CREATE_TIME = DateTime.Now.AddMinutes(-1) };
        var head = new T_PF_APPROVAL_ROLE { NAME = "安环部负责人" };
        // This request was created a minute after the change request, and no agenda row carries
        // its name.
        var policy = new T_SC_MT_MEETING_BEGIN { ORG_ID = org, SOURCETYPE = SOURCETYPE.安全生产方针, USER_ID = user.ID, CREATE_TIME = DateTime.Now.AddMinutes(1) };
        ApiFixture.Insert(department, user, agenda, request, sync, loner, accident, head, policy,
            new T_FM_USER { ORG_ID = org, NAME = "负责人", APPROVE_ROLE_ID = head.ID, DEPARTMENT_ID = department.ID });

        // Keyword carries the sync task's id, and the endpoint answers a bare boolean.
        var response = await api.Client.PostAsync($"/api/PP/SC/batchsynctb?OrgId={org}&Keyword={sync.ID}", null);

        Assert.True(await response.Content.ReadFromJsonAsync<bool>());
        var begun = ApiFixture.Read<T_SC_MT_MEETING_BEGIN>().Single(b => b.ID == request.ID);
        // The request is marked as begun after one run, and it records the meeting it made.
        Assert.Equal((true, 1), (begun.ISBEGIN, begun.RUN_COUNT));
        var meeting = ApiFixture.Read<T_SC_MT_MEETING>().Single(m => m.ID == begun.MEETING_ID);
        // A change-management request becomes a meeting of type 变更管理会议 in the requester's
        // department, at LEVELVALUE 1.
        Assert.Equal((CREACTTYPEEnum.变更管理会议, department.ID, 1), (meeting.CREACTTYPE.Value, meeting.DEPARTMENT_ID.Value, meeting.LEVELVALUE));
        Assert.Single(ApiFixture.Read<T_SC_MT_MEETING_CONTENT>(), c => c.MEETING_ID == meeting.ID);
        var task = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Single(t => t.SOURCE_DATA_ID == meeting.ID);
        // The requester gets the task, and its title wraps the agenda name.
        Assert.Equal((user.ID, "请召开变化管理讨论会议"), (task.USER_ID, task.NOTICE_TITLE));
        // The named sync task's parameter is cleared to an empty string.
        Assert.Equal("", ApiFixture.Read<T_FM_SYNC_TASK>().Single(t => t.ID == sync.ID).SYNC_PARAM);
        // A request whose creator has no department is left not begun.
        Assert.False(ApiFixture.Read<T_SC_MT_MEETING_BEGIN>().Single(b => b.ID == accident.ID).ISBEGIN);
        // A missing agenda does not stop the policy request from beginning.
        Assert.True(ApiFixture.Read<T_SC_MT_MEETING_BEGIN>().Single(b => b.ID == policy.ID).ISBEGIN);

        // A later run whose keyword names no sync task still begins its requests.
        var later = new T_SC_MT_MEETING_BEGIN { ORG_ID = org, SOURCETYPE = SOURCETYPE.变化管理, USER_ID = user.ID, CREATE_TIME = DateTime.Now };
        ApiFixture.Insert(later);
        response = await api.Client.PostAsync($"/api/PP/SC/batchsynctb?OrgId={org}&Keyword={Guid.NewGuid()}", null);
        Assert.True(await response.Content.ReadFromJsonAsync<bool>());
        Assert.True(ApiFixture.Read<T_SC_MT_MEETING_BEGIN>().Single(b => b.ID == later.ID).ISBEGIN);
        // Each run logs 2 rows a request plus its agenda rows; the policy request found no agenda.
        var counts = ApiFixture.Read<T_FM_SYNC_LOG_DETAIL>().Where(l => l.ORG_ID == org).OrderBy(l => l.CREATE_TIME).Select(l => l.DATA_COUNT);
        // In the first run the change request logs 2 rows plus 1 for its agenda and the policy
        // request logs 2, for 5 in all, while the department-less request logs nothing. The second
        // run's single request logs 3.
        Assert.Equal(new[] { 3 + 2, 3 }, counts);
    }
}
