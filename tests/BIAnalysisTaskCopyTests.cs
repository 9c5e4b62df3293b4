/*
 * Runs the jobs that copy notification tasks into the BI task tables, and those that delete
 * persons without users or repeated records. Org builds a company, workshop and class chain with a
 * user in the class, and the copies are expected to take their class, workshop and company from
 * that user's department. Windows go in Parameter1 as start and end dates joined by "|".
 * EncapsulateData and TaskDataCreate answer a bare JSON boolean, while add and the delete jobs
 * answer an object with isSuccessful.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Entities.HM;
using NORNEZA.MS.Domain.Entities.SC.BI;
using Xunit;

namespace NORNEZA.WebApi.Tests;

/// <summary>
/// The notification task copies and clean-ups of BIAnalysisController.
/// </summary>
[Collection("api")]
public class BIAnalysisTaskCopyTests(ApiFixture api)
{
    /// <summary>A company, its workshop and the workshop's class, all enabled, with a user in the class.</summary>
    private static (T_FM_DEPARTMENT company, T_FM_DEPARTMENT workshop, T_FM_DEPARTMENT group, T_FM_USER user) Org(Guid org)
    {
        // DEPARTMENT_TYPE 0, 1 and 2 are stacked into company, workshop and class through
        // PARENT_ID.
        var company = new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = 0 };
        var workshop = new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = 1, PARENT_ID = company.ID };
        var group = new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = 2, PARENT_ID = workshop.ID };
        var user = new T_FM_USER { ORG_ID = org, DEPARTMENT_ID = group.ID };
        ApiFixture.Insert(company, workshop, group, user);
        return (company, workshop, group, user);
    }

    /// <summary>
    /// Fresh gains a copy whose module is 风险管理 for HM012. Done's existing copy changes from status
    /// 0 to 1 with no second copy. Outside, three days on, gets no copy. LastSecond, late on 2
    /// March, is copied, so the end date covers its whole day. That makes three copies in all.
    /// </summary>
    [Fact]
    public async Task EncapsulateDataCopiesNewTasksOfTheWindowAndRefreshesOpenCopies()
    {
        var org = Guid.NewGuid();
        var (company, workshop, group, user) = Org(org);
        var day = new DateTime(2024, 3, 1, 10, 0, 0);
        T_FM_NOTIFICATION_TASK Task(string code, int status, DateTime modified) => new()
        {
            ORG_ID = org, USER_ID = user.ID, SOURCE_FORMCODE = code, NOTICE_STATUS = status, NOTICE_TITLE = code, MODIFY_TIME = modified, CREATE_TIME = modified
        };
        var fresh = Task("HM012", 0, day);
        var done = Task("BS001", 1, day.AddDays(1));
        var outside = Task("FO001", 0, day.AddDays(3));
        // day.Date is midnight on 1 March; adding two days and removing half a second gives 2
        // March 23:59:59.5.
        var lastSecond = Task("FO001", 0, day.Date.AddDays(2).AddMilliseconds(-500));
        var copy = new T_BI_NOTIFICATION_TASK_NEW { ORG_ID = org, TASK_ID = done.ID, NOTICE_STATUS = 0 };
        ApiFixture.Insert(fresh, done, outside, lastSecond, copy);

        var result = await api.Post("/api/PP/BIAnalysis/EncapsulateData", new { OrgId = org, Parameter1 = "2024-03-01|2024-03-02" });

        Assert.True(result.GetBoolean());
        var copies = ApiFixture.Read<T_BI_NOTIFICATION_TASK_NEW>().Where(t => t.ORG_ID == org).ToList();
        Assert.Equal(3, copies.Count);
        Assert.Single(copies, t => t.TASK_ID == lastSecond.ID);
        Assert.Equal(1, copies.Single(t => t.TASK_ID == done.ID).NOTICE_STATUS);
        var added = copies.Single(t => t.TASK_ID == fresh.ID);
        Assert.Equal((group.ID, workshop.ID, company.ID), (added.CLASS_DEPARTMENT_ID, added.SHOP_DEPARTMENT_ID, added.DEPT_DEPARTMENT_ID));
        Assert.Equal(("风险管理", user.ID, "HM012"), (added.MOUDLE_NAME, added.USER_ID, added.NOTICE_TITLE));
    }

    /// <summary>
    /// The three tasks of source collapse into one row carrying the earliest title and time (11:00)
    /// and NOTICE_STATUS 0. Stored and older already have BI rows, older's ten days back, so
    /// neither gains a second. The 请审核, type 7 and next-day tasks add nothing, and the meeting row
    /// gets 会议管理. That makes four rows in all.
    /// </summary>
    [Fact]
    public async Task TaskDataCreateStoresOneRowPerSourceRecord()
    {
        var org = Guid.NewGuid();
        var (company, workshop, group, user) = Org(org);
        Guid source = Guid.NewGuid(), stored = Guid.NewGuid(), older = Guid.NewGuid();
        var day = new DateTime(2024, 3, 1, 10, 0, 0);
        T_FM_NOTIFICATION_TASK Task(Guid? sourceId, string title, int status, double hours, int type = 0) => new()
        {
            ORG_ID = org, USER_ID = user.ID, SOURCE_DATA_ID = sourceId, SOURCE_FORMCODE = "FO003", NOTICE_TITLE = title,
            NOTICE_STATUS = status, NOTICE_TYPE = type, CREATE_TIME = day.AddHours(hours), CREATER_ID = user.ID
        };
        var meeting = Task(Guid.NewGuid(), "会议", 1, 1);
        (meeting.SOURCE_FORMCODE, meeting.TABLE_NAME) = ("SC050", "T_SC_MT_MEETING");
        ApiFixture.Insert(Task(source, "later", 0, 5), Task(source, "first", 1, 1), Task(source, "first", 2, 2),
            Task(stored, "stored", 1, 1), Task(Guid.NewGuid(), "请审核", 1, 1), Task(Guid.NewGuid(), "type 7", 1, 1, 7),
            Task(Guid.NewGuid(), "next day", 1, 24), meeting, Task(older, "older", 1, 1),
            new T_BI_NOTIFICATION_TASK { ORG_ID = org, SOURCE_DATA_ID = stored, CREATE_DATE = day },
            new T_BI_NOTIFICATION_TASK { ORG_ID = org, SOURCE_DATA_ID = older, CREATE_DATE = day.AddDays(-10) });

        var result = await api.Post("/api/PP/BIAnalysis/TaskDataCreate", new { OrgId = org, Parameter1 = "2024-03-01|2024-03-02" });

        Assert.True(result.GetBoolean());
        var rows = ApiFixture.Read<T_BI_NOTIFICATION_TASK>().Where(t => t.ORG_ID == org).ToList();
        Assert.Equal(4, rows.Count);
        Assert.Single(rows, t => t.SOURCE_DATA_ID == older);
        Assert.Equal("会议管理", rows.Single(t => t.SOURCE_DATA_ID == meeting.SOURCE_DATA_ID).MOUDLE_NAME);
        var row = rows.Single(t => t.SOURCE_DATA_ID == source);
        Assert.Equal((source, "first", 0, day.AddHours(1)), (row.SOURCE_DATA_ID, row.NOTICE_TITLE, row.NOTICE_STATUS, row.CREATE_DATE));
        // DEPARTMENT_ID and CLASS_DEPARTMENT_ID are both the user's class, and the workshop and
        // company come from its parents.
        Assert.Equal((group.ID, group.ID, workshop.ID, company.ID), (row.DEPARTMENT_ID, row.CLASS_DEPARTMENT_ID, row.SHOP_DEPARTMENT_ID, row.DEPT_DEPARTMENT_ID));
        Assert.Equal(("作业现场管理", user.ID), (row.MOUDLE_NAME, row.CREATE_USER_ID));
    }

    /// <summary>
    /// Tasks of 2022 with template TASK01 are copied even when IS_DELETED is set. A source with any
    /// task marked IS_CHANGE 1 is left out entirely, so only kept yields a row, with module 安全教育培训.
    /// </summary>
    [Fact]
    public async Task AddCopiesTheTasksOf2022WithoutChangedSources()
    {
        var org = Guid.NewGuid();
        var (company, workshop, group, user) = Org(org);
        Guid kept = Guid.NewGuid(), changed = Guid.NewGuid();
        T_FM_NOTIFICATION_TASK Task(Guid sourceId, int? change = null) => new()
        {
            ORG_ID = org, USER_ID = user.ID, SOURCE_DATA_ID = sourceId, SOURCE_FORMCODE = "SE001", NOTICE_TITLE = "培训",
            IS_DELETED = true, NOTICE_TEMPLATE_NO = "TASK01", IS_CHANGE = change, CREATE_TIME = new DateTime(2022, 6, 1)
        };
        ApiFixture.Insert(Task(kept), Task(changed), Task(changed, 1));

        var result = await api.Post("/api/PP/BIAnalysis/add", new { OrgId = org });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        var row = Assert.Single(ApiFixture.Read<T_BI_NOTIFICATION_TASK>(), t => t.ORG_ID == org);
        Assert.Equal((kept, group.ID, workshop.ID, company.ID, "安全教育培训"), (row.SOURCE_DATA_ID, row.CLASS_DEPARTMENT_ID, row.SHOP_DEPARTMENT_ID, row.DEPT_DEPARTMENT_ID, row.MOUDLE_NAME));
    }

    /// <summary>
    /// Persons without a USER_ID are deleted from both person tables; the job event person with a
    /// user stays.
    /// </summary>
    [Fact]
    public async Task DeleteNoUserPersonDeletesOnlyThePersonsWithoutUser()
    {
        var org = Guid.NewGuid();
        var withUser = new T_FO_JOB_EVENT_PERSON { ORG_ID = org, USER_ID = Guid.NewGuid() };
        ApiFixture.Insert(withUser, new T_FO_JOB_EVENT_PERSON { ORG_ID = org }, new T_FO_TECH_DISCLOSURE_PERSON { ORG_ID = org });

        var result = await api.Post("/api/PP/BIAnalysis/deleteNoUserPerson", new { OrgId = org });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        Assert.Equal(withUser.ID, Assert.Single(ApiFixture.Read<T_FO_JOB_EVENT_PERSON>(), t => t.ORG_ID == org).ID);
        Assert.DoesNotContain(ApiFixture.Read<T_FO_TECH_DISCLOSURE_PERSON>(), t => t.ORG_ID == org);
    }

    /// <summary>
    /// First and repeat share a step and a CREATE_TIME. First has the earlier MODIFY_TIME and
    /// survives, while repeat is deleted along with its detail, person, flow, measure and notice.
    /// Other, created an hour later, is kept.
    /// </summary>
    [Fact]
    public async Task DeleteRepeatRecordKeepsTheEarliestRecordOfEachCanteenStepAndTime()
    {
        var org = Guid.NewGuid();
        var step = new T_HM_OPERATION_STEP { ORG_ID = org, NAME = "食堂清洗" };
        var time = new DateTime(2023, 1, 5, 8, 0, 0);
        T_FO_JOB_EVENT_RECORD Record(int minutes) => new() { ORG_ID = org, OPERATION_STEP_ID = step.ID, CREATE_TIME = time, MODIFY_TIME = time.AddMinutes(minutes) };
        T_FO_JOB_EVENT_RECORD first = Record(1), repeat = Record(2);
        var other = new T_FO_JOB_EVENT_RECORD { ORG_ID = org, OPERATION_STEP_ID = step.ID, CREATE_TIME = time.AddHours(1), MODIFY_TIME = time };
        object[] Children(T_FO_JOB_EVENT_RECORD r) => new object[]
        {
            new T_FO_JOB_EVENT_DETAIL { ORG_ID = org, JOB_EVENT_RECORD_ID = r.ID }, new T_FO_JOB_EVENT_PERSON { ORG_ID = org, JOB_EVENT_RECORD_ID = r.ID, USER_ID = Guid.NewGuid() },
            new T_FO_JOB_EVENT_FLOW { ORG_ID = org, JOB_EVENT_RECORD_ID = r.ID }, new T_FO_JOB_EVENT_MEASURE { ORG_ID = org, JOB_EVENT_RECORD_ID = r.ID },
            new T_FM_NOTIFICATION_TASK { ORG_ID = org, SOURCE_DATA_ID = r.ID }
        };
        // Repeat is inserted before first, so the surviving record does not follow insertion
        // order.
        ApiFixture.Insert(new object[] { step, repeat, first, other }.Concat(Children(first)).Concat(Children(repeat)).ToArray());

        var result = await api.Post("/api/PP/BIAnalysis/deleteRepeatRecord", new { OrgId = org });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        var kept = new[] { first.ID, other.ID };
        Assert.Equal(kept.OrderBy(i => i), ApiFixture.Read<T_FO_JOB_EVENT_RECORD>().Where(t => t.ORG_ID == org).Select(t => t.ID).OrderBy(i => i));
        Assert.Equal(first.ID, Assert.Single(ApiFixture.Read<T_FO_JOB_EVENT_DETAIL>(), t => t.ORG_ID == org).JOB_EVENT_RECORD_ID);
        Assert.Equal(first.ID, Assert.Single(ApiFixture.Read<T_FO_JOB_EVENT_PERSON>(), t => t.ORG_ID == org).JOB_EVENT_RECORD_ID);
        Assert.Equal(first.ID, Assert.Single(ApiFixture.Read<T_FO_JOB_EVENT_FLOW>(), t => t.ORG_ID == org).JOB_EVENT_RECORD_ID);
        Assert.Equal(first.ID, Assert.Single(ApiFixture.Read<T_FO_JOB_EVENT_MEASURE>(), t => t.ORG_ID == org).JOB_EVENT_RECORD_ID);
        Assert.Equal(first.ID, Assert.Single(ApiFixture.Read<T_FM_NOTIFICATION_TASK>(), t => t.ORG_ID == org).SOURCE_DATA_ID);
    }
}
