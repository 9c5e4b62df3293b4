/*
 * Checks the Home endpoints through the fixture's HTTP client: Index must answer a fixed service
 * name, and AsyncGetLog must answer a time within a minute of now.
 */
using Xunit;

namespace NORNEZA.WebApi.Tests;

[Collection("api")]
public class HomeControllerTests(ApiFixture api)
{
    [Fact]
    public async Task IndexAnswersTheServiceName()
    {
        Assert.Equal("APT接口平台PP", await api.Client.GetStringAsync("/Home/Index"));
    }

    [Fact]
    public async Task AsyncGetLogAnswersTheCurrentTime()
    {
        var json = await api.Client.GetStringAsync("/Home/AsyncGetLog?id=1");
        var value = System.Text.Json.JsonDocument.Parse(json).RootElement.GetProperty("dataValue").GetString();
        Assert.True((DateTime.Now - DateTime.Parse(value)).Duration() < TimeSpan.FromMinutes(1));
    }
}
