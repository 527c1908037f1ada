/*
 * Tests of the static helpers in DataDash.IO against the fixture's station: status, paged and
 * sorted reads, row inserts, updates and deletes, file put and get, tag and environment writes,
 * tag update subscriptions and the screen image. Most tests take a new station entry from the
 * fixture. Tests that add data remove it again or overwrite a value, since the station is shared
 * within the collection. FreePort supplies a port with no listener, used to make a station that
 * never answers.
 */
using System.Data;
using System.Net;
using System.Net.Sockets;
using DataDash.IO.Helpers;
using DataDash.IO.Model.Engine;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine.Data;

namespace DataDash.Tests;

/// <summary>
/// DataDash.IO's helpers against the station stand-in.
/// </summary>
[Collection("Station")]
public class StationHelperTests(StationFixture station)
{
    [Fact]
    public async Task StatusHelperReadsTheStatusTextAndGivesNullForAStationThatDoesNotAnswer()
    {
        var status = await StationStatusHelper.GetStatusAsync(station.NewStation());
        Assert.Contains("System Connection Status:1", status);

        var silent = station.NewStation();
        // Nothing listens on the port FreePort returns, so the status request fails and yields
        // null.
        silent.Port = (ushort)FreePort();
        Assert.Null(await StationStatusHelper.GetStatusAsync(silent));
        // An HTML body is not a station response, so extraction gives null.
        Assert.Null(await StationResponseHelper.ExtractResponseAsync("<html>Not Found</html>"));
    }

    [Fact]
    public async Task DataHelperReadsPagesSortedAndCountsRows()
    {
        var stationData = station.NewStation();

        Assert.Equal(45, await StationDataHelper.GetRowCountAsync(stationData, "TestResults"));
        // Page 2 of 20 rows covers rows 21 to 40, so it starts at SN10021. Page 3 holds only rows
        // 41 to 45, which is 5 rows.
        var secondPage = await StationDataHelper.GetDataAsync(stationData, "TestResults", 2, 20);
        Assert.Equal(20, secondPage!.Tables[0].Rows.Count);
        Assert.Equal("SN10021", secondPage.Tables[0].Rows[0]["SerialNumber"]);
        // TestDate comes back typed as DateTime, not as text.
        Assert.IsType<DateTime>(secondPage.Tables[0].Rows[0]["TestDate"]);
        var lastPage = await StationDataHelper.GetDataAsync(stationData, "TestResults", 3, 20);
        Assert.Equal(5, lastPage!.Tables[0].Rows.Count);
        // With descending SerialNumber order, the first row of page 1 is the last serial, SN10045.
        var sorted = await StationDataHelper.GetDataAsync(stationData, "TestResults", 1, 3, "SerialNumber", "DESC");
        Assert.Equal("SN10045", sorted!.Tables[0].Rows[0]["SerialNumber"]);
    }

    [Fact]
    public async Task DataHelperInsertsUpdatesAndDeletesRows()
    {
        var stationData = station.NewStation();
        string[] columns = ["RecipeName", "Description", "Pressure", "Mode", "Torque"];
        object[] row = ["Test Recipe", "Inserted by a test", 10.5, 1, 3.0];
        object[] changed = ["Test Recipe", "Changed & saved = #1 + 2%", 11.5, 0, 3.0];

        // The insert flag with no original row adds the row, and a second identical insert returns
        // false.
        Assert.True(await StationDataHelper.SetDataAsync(stationData, "Recipes", columns, null, row, true));
        Assert.False(await StationDataHelper.SetDataAsync(stationData, "Recipes", columns, null, row, true));
        // The update finds the row by its old values. The new description holds &, =, #, + and %,
        // which must survive the request unchanged.
        Assert.True(await StationDataHelper.SetDataAsync(stationData, "Recipes", columns, row, changed));
        // The ItemArray must equal the changed values in both value and type, such as a double
        // Pressure and an int Mode.
        Assert.Equal(changed, RecipeRow(await StationDataHelper.GetDataAsync(stationData, "Recipes"), "Test Recipe"));

        Assert.True(await StationDataHelper.DeleteDataAsync(stationData, "Recipes", columns, changed));
        Assert.Null(RecipeRow(await StationDataHelper.GetDataAsync(stationData, "Recipes"), "Test Recipe"));
        // Deleting a row that is already gone returns false.
        Assert.False(await StationDataHelper.DeleteDataAsync(stationData, "Recipes", columns, changed));
    }

    [Fact]
    public async Task FileHelperGetsBackWhatItPut()
    {
        var stationData = station.NewStation();
        var lookups = new IdLookupsRootItem
        {
            LookupLists = [new LookupList { Description = "Put by a test", SourceList = [], Items = [new LookupItem { Value = 4, Display = "Four" }] }]
        };

        // The object is sent as the named file and read back through the generic GetFile.
        Assert.True(await StationFileHelper.PutFile(stationData, "PutByTest.xml", lookups));

        var read = await StationFileHelper.GetFile<IdLookupsRootItem>(stationData, "PutByTest.xml");
        Assert.Equal("Four", read.LookupLists.Single().Items.Single().Display);
        // The untyped GetFile gives null for a file the station does not have.
        Assert.Null(await StationFileHelper.GetFile(stationData, "Missing.xml"));
    }

