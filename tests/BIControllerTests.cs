/*
 * Seeds rows with ApiFixture.Insert, posts to one of the BI endpoints through the shared api
 * fixture, and reads the tables back with ApiFixture.Read to check what the call wrote. The
 * safe-task tests check the per-team rows rebuilt for one organisation, and that a failed rebuild
 * leaves the last rows in place. The login test checks the active-user counts of the day before a
 * given date. The SMS tests run the send at a chosen local hour and read back the messages, which
 * are written as JSON files to an outbox directory.
 */
using System.Text.Json;
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.FO;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.MS.Domain.Enums.BI;
using Xunit;

namespace NORNEZA.WebApi.Tests;

/// <summary>
/// Tests in the api collection share one ApiFixture, and xUnit runs them one at a time. That
/// matters here because SendAtLocalHour changes the process-wide TZ variable, and several
/// assertions read whole tables.
/// </summary>
[Collection("api")]
public class BIControllerTests(ApiFixture api)
{
    [Fact]
    public async Task UpdateSafeTaskDataMarksLateRecordsAndCountsEachTeamPerWindow()
    {
        // A fresh organisation id keeps this test's rows apart from rows other tests left in the
        // same tables, so every assertion filters by it or by ids made here.
        var org = Guid.NewGuid();
        var now = DateTime.Now;
        var company = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "公司" };
        // The team hangs off the group, the group off the workshop, and the workshop off the
        // company. The week row's DEPARTMENT_NAME comes out as the company's name, two levels
        // above the team's own department.
        var workshop = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "车间", PARENT_ID = company.ID };
        var group = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "班组", PARENT_ID = workshop.ID };
        var leader = new T_FM_PERSON { ORG_ID = org, NAME = "张三" };
        var team = new T_FM_TEAM { ORG_ID = org, NAME = "甲班", DEPARTMENT_ID = group.ID, CHARGE_PERSON_ID = leader.ID };
        // Both meetings finished two days ago. They differ only in that a notification task with
        // NOTICE_STATUS 2 points at late through SOURCE_DATA_ID, and after the call late is YES
        // for OVERTIME while onTime stays NOTYET.
        var late = new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, TEAM_ID = team.ID, MEETING_TIME = now.AddDays(-2), PRE_MEETING_STATUS = FOPreMeetingStatusEnum.FINISH };
        var onTime = new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, TEAM_ID = team.ID, MEETING_TIME = now.AddDays(-2), PRE_MEETING_STATUS = FOPreMeetingStatusEnum.FINISH };
        // otherOrg belongs to another organisation and must survive the rebuild, which replaces
        // only this organisation's rows.
        var otherOrg = new T_BI_SAFETASK_FINISH { ORG_ID = Guid.NewGuid(), STARTTIME = now, ENDTIME = now };
        // The meeting 40 days back keeps its default status. It falls outside the week but inside
        // the three-month window, so it shows only in the quarter row.
        ApiFixture.Insert(company, workshop, group, leader, team, late, onTime, otherOrg,
            new T_FM_SYNC_TASK { ORG_ID = org, CODE = "BI001" },
            new T_FM_NOTIFICATION_TASK { ORG_ID = org, NOTICE_STATUS = 2, SOURCE_DATA_ID = late.ID, CREATE_TIME = now.AddDays(-1) },
            new T_FO_PRE_SHIFT_MEETING_RECORD { ORG_ID = org, TEAM_ID = team.ID, MEETING_TIME = now.AddDays(-40) },
            new T_FO_CURRENT_CLASS_RECORD { ORG_ID = org, CLASS_TEAM_ID = team.ID, RECORD_DATE = now.AddDays(-1), SHIFT_STATUS = (int)ClassStatusEnum.FINISH },
            new T_FO_CHANGE_SHIFT_RECORD { ORG_ID = org, TEAM_ID = team.ID, CHANGE_SHIFT_TIME = now.AddDays(-1), SHIFT_STATUS = (int)ChangeShiftStatusEnum.FINISH },
            new T_FO_TEAM_ACTIVITY { ORG_ID = org, TEAM_ID = team.ID, ACTIVITY_TIME = now.AddDays(-1), TA_STATUS = 0 });

        var result = await api.Post("/api/PP/BIController/updateSafeTaskData", new { OrgId = org });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        var meetings = ApiFixture.Read<T_FO_PRE_SHIFT_MEETING_RECORD>();
        Assert.Equal(FOISOVERTIME.YES, meetings.Single(m => m.ID == late.ID).OVERTIME);
        Assert.Equal(FOISOVERTIME.NOTYET, meetings.Single(m => m.ID == onTime.ID).OVERTIME);
        var rows = ApiFixture.Read<T_BI_SAFETASK_FINISH>().Where(r => r.TEAM_ID == team.ID).ToList();
        // The one team gets six rows, one per FILTER_TIME value seen here; WEEK and THREEMONTH are
        // checked below.
        Assert.Equal(6, rows.Count);
        var week = rows.Single(r => r.FILTER_TIME == BIEnums.FilterTimeType.WEEK);
        Assert.Equal(("张三", "公司"), (week.TEAM_CHARGE_USER, week.DEPARTMENT_NAME));
        // The two meetings of two days ago make FO01_TOTAL 2. onTime is counted as finished, while
        // late is counted as overtime and not as finished, and neither is unfinished.
        Assert.Equal((2, 1, 0, 1), (week.FO01_TOTAL, week.FO01_FINISH, week.FO01_UNFINISH, week.FO01_OVERTIME));
        // FO02 and FO03 each count yesterday's one finished class record and change-shift record.
        // FO04 counts the one team activity, which is unfinished because its TA_STATUS is 0.
        Assert.Equal((1, 1, 1, 1), (week.FO02_FINISH, week.FO03_FINISH, week.FO04_TOTAL, week.FO04_UNFINISH));
        var quarter = rows.Single(r => r.FILTER_TIME == BIEnums.FilterTimeType.THREEMONTH);
        // The quarter adds the unfinished 40-day-old meeting to the week's two, giving a total of
        // 3 with 1 unfinished.
        Assert.Equal((3, 1), (quarter.FO01_TOTAL, quarter.FO01_UNFINISH));
        Assert.Contains(ApiFixture.Read<T_BI_SAFETASK_FINISH>(), r => r.ID == otherOrg.ID);
    }

    [Fact]
    public async Task UpdateSafeTaskDataKeepsTheLastFiguresWhenTheRebuildFails()
    {
        var org = Guid.NewGuid();
        var company = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "公司" };
        var leader = new T_FM_PERSON { ORG_ID = org, NAME = "李四" };
        // The team's department has no parents to take DEPARTMENT_NAME from, so the rebuild throws.
        var team = new T_FM_TEAM { ORG_ID = org, NAME = "乙班", DEPARTMENT_ID = company.ID, CHARGE_PERSON_ID = leader.ID };
        // last stands for the figures of an earlier run. The failing call must leave it in the
        // table instead of clearing it first.
        var last = new T_BI_SAFETASK_FINISH { ORG_ID = org, TEAM_ID = team.ID, STARTTIME = DateTime.Now, ENDTIME = DateTime.Now };
        ApiFixture.Insert(company, leader, team, last, new T_FM_SYNC_TASK { ORG_ID = org, CODE = "BI001" });

        var result = await api.Post("/api/PP/BIController/updateSafeTaskData", new { OrgId = org });

        Assert.False(result.GetProperty("isSuccessful").GetBoolean());
        Assert.Contains(ApiFixture.Read<T_BI_SAFETASK_FINISH>(), r => r.ID == last.ID);
    }

    [Fact]
    public async Task UpdateUserLoginReplacesTheActiveUserCountsOfTheDayBefore()
    {
        var org = Guid.NewGuid();
        Guid regular = Guid.NewGuid(), occasional = Guid.NewGuid();
        // The fixed date makes 9 May 2024, the day before, the one that is counted.
        var day = new DateTime(2024, 5, 10);
        var otherOrg = new T_BI_ACTIVE_USER_RECORD { ORG_ID = Guid.NewGuid(), DATE = day.AddDays(-1), COUNT = 7 };
        // regular logs in at 10:00 and 11:00 on 9 May and at 10:00 on 8 and 7 May. occasional logs
        // in at 10:00 on 9 and 7 May only.
        ApiFixture.Insert(otherOrg,
            new T_BI_LOGIN_RECORD { ORG_ID = org, USER_ID = regular, CREATE_TIME = day.AddHours(-14) },
            new T_BI_LOGIN_RECORD { ORG_ID = org, USER_ID = regular, CREATE_TIME = day.AddHours(-13) },
            new T_BI_LOGIN_RECORD { ORG_ID = org, USER_ID = regular, CREATE_TIME = day.AddDays(-1).AddHours(-14) },
            new T_BI_LOGIN_RECORD { ORG_ID = org, USER_ID = regular, CREATE_TIME = day.AddDays(-2).AddHours(-14) },
            new T_BI_LOGIN_RECORD { ORG_ID = org, USER_ID = occasional, CREATE_TIME = day.AddHours(-14) },
            new T_BI_LOGIN_RECORD { ORG_ID = org, USER_ID = occasional, CREATE_TIME = day.AddDays(-2).AddHours(-14) });

        // Posting twice for the same day checks that the rerun replaces that day's counts, so
        // there are still only two rows afterwards.
        await api.Post("/api/PP/BIController/updateUserLogin", new { OrgId = org, Parameter1 = "2024-05-10" });
        await api.Post("/api/PP/BIController/updateUserLogin", new { OrgId = org, Parameter1 = "2024-05-10" });

        var counts = ApiFixture.Read<T_BI_ACTIVE_USER_RECORD>().Where(r => r.ORG_ID == org).ToList();
        Assert.Equal(2, counts.Count);
        Assert.All(counts, r => Assert.Equal(day.AddDays(-1), r.DATE));
        // Both users have logins on 9 May, and the type 1 count is 2. Only regular also logged in
        // on 8 May, and the type 0 count is 1.
        Assert.Equal(1, counts.Single(r => r.type == 0).COUNT);
        Assert.Equal(2, counts.Single(r => r.type == 1).COUNT);
        // The other organisation's row for the same date must survive.
        Assert.Contains(ApiFixture.Read<T_BI_ACTIVE_USER_RECORD>(), r => r.ID == otherOrg.ID);
    }

    [Fact]
    public async Task RegularSendSMSTextsDueAndNewTasksAndMarksThoseSent()
    {
        // At local noon, both the task due within half an hour and the task created an hour ago
        // are texted.
        var (dueSoon, fresh, badPhone, directorate, outbox) = await SendAtLocalHour(12);

        // Each sent message is one JSON file in the outbox. From each file the test reads the
        // template id and the first template parameter, which carries the task title.
        var sent = Directory.GetFiles(outbox).Select(f => JsonDocument.Parse(File.ReadAllText(f)).RootElement)
            .Select(m => (m.GetProperty("TemplateId").GetString(), m.GetProperty("TemplateParamSet")[0].GetString())).ToList();
        // Once ordered by template id, each of the two tasks has gone out with its own template.
        // The bad-phone task and the directorate task sent nothing.
        Assert.Equal(new[] { ("1747259", "due soon"), ("1747261", "new") }, sent.OrderBy(m => m.Item1));
        var tasks = ApiFixture.Read<T_FM_NOTIFICATION_TASK>();
        Assert.NotEqual(DateTime.MinValue, tasks.Single(t => t.ID == dueSoon).SENDTIME);
        Assert.NotEqual(DateTime.MinValue, tasks.Single(t => t.ID == fresh).SENDTIME);
        // An untexted task keeps SENDTIME at DateTime.MinValue. That covers the user whose phone
        // is "12" and the user of a directorate-type department.
        Assert.Equal(DateTime.MinValue, tasks.Single(t => t.ID == badPhone).SENDTIME);
        Assert.Equal(DateTime.MinValue, tasks.Single(t => t.ID == directorate).SENDTIME);
    }

    [Fact]
    public async Task RegularSendSMSSendsNothingAtNight()
    {
        // At about 3 a.m. local time nothing is sent, so the outbox is either never created or
        // left empty.
        var (_, _, _, _, outbox) = await SendAtLocalHour(3);

        Assert.False(Directory.Exists(outbox) && Directory.GetFiles(outbox).Any());
    }

    /// <summary>
    /// Calls regularSendSMS with the local clock (TZ) set so that it is about the given hour, for
    /// a task due within the hour, a new one, one of a user with a bad phone number and a new one
    /// of a directorate user.
    /// </summary>
    private async Task<(Guid, Guid, Guid, Guid, string)> SendAtLocalHour(int hour)
    {
        // A unique outbox per call keeps the files of earlier calls out of what is read back.
        var outbox = Path.Combine(Path.GetTempPath(), "sms-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("TENCENTCLOUD_SMS_OUTBOX", outbox);
        // offset is the hours to add to UTC to reach the wanted local hour, folded into -12..14,
        // the span the Etc zones cover. For hour 3 at 20:00 UTC, 3 - 20 is -17 and adding 24 gives
        // 7.
        int offset = hour - DateTime.UtcNow.Hour;
        offset = offset > 14 ? offset - 24 : offset < -12 ? offset + 24 : offset;
        // Etc zone names invert the sign, so an offset of +7 becomes Etc/GMT-7, where 20:00 UTC is
        // 03:00 local. Minutes are kept, which is why the hour is only "about" the one given.
        Environment.SetEnvironmentVariable("TZ", $"Etc/GMT{(offset >= 0 ? "-" : "+")}{Math.Abs(offset)}");
        // Clearing the cache makes TimeZoneInfo.Local read the new TZ, so DateTime.Now follows it
        // from here on.
        TimeZoneInfo.ClearCachedData();
        try
        {
            var org = Guid.NewGuid();
            // The task times are taken from this local now, which is read after TZ changed.
            var now = DateTime.Now;
            var workshop = new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = 1 };
            var board = new T_FM_DEPARTMENT { ORG_ID = org, DEPARTMENT_TYPE = (int)DepartmentType.DIRECTORATE };
            var worker = new T_FM_USER { ORG_ID = org, PHONE = "13800000001", DEPARTMENT_ID = workshop.ID };
            var noPhone = new T_FM_USER { ORG_ID = org, PHONE = "12", DEPARTMENT_ID = workshop.ID };
            var director = new T_FM_USER { ORG_ID = org, PHONE = "13800000003", DEPARTMENT_ID = board.ID };
            // Builds an unfinished notification task of form FO001 for a user. The task is created
            // createdHoursAgo before now and is due dueInHours after it.
            T_FM_NOTIFICATION_TASK Task(T_FM_USER user, string title, double createdHoursAgo, double dueInHours) => new()
            {
                ORG_ID = org, USER_ID = user.ID, NOTICE_TITLE = title, SOURCE_FORMCODE = "FO001", NOTICE_STATUS = (int)NoticeStatusEnum.UNFINISHED,
                CREATE_TIME = now.AddHours(-createdHoursAgo), TASK_STARTDT = now.AddHours(-createdHoursAgo), TASK_ENDDT = now.AddHours(dueInHours)
            };
            // The "due soon" task was created a day ago and is due in half an hour, while "new"
            // was created an hour ago. The "bad phone" task has the due-soon times for the user
            // with phone "12", and "directorate" has the new times for the directorate user.
            var tasks = new[] { Task(worker, "due soon", 24, 0.5), Task(worker, "new", 1, 5), Task(noPhone, "bad phone", 24, 0.5), Task(director, "directorate", 1, 5) };
            ApiFixture.Insert(workshop, board, worker, noPhone, director);
            ApiFixture.Insert(tasks);

            var result = await api.Post("/api/PP/BIController/regularSendSMS", new { OrgId = org });

            Assert.True(result.GetProperty("isSuccessful").GetBoolean());
            return (tasks[0].ID, tasks[1].ID, tasks[2].ID, tasks[3].ID, outbox);
        }
        finally
        {
            // TZ is reset and the cache cleared again even when an assertion throws, so later
            // tests run in the default zone.
            Environment.SetEnvironmentVariable("TZ", null);
            TimeZoneInfo.ClearCachedData();
        }
    }
}
