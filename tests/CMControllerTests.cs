/*
 * Drives the CM controller's scheduled endpoints over HTTP and checks the rows they leave behind.
 * Each test stores a fresh organisation's departments, users, config and sync task through
 * ApiFixture.Insert. It then posts to DailyRun or DrillPlanDetailWarm with the organisation, the
 * sync task ID as Keyword where one is used, and the run date as Parameter1. Finally it reads the
 * notification tasks, surveys, masters, plans and records back with ApiFixture.Read, filtered by
 * that organisation. Head builds the user whom the config names by department and post, and
 * returns the config unsaved so a test can change it before inserting it.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.MS.Domain.Entities.CM;
using NORNEZA.MS.Domain.Enums;
using Xunit;

namespace NORNEZA.WebApi.Tests;

/// <summary>
/// The xUnit collection gives every test here the same ApiFixture and keeps them from running in
/// parallel with each other; each test still uses a new organisation Guid so that rows from other
/// tests never match its reads.
/// </summary>
[Collection("api")]
public class CMControllerTests(ApiFixture api)
{
    /// <summary>The head of safety of the organisation, named by its config's department and post.</summary>
    private static (T_FM_USER head, T_CM_CONFIG config) Head(Guid org)
    {
        var department = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "安环部" };
        var person = new T_FM_PERSON { ORG_ID = org, NAME = "赵六", POST_ID = Guid.NewGuid() };
        // The head is tied to both the department and the person, and the person's POST_ID is what
        // the config repeats, so the config's department and post lead back to this user.
        var head = new T_FM_USER { ORG_ID = org, NAME = "赵六", DEPARTMENT_ID = department.ID, PERSON_ID = person.ID };
        ApiFixture.Insert(department, person, head);
        // The config is not inserted here; each caller inserts it, and the second test sets
        // DRILL_PLAN_TRIGGER_TIME on it first.
        return (head, new T_CM_CONFIG { ORG_ID = org, DEPARTMENT_ID = department.ID, POST_ID = person.POST_ID });
    }

    [Fact]
    public async Task DailyRunOnTheSurveyStartRaisesTheEventTaskAndOneSurveyPerTeam()
    {
        var org = Guid.NewGuid();
        var (head, config) = Head(org);
        // The job takes the first role of that name, of any organisation.
        var stored = ApiFixture.Read<T_PF_APPROVAL_ROLE>().FirstOrDefault(r => r.NAME.Contains("部门安全员"));
        // A role already stored by an earlier run is reused, and a new one is inserted only when
        // none exists (see the insert after the others), so reruns never add a second role of that
        // name.
        var role = stored ?? new T_PF_APPROVAL_ROLE { NAME = "部门安全员" };
        // Only the DEPARTMENT_TYPE 0 department is expected to get a survey; the type 1 workshop
        // below gets none although it has an officer.
        var team = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "一班", DEPARTMENT_TYPE = 0 };
        var workshop = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "车间", DEPARTMENT_TYPE = 1 };
        // Two officers are put in the team, yet exactly one survey is expected for it, so surveys
        // are made per department and not per officer.
        T_FM_USER Officer(T_FM_DEPARTMENT department) => new() { ORG_ID = org, NAME = "安全员", DEPARTMENT_ID = department.ID, APPROVE_ROLE_ID = role.ID };
        // The SYNC_PARAM is expected to be emptied by the run, as the last assertion checks.
        var task = new T_FM_SYNC_TASK { ORG_ID = org, SYNC_PARAM = "2041-03-01" };
        // An officer without a department is passed over.
        ApiFixture.Insert(team, workshop, Officer(team), Officer(team), Officer(workshop), new T_FM_USER { ORG_ID = org, NAME = "安全员", APPROVE_ROLE_ID = role.ID }, config, task);
        if (stored == null) ApiFixture.Insert(role);

        // Keyword carries the sync task's ID and Parameter1 the run date, and the run date sets
        // the survey year and window.
        var result = await api.Post("/api/PP/CM/DailyRun", new { OrgId = org, Keyword = task.ID.ToString(), Parameter1 = "2041-03-01" });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        var tasks = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Where(t => t.ORG_ID == org).ToList();
        // The CM018 event task goes to the head that the config's department and post name.
        Assert.Equal(head.ID, tasks.Single(t => t.SOURCE_FORMCODE == "CM018").USER_ID);
        var survey = Assert.Single(ApiFixture.Read<T_CM_EQUIPMENT_DEMAND_SURVEY>(), s => s.ORG_ID == org);
        Assert.Equal((team.ID, 2041, PFStandardStatus.UnderReview), (survey.DEPARTMENT_ID, survey.YEAR, survey.STATUS));
        // A run dated 2041-03-01 opens the survey from that midnight to 2041-03-15 23:59:59.
        Assert.Equal((new DateTime(2041, 3, 1), new DateTime(2041, 3, 15, 23, 59, 59)), (survey.START_TIME, survey.END_TIME));
        var surveyTask = tasks.Single(t => t.SOURCE_FORMCODE == "CM030");
        // The CM030 task points at the survey, goes to the survey's user and falls due when the
        // survey ends.
        Assert.Equal((survey.ID, survey.USER_ID.Value, survey.END_TIME.Value), (surveyTask.SOURCE_DATA_ID.Value, surveyTask.USER_ID, surveyTask.TASK_ENDDT));
        // The evaluation waits for the end of the survey.
        Assert.DoesNotContain(ApiFixture.Read<T_CM_EQUIPMENT_DEMAND_SURVEY_MASTER>(), m => m.YEAR == 2041);
        // LASTRUNDATE is stamped with the real current date and not with the Parameter1 date.
        Assert.Equal(DateTime.Now.Date, ApiFixture.Read<T_CM_CONFIG>().Single(c => c.ORG_ID == org).LASTRUNDATE);
        Assert.Equal("", ApiFixture.Read<T_FM_SYNC_TASK>().Single(t => t.ID == task.ID).SYNC_PARAM);
    }

    [Fact]
    public async Task DailyRunAfterTheSurveyEvaluatesTheApprovedSurveysAndPlansTheDrills()
    {
        var org = Guid.NewGuid();
        var (head, config) = Head(org);
        // This trigger lies in the year 2000, yet the plan is expected for the run date's year
        // 2042, so the year part of the trigger does not decide the plan.
        config.DRILL_PLAN_TRIGGER_TIME = new DateTime(2000, 3, 20);
        var survey = new T_CM_EQUIPMENT_DEMAND_SURVEY { ORG_ID = org, YEAR = 2042, STATUS = PFStandardStatus.APPROVED };
        var detail = new T_CM_EQUIPMENT_DEMAND_SURVEY_DETAIL { ORG_ID = org, SURVEY_ID = survey.ID };
        // An unfinished CM030 survey task is expected to be closed with status YC once the survey
        // is evaluated.
        var open = new T_FM_NOTIFICATION_TASK { ORG_ID = org, SOURCE_FORMCODE = "CM030", NOTICE_STATUS = (int)FMNOTICESTATUS.NO };
        ApiFixture.Insert(config, survey, detail, open);

        // No Keyword is sent, so this run has no sync task to stamp.
        await api.Post("/api/PP/CM/DailyRun", new { OrgId = org, Parameter1 = "2042-03-20" });

        var master = Assert.Single(ApiFixture.Read<T_CM_EQUIPMENT_DEMAND_SURVEY_MASTER>(), m => m.YEAR == 2042);
        Assert.Equal((head.ID, org), (master.USER_ID.Value, master.ORG_ID.Value));
        // The approved survey's detail is re-linked to the new master through SURVEY_MASTER_ID.
        Assert.Equal(master.ID, ApiFixture.Read<T_CM_EQUIPMENT_DEMAND_SURVEY_DETAIL>().Single(d => d.ID == detail.ID).SURVEY_MASTER_ID);
        var tasks = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Where(t => t.ORG_ID == org).ToList();
        Assert.Equal((int)FMNOTICESTATUS.YC, tasks.Single(t => t.ID == open.ID).NOTICE_STATUS);
        Assert.Equal(master.ID, tasks.Single(t => t.SOURCE_FORMCODE == "CM032").SOURCE_DATA_ID);
        var plan = Assert.Single(ApiFixture.Read<T_CM_DRILL_PLAN>(), p => p.YEAR == 2042);
        Assert.Equal(head.DEPARTMENT_ID, plan.DEPARTMENT_ID);
        Assert.Equal(plan.ID, tasks.Single(t => t.SOURCE_FORMCODE == "CM002").SOURCE_DATA_ID);
        // This run is dated 03-20 and raises no CM018 task, unlike the 03-01 run of the first
        // test.
        Assert.DoesNotContain(tasks, t => t.SOURCE_FORMCODE == "CM018");
    }

    [Fact]
    public async Task DrillPlanDetailWarmMakesOneDrillRecordWithItsTasksPerDueDetail()
    {
        var org = Guid.NewGuid();
        var user = new T_FM_USER { ORG_ID = org, NAME = "钱七" };
        // Details are taken from an Archived plan.
        var plan = new T_CM_DRILL_PLAN { ORG_ID = org, YEAR = 2043, STATUS = PFStandardStatus.Archived };
        // Each detail triggers at 08:00 on the given June day, and every one has its drill on June
        // 20.
        T_CM_DRILL_PLAN_DETAIL Detail(int day) => new() { ORG_ID = org, PLAN_ID = plan.ID, USER_ID = user.ID, NAME = "消防演练", NAME_ID = Guid.NewGuid(), TRIGGER_TIME = new DateTime(2043, 6, day, 8, 0, 0), DRLL_DATE = new DateTime(2043, 6, 20) };
        // Only the detail triggered on the run day 06-10 is due; the one for the 11th must not get
        // a record.
        var due = Detail(10);
        var task = new T_FM_SYNC_TASK { ORG_ID = org };
        ApiFixture.Insert(user, plan, due, Detail(11), task);

        var body = new { OrgId = org, Keyword = task.ID.ToString(), Parameter1 = "2043-06-10" };
        await api.Post("/api/PP/CM/DrillPlanDetailWarm", body);
        // A rerun on the same day passes over the details that have their record.
        await api.Post("/api/PP/CM/DrillPlanDetailWarm", body);

        var record = Assert.Single(ApiFixture.Read<T_CM_DRILL_RECORD>(), r => r.ORG_ID == org);
        // The code is YJ, then the run date 20430610, then 00001, and the creator is the detail's
        // user.
        Assert.Equal((due.ID, due.NAME_ID, user.ID, "YJ2043061000001", CREACTTYPEEnum.DrillPlan), (record.PLAN_DETAIL_ID.Value, record.NAME_ID, record.CREATER_ID.Value, record.CODE, record.CREACTTYPE));
        var tasks = ApiFixture.Read<T_FM_NOTIFICATION_TASK>().Where(t => t.ORG_ID == org).OrderBy(t => t.SOURCE_FORMCODE).ToList();
        Assert.Equal(2, tasks.Count);
        // The list is ordered by SOURCE_FORMCODE; the first task is expected to carry an empty
        // SOURCE_DATA_ID.
        Assert.Equal(("请编制应急演练方案并召开应急演练方案讨论会", Guid.Empty), (tasks[0].NOTICE_TITLE, tasks[0].SOURCE_DATA_ID.Value));
        // The record task's title joins the drill's year and month, 2043-06, with the detail name,
        // and the task falls due at the last second of DRLL_DATE.
        Assert.Equal(("2043-06消防演练-演练记录", record.ID, new DateTime(2043, 6, 20, 23, 59, 59)), (tasks[1].NOTICE_TITLE, tasks[1].SOURCE_DATA_ID.Value, tasks[1].TASK_ENDDT));
        // UPDATE_SUCCES_TIME takes the Parameter1 date at midnight and not the real time.
        Assert.Equal(new DateTime(2043, 6, 10), ApiFixture.Read<T_FM_SYNC_TASK>().Single(t => t.ID == task.ID).UPDATE_SUCCES_TIME);
    }
}
