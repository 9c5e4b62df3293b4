/*
 * Checks that every scheduled call through the API leaves one T_FM_SYNC_LOG row with the path,
 * Parameter1, a trace identifier and ordered start and end times. The second test checks that the
 * log row for ApiFixture.RoutedOrg is written to ApiFixture.RoutedDatabase and not to the default
 * database.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using Xunit;

namespace NORNEZA.WebApi.Tests;

[Collection("api")]
public class CustomActionFilterTests(ApiFixture api)
{
    [Fact]
    public async Task EachCallWritesOneSyncLog()
    {
        var org = Guid.NewGuid();

        await api.Post("/api/PP/DepartmentCalendar/Running", new { OrgId = org, Parameter1 = "p1" });

        var log = Assert.Single(ApiFixture.Read<T_FM_SYNC_LOG>(), l => l.ORG_ID == org);
        Assert.Equal("/api/PP/DepartmentCalendar/Running", log.API_NAME);
        Assert.Equal("p1", log.SYNC_PARAM);
        Assert.False(string.IsNullOrEmpty(log.TRACEIDENTIFIERED));
        Assert.True(log.END_TIME >= log.START_TIME);
    }

    [Fact]
    public async Task TheFilePathHeadEntryOfTheOrgPicksTheLogDatabase()
    {
        await api.Post("/api/PP/DepartmentCalendar/Running", new { OrgId = ApiFixture.RoutedOrg });

        // The routed row must appear in the routed database and nowhere in the default one.
        Assert.Single(ApiFixture.Read<T_FM_SYNC_LOG>(ApiFixture.RoutedDatabase), l => l.ORG_ID == ApiFixture.RoutedOrg);
        Assert.DoesNotContain(ApiFixture.Read<T_FM_SYNC_LOG>(), l => l.ORG_ID == ApiFixture.RoutedOrg);
    }
}
