using DataDash.IO.Helpers;

namespace DataDash.Tests;

[Collection("Station")]
public class StationHelperTests(StationFixture station)
{
    [Fact]
    public async Task StatusHelperReadsTheStatusText()
    {
        var status = await StationStatusHelper.GetStatusAsync(station.NewStation());
        Assert.Contains("System Connection Status:1", status);
    }
}
