/*
 * Drives the department calendar Running job. InsertCalendar seeds one organization's workshop
 * calendar, with a day and a night shift that two team groups rotate, and a base config that sets
 * how many days ahead to schedule. Tests then read the T_FM_DEPARTMENT_SCHEDULING rows back. The
 * tests cover holiday days, continuing after an earlier run, a failed configuration being rolled
 * back, and a missing base config.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using Xunit;

namespace NORNEZA.WebApi.Tests;

[Collection("api")]
public class RunControllerTests(ApiFixture api)
{
    private readonly Guid org = Guid.NewGuid(), teamA = Guid.NewGuid(), teamB = Guid.NewGuid();
    private readonly DateTime today = DateTime.Today;
    /// <summary>
    /// The two classes are created up front so that their ids are known. InsertCalendar later sets
    /// their org and stores them.
    /// </summary>
    private readonly T_FM_CLASS day = new(), night = new();
    private T_FM_DEPARTMENT_CALENDAR_CONFIG config;
    private T_FM_BASE_CONFIG baseConfig;

    /// <summary>
    /// A workshop whose two team groups (A with two members, B with one) take turns on a day and
    /// a night shift every two days, from today on, every weekday being worked.
    /// </summary>
    private void InsertCalendar(int calendarDays, params T_FM_HOLIDAY_DETAIL[] holidays)
    {
        // All seven weekdays are marked as worked, so only holiday details can remove a day.
        var holiday = new T_FM_HOLIDAY { ORG_ID = org, MON = true, TUES = true, WED = true, THUR = true, FRI = true, SAT = true, SUN = true };
        var calendar = new T_FM_CALENDAR { ORG_ID = org, HOLIDAY_ID = holiday.ID };
        var workshop = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "车间", DEPARTMENT_TYPE = 1 };
        day.ORG_ID = night.ORG_ID = org;
        // CYCLE 2 keeps a team on one shift for two counted days before it swaps. CURR_TIME today
        // is where scheduling starts, and the job advances it.
        config = new T_FM_DEPARTMENT_CALENDAR_CONFIG { ORG_ID = org, DEPARTMENT_ID = workshop.ID, CALENDAR_ID = calendar.ID, CURR_TIME = today, END_TIME = today.AddYears(1), CYCLE = 2 };
        // The base config's ID is the org id itself. An org without such a row gets the 010002
        // error in the last test.
        baseConfig = new T_FM_BASE_CONFIG { ID = org, ORG_ID = org, CALENDAR_DAYS = calendarDays };
        // Holiday details are tied to the new holiday before being stored on their own, since they
        // come in as a separate array.
        foreach (var range in holidays)
            range.HOLIDAY_ID = holiday.ID;
        ApiFixture.Insert(holidays);
        // The night detail ends at midnight, before its 16:00 start. The first test expects the
        // night shift's END_TIME on the next day.
        ApiFixture.Insert(baseConfig, holiday, calendar, workshop, day, night, config,
            new T_FM_CLASS_DETAIL { ORG_ID = org, CLASS_ID = day.ID, STARTTIME = today.AddHours(8), ENDTIME = today.AddHours(16) },
            new T_FM_CLASS_DETAIL { ORG_ID = org, CLASS_ID = night.ID, STARTTIME = today.AddHours(16), ENDTIME = today },
            new T_FM_DEPARTMENT_CALENDAR_CONFIG_DETAIL { ORG_ID = org, DEPARTMENT_CALENDAR_CONFIG_ID = config.ID, CLASS_ID = day.ID, NUM = 1 },
            new T_FM_DEPARTMENT_CALENDAR_CONFIG_DETAIL { ORG_ID = org, DEPARTMENT_CALENDAR_CONFIG_ID = config.ID, CLASS_ID = night.ID, NUM = 2 },
            new T_FM_DEPARTMENT_CALENDAR_CONFIG_TEAM { ORG_ID = org, DEPARTMENT_CALENDAR_CONFIG_ID = config.ID, TEAM_ID = teamA, NUM = 1 },
            new T_FM_DEPARTMENT_CALENDAR_CONFIG_TEAM { ORG_ID = org, DEPARTMENT_CALENDAR_CONFIG_ID = config.ID, TEAM_ID = teamB, NUM = 2 },
            new T_FM_TEAM_PERSON { ORG_ID = org, TEAM_ID = teamA, PERSON_ID = Guid.NewGuid() },
            new T_FM_TEAM_PERSON { ORG_ID = org, TEAM_ID = teamA, PERSON_ID = Guid.NewGuid() },
            new T_FM_TEAM_PERSON { ORG_ID = org, TEAM_ID = teamB, PERSON_ID = Guid.NewGuid() });
    }

    private List<T_FM_DEPARTMENT_SCHEDULING> Shifts() => ApiFixture.Read<T_FM_DEPARTMENT_SCHEDULING>().Where(s => s.ORG_ID == org).ToList();

    /// <summary>
    /// Team A's shifts in date order as (date, class), used to check the rotation.
    /// </summary>
    private IEnumerable<(DateTime, Guid?)> ShiftsOfTeamA() => Shifts().Where(s => s.TEAM_ID == teamA).OrderBy(s => s.DATE_TIME).Select(s => (s.DATE_TIME, s.CLASS_ID));

    [Fact]
    public async Task RunningSchedulesEachWorkingDayAndRotatesTheShiftsAfterTheCycle()
    {
        // Four calendar days cover today through today+4, with day 1 taken out as a holiday.
        InsertCalendar(4, new T_FM_HOLIDAY_DETAIL { ORG_ID = org, START_TIME = today.AddDays(1), END_TIME = today.AddDays(1), WORK = false });

        var result = await api.Post("/api/PP/DepartmentCalendar/Running", new { OrgId = org });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        // Day 1 is a holiday; the days still count, so team A moves to the night shift on day 2
        // and back on day 4.
        Assert.Equal(new[] { (today, (Guid?)day.ID), (today.AddDays(2), night.ID), (today.AddDays(3), night.ID), (today.AddDays(4), day.ID) }, ShiftsOfTeamA());
        var shifts = Shifts();
        // Eight shifts come from four working days times two teams, one on the day shift and one
        // on the night shift.
        Assert.Equal(8, shifts.Count);
        var nightShift = shifts.First(s => s.CLASS_ID == night.ID);
        Assert.Equal(nightShift.DATE_TIME.AddDays(1), nightShift.END_TIME);
        var shiftIds = shifts.Select(s => s.ID).ToList();
        // Each shift lists its team's members, so each day has 2 from team A plus 1 from team B.
        // Three members over four days makes 12.
        Assert.Equal(12, ApiFixture.Read<T_FM_DEPARTMENT_SCHEDULING_DETAIL>().Count(d => shiftIds.Contains(d.DEPARTMENT_SCHEDULING_ID)));
        // CURR_TIME moves to the day after the last scheduled day, today+5.
        Assert.Equal(today.AddDays(5), ApiFixture.Read<T_FM_DEPARTMENT_CALENDAR_CONFIG>().Single(c => c.ID == config.ID).CURR_TIME);
    }

    [Fact]
    public async Task RunningContinuesTheRotationFromTheNewestEarlierShifts()
    {
        // The first run covers today through today+2, so team A works day, day, night. Widening to
        // four days lets the second run add only today+3 and today+4.
        InsertCalendar(2);
        await api.Post("/api/PP/DepartmentCalendar/Running", new { OrgId = org });
        baseConfig.CALENDAR_DAYS = 4;
        ApiFixture.Update(baseConfig);

        await api.Post("/api/PP/DepartmentCalendar/Running", new { OrgId = org });

        // Five entries with no repeats show the earlier days were not scheduled again. Team A
        // keeps the night shift on day 3 because its cycle began on day 2.
        var expected = new[] { day.ID, day.ID, night.ID, night.ID, day.ID }.Select((c, i) => (today.AddDays(i), (Guid?)c));
        Assert.Equal(expected, ShiftsOfTeamA());
    }

    [Fact]
    public async Task RunningTakesBackAConfigurationThatFailsPartWay()
    {
        // Today is a holiday; tomorrow the night shift finds no second team group and the
        // configuration fails after team A's day shift is built.
        InsertCalendar(3, new T_FM_HOLIDAY_DETAIL { ORG_ID = org, START_TIME = today, END_TIME = today, WORK = false });
        // Removing team B's link after seeding leaves one team group for two shifts.
        ApiFixture.Execute(ApiFixture.Database, $"DELETE FROM t_fm_department_calendar_config_team WHERE team_id = '{teamB}'");

        var result = await api.Post("/api/PP/DepartmentCalendar/Running", new { OrgId = org });

        // The job still reports success, but nothing of the failed configuration remains: no
        // shifts, and CURR_TIME is left at today.
        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        Assert.Empty(Shifts());
        Assert.Equal(today, ApiFixture.Read<T_FM_DEPARTMENT_CALENDAR_CONFIG>().Single(c => c.ID == config.ID).CURR_TIME);
    }

    [Fact]
    public async Task RunningFailsWithoutTheBaseConfig()
    {
        // A random org has no base config row.
        var result = await api.Post("/api/PP/DepartmentCalendar/Running", new { OrgId = Guid.NewGuid() });

        Assert.False(result.GetProperty("isSuccessful").GetBoolean());
        Assert.Equal("010002", result.GetProperty("errorMessage").GetString());
    }
}
