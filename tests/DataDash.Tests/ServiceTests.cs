/*
 * Tests of the services behind the pages. EngineDataService is tested against the fixture's
 * station, and StationsService and SettingsService are tested for what survives a new instance.
 * The class is in the Station collection, so xUnit shares the fixture with the other tests there
 * and does not run them in parallel. InTemporaryFolder switches the process's working directory
 * for the storage tests and always switches it back.
 */
using DataDash.IO.Model;
using DataDash.IO.Services;
using Microsoft.Extensions.DependencyInjection;
using StationStandIn;

namespace DataDash.Tests;

[Collection("Station")]
public class ServiceTests(StationFixture station)
{
    [Fact]
    public async Task EngineGetLoadsTheEightEngineFiles()
    {
        var engine = station.Services.GetRequiredService<EngineDataService>();

        // Get returns all the engine files in one object, each checked by one known entry.
        var data = await engine.Get(station.NewStation());

        Assert.Contains(data.IdLookups.LookupLists, list => list.Description == "Station Message");
        Assert.Equal(["Recipes", "TestResults"], data.Tables.TableList.Select(table => table.Name));
        Assert.Equal("TestResults", data.TableRelation.TableRelation.Single().ChildTable);
        Assert.Contains(data.Environment.ENVIRONMENTITEM, item => item.Name == "BitmapQuality");
        Assert.Equal("RecipeDesign.xaml", data.Recipes.RecipeList.Single(recipe => recipe.ShowToUser).XAMLFile);
        Assert.Equal("Input::SCANITEM::SerialNumber", data.OutputMappings.Mappings[0].FieldMaps[0].Source);
        Assert.Contains(data.Tags.Tag, tag => tag.Name == "MessageCode" && tag.GroupName == "Status");
        Assert.Equal(["Status", "Process"], data.TagGroups.TagGroup.Select(group => group.GroupName));
    }

    [Fact]
    public async Task EngineLoadDataLoadsAheadOfGet()
    {
        // A copy of the data served by a server of its own lets this test stop its station without
        // touching the shared one.
        var folder = Path.Combine(Directory.CreateTempSubdirectory("station-copy").FullName, "data");
        StationFixture.CopyFolder(station.DataFolder, folder);
        var server = new StationServer(0, folder);
        server.Start();
        var stationData = station.NewStation();
        stationData.Port = (ushort)server.Port;
        var engine = station.Services.GetRequiredService<EngineDataService>();

        // LoadData is not awaited, and the five-second delay gives it time to finish before the
        // server goes away.
        engine.LoadData(stationData);
        await Task.Delay(5000);
        server.Stop();

        // The station is gone, so only what LoadData loaded can answer.
        Assert.Equal(2, (await engine.Get(stationData)).Tables.TableList.Count);
    }

    [Fact]
    public void StationsSurviveANewServiceInstance()
    {
        // Each new service instance must find what the one before it stored, and a fresh working
        // directory keeps that apart from other runs.
        InTemporaryFolder(() =>
        {
            var stationData = new StationData("Charger 2", "10.0.0.2", 19336, "Line B", StationKind.Charger);
            var other = new StationData("Charger 3", "10.0.0.3", 19336, "Line B", StationKind.Charger);

            Assert.True(new StationsService().TryUpsert(stationData));
            Assert.True(new StationsService().TryUpsert(other));
            var reloaded = new StationsService().Stations;
            // The names are sorted first, so the check does not depend on the order in which the
            // stations are stored.
            Assert.Equal(["Charger 2", "Charger 3"], reloaded.Select(s => s.Name).Order());
            Assert.Equal(StationKind.Charger, reloaded.Single(s => s.Equals(stationData)).Kind);

            Assert.True(new StationsService().TryRemove(stationData));
            // Assert.Single returns the one remaining station, which must equal the one not
            // removed.
            Assert.Equal(other, Assert.Single(new StationsService().Stations));
        });
    }

    [Fact]
    public void SettingsStartWithDefaultsAndLoadWithTheirMinimums()
    {
        InTemporaryFolder(() =>
        {
            var settings = new SettingsService().Settings!;
            // A first instance in an empty folder gives these defaults.
            Assert.Equal((false, 800, 600, 25, 2, 5),
                (settings.IsDarkMode, settings.Width, settings.Height, settings.ScreenshotQuality, settings.FramesPerSecond, settings.TimeoutSeconds));

            // All three values lie below their minimums. Loading raises quality from 0 to 10,
            // frames from 0 to 1, and the timeout from 2 to 5.
            settings.ScreenshotQuality = 0;
            settings.FramesPerSecond = 0;
            settings.TimeoutSeconds = 2;
            new SettingsService().TryUpsert(settings);

            var loaded = new SettingsService().Settings!;
            Assert.Equal((10, 1, 5), (loaded.ScreenshotQuality, loaded.FramesPerSecond, loaded.TimeoutSeconds));
        });
    }

    /// <summary>
    /// The working directory applies to the whole process, so it is restored in finally even when
    /// the action throws.
    /// </summary>
    private static void InTemporaryFolder(Action action)
    {
        var previous = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("datadash-db").FullName);
        try
        {
            action();
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
        }
    }
}
