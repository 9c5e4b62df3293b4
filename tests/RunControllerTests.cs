using NORNEZA.BaseData.Domain.Entities.FM;
using Xunit;

namespace NORNEZA.WebApi.Tests;

[Collection("api")]
public class RunControllerTests(ApiFixture api)
{
    [Fact]
    public async Task RunningSchedulesEachWorkingDayAndRotatesTheShiftsAfterTheCycle()
    {
        var org = Guid.NewGuid();
        var today = DateTime.Today;
        var holiday = new T_FM_HOLIDAY { ORG_ID = org, MON = true, TUES = true, WED = true, THUR = true, FRI = true, SAT = true, SUN = true };
        var calendar = new T_FM_CALENDAR { ORG_ID = org, HOLIDAY_ID = holiday.ID };
        var workshop = new T_FM_DEPARTMENT { ORG_ID = org, NAME = "车间", DEPARTMENT_TYPE = 1 };
        var day = new T_FM_CLASS { ORG_ID = org };
        var night = new T_FM_CLASS { ORG_ID = org };
        var config = new T_FM_DEPARTMENT_CALENDAR_CONFIG { ORG_ID = org, DEPARTMENT_ID = workshop.ID, CALENDAR_ID = calendar.ID, CURR_TIME = today, END_TIME = today.AddYears(1), CYCLE = 2 };
        Guid teamA = Guid.NewGuid(), teamB = Guid.NewGuid();
        ApiFixture.Insert(
            new T_FM_BASE_CONFIG { ID = org, ORG_ID = org, CALENDAR_DAYS = 4 },
            holiday, calendar, workshop, day, night, config,
            new T_FM_HOLIDAY_DETAIL { ORG_ID = org, HOLIDAY_ID = holiday.ID, START_TIME = today.AddDays(1), END_TIME = today.AddDays(1), WORK = false },
            new T_FM_CLASS_DETAIL { ORG_ID = org, CLASS_ID = day.ID, STARTTIME = today.AddHours(8), ENDTIME = today.AddHours(16) },
            new T_FM_CLASS_DETAIL { ORG_ID = org, CLASS_ID = night.ID, STARTTIME = today.AddHours(16), ENDTIME = today },
            new T_FM_DEPARTMENT_CALENDAR_CONFIG_DETAIL { ORG_ID = org, DEPARTMENT_CALENDAR_CONFIG_ID = config.ID, CLASS_ID = day.ID, NUM = 1 },
            new T_FM_DEPARTMENT_CALENDAR_CONFIG_DETAIL { ORG_ID = org, DEPARTMENT_CALENDAR_CONFIG_ID = config.ID, CLASS_ID = night.ID, NUM = 2 },
            new T_FM_DEPARTMENT_CALENDAR_CONFIG_TEAM { ORG_ID = org, DEPARTMENT_CALENDAR_CONFIG_ID = config.ID, TEAM_ID = teamA, NUM = 1 },
            new T_FM_DEPARTMENT_CALENDAR_CONFIG_TEAM { ORG_ID = org, DEPARTMENT_CALENDAR_CONFIG_ID = config.ID, TEAM_ID = teamB, NUM = 2 },
            new T_FM_TEAM_PERSON { ORG_ID = org, TEAM_ID = teamA, PERSON_ID = Guid.NewGuid() },
            new T_FM_TEAM_PERSON { ORG_ID = org, TEAM_ID = teamA, PERSON_ID = Guid.NewGuid() },
            new T_FM_TEAM_PERSON { ORG_ID = org, TEAM_ID = teamB, PERSON_ID = Guid.NewGuid() });

        var result = await api.Post("/api/PP/DepartmentCalendar/Running", new { OrgId = org });

        Assert.True(result.GetProperty("isSuccessful").GetBoolean());
        var shifts = ApiFixture.Read<T_FM_DEPARTMENT_SCHEDULING>().Where(s => s.ORG_ID == org).ToList();
        // Day 1 is a holiday; the days still count, so team A moves to the night shift on day 2
        // and back on day 4.
        var teamAShifts = shifts.Where(s => s.TEAM_ID == teamA).OrderBy(s => s.DATE_TIME).Select(s => (s.DATE_TIME, s.CLASS_ID));
        Assert.Equal(new[] { (today, (Guid?)day.ID), (today.AddDays(2), night.ID), (today.AddDays(3), night.ID), (today.AddDays(4), day.ID) }, teamAShifts);
        Assert.Equal(8, shifts.Count);
        var nightShift = shifts.First(s => s.CLASS_ID == night.ID);
        Assert.Equal(nightShift.DATE_TIME.AddDays(1), nightShift.END_TIME);
        var shiftIds = shifts.Select(s => s.ID).ToList();
        Assert.Equal(12, ApiFixture.Read<T_FM_DEPARTMENT_SCHEDULING_DETAIL>().Count(d => shiftIds.Contains(d.DEPARTMENT_SCHEDULING_ID)));
        Assert.Equal(today.AddDays(5), ApiFixture.Read<T_FM_DEPARTMENT_CALENDAR_CONFIG>().Single(c => c.ID == config.ID).CURR_TIME);
    }

    [Fact]
    public async Task RunningFailsWithoutTheBaseConfig()
    {
        var result = await api.Post("/api/PP/DepartmentCalendar/Running", new { OrgId = Guid.NewGuid() });

        Assert.False(result.GetProperty("isSuccessful").GetBoolean());
        Assert.Equal("010002", result.GetProperty("errorMessage").GetString());
    }
}