    [Fact]
    public async Task TagHelperReadsWritesAndSetsEnvironmentItems()
    {
        var stationData = station.NewStation();
        const string torque = "TAGGROUP::Process::TAG::Torque";

        // Torque starts at 8, and the write returns the tag with its new value and name.
        Assert.Equal("8", (await StationTagHelper.GetValueAsync(stationData, torque))!.Value);
        var written = await StationTagHelper.SetValueAsync(stationData, torque, "9.5");
        Assert.Equal("9.5", written!.Value);
        Assert.Equal("Torque", written.Name);
        // A new station has an empty cache, so this reads the station again.
        Assert.Equal("9.5", (await StationTagHelper.GetValueAsync(station.NewStation(), torque))!.Value);

        // One environment value is an int and one is text with an '&'. Both are read back from
        // Environment.xml as text.
        await StationTagHelper.SetEnvironmentValueAsync(stationData, "BitmapQuality", 40);
        await StationTagHelper.SetEnvironmentValueAsync(stationData, "StationName", "Leak Test 1 & 2");
        var environment = await StationFileHelper.GetFile<DataDash.IO.Model.Engine.Environment>(stationData, "Environment.xml");
        Assert.Equal("40", environment.ENVIRONMENTITEM.Single(item => item.Name == "BitmapQuality").Value);
        Assert.Equal("Leak Test 1 & 2", environment.ENVIRONMENTITEM.Single(item => item.Name == "StationName").Value);
    }

    [Fact]
    public async Task TagUpdateHelperSendsAllTagsFirstThenOnlyTheChangedOnes()
    {
        var stationData = station.NewStation();
        var engineData = await StationEngineDataEx.Load(stationData);
        // A group the station doesn't have is answered with status 0 and passed over.
        engineData.TagGroups.TagGroup.Add(new XmlTagGroup { GroupName = "Missing" });
        var updates = new System.Collections.Concurrent.BlockingCollection<TagValue[]>();
        var otherTab = new System.Collections.Concurrent.BlockingCollection<TagValue[]>();
        // Interval is static, so this faster polling applies to every subscription in the process.
        StationTagUpdateHelper.Interval = 1;

        // Two subscriptions for one station stand for two open tabs. Disposing each ends its
        // updates.
        using (StationTagUpdateHelper.Subscribe(stationData, engineData.TagGroups, values => updates.Add(values.ToArray())))
        using (StationTagUpdateHelper.Subscribe(stationData, engineData.TagGroups, values => otherTab.Add(values.ToArray())))
        {
            // The first callback carries every tag, with the alias from its tag definition.
            Assert.True(updates.TryTake(out var first, TimeSpan.FromSeconds(10)));
            Assert.Contains(first, value => value.FullPath == "TAGGROUP::Status::TAG::MessageCode" && value.Alias == "Station Message");
            Assert.Contains(first, value => value.Group == "Process");

            await StationTagHelper.SetValueAsync(stationData, "TAGGROUP::Status::TAG::PartCount", "43");
            TagValue[]? next;
            // Empty batches, sent when nothing changed, are skipped until the write shows up.
            do
            {
                Assert.True(updates.TryTake(out next, TimeSpan.FromSeconds(10)));
            } while (next.Length == 0);

            // After the first full batch only changed tags are sent, so PartCount arrives alone.
            Assert.Equal(("PartCount", "43"), (Assert.Single(next).Name, next[0].Value));
            // A second subscriber for the same station sees the change too.
            Assert.True(SpinWait.SpinUntil(() => otherTab.TryTake(out var values, 100)
                && values.Any(value => (value.Name, value.Value) == ("PartCount", "43")), TimeSpan.FromSeconds(10)));
        }
    }

    [Fact]
    public async Task ImageHelperGivesTheScreensDecompressedBytes()
    {
        var screen = await StationImageHelper.GetImageBufferAsync(station.NewStation());
        // The image helper must give back exactly the bytes of screen.png, uncompressed.
        Assert.Equal(await File.ReadAllBytesAsync(Path.Combine(station.DataFolder, "screen.png")), screen);
    }

    /// <summary>
    /// This gives the row's values as an array, or null when no row has that recipe name.
    /// </summary>
    private static object[]? RecipeRow(DataSet? data, string name) =>
        data!.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(row => (string)row["RecipeName"] == name)?.ItemArray!;

    internal static int FreePort()
    {
        // Port 0 makes the system choose a free port. The listener is stopped at once, so nothing
        // answers on it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
