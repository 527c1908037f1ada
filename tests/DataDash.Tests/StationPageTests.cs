/*
 * Component tests that render the home page, the stations list, the station dialog, a station
 * card, the live image and a single station's page against a station fixture. The render context,
 * the stations service, the dialog provider, the wait span and the AddStation and Eventually
 * helpers are inherited from PageTest. Rendering, saving and screen fetches finish asynchronously,
 * so every check on rendered markup runs inside WaitForAssertion with that shared wait, and checks
 * on the service's list run inside Eventually.
 */
using System.Reflection;
using Bunit;
using DataDash.IO.Model;
using DataDash.IO.Services;
using DataDash.Pages.Home;
using DataDash.Pages.Stations;
using DataDash.Pages.Stations.Components;

namespace DataDash.Tests;

public class StationPageTests(StationFixture station) : PageTest(station)
{
    [Fact]
    public void HomeLinksToTheStations()
    {
        var home = Context.Render<Home>();
        Assert.Equal("/Stations", home.Find("a").GetAttribute("href"));
    }

    [Fact]
    public async Task StationsShowsThePlaceholderThenCardsGroupedByLineAndLetTheServiceGo()
    {
        var stations = Context.Render<Stations>();
        Assert.Contains("No stations yet", stations.Markup);

        // The two B values differ only in a leading space and letter case, yet two headings are
        // expected over three cards, so grouping has to treat them as one group.
        AddStation(" line b");
        AddStation("Line A");
        AddStation("Line B");

        stations.WaitForAssertion(() =>
        {
            Assert.Equal(["Line A", "Line B"], stations.FindAll("h4").Select(heading => heading.TextContent));
            Assert.Equal(3, stations.FindAll(".mud-card").Count);
        }, Wait);

        // Gone from the page, the page and its grid no longer listen to the service.
        await Context.DisposeComponentsAsync();
        // RefreshRequested is read as a private field on the service. A field-like event's backing
        // field is null once its last handler is removed, so null here means the page and its grid
        // both unsubscribed when they were disposed.
        Assert.Null(typeof(RefreshServiceBase).GetField("RefreshRequested", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(StationsService));
    }

    [Fact]
    public async Task StationDialogProbesSavesEditsCancelsAndRemoves()
    {
        var dialogs = Dialogs;
        var stations = Context.Render<Stations>();

        stations.Find(".mud-fab").Click();
        // The inputs are taken in document order: index 0 is the name, index 1 the address and
        // index 2 the port.
        Inputs(dialogs)[0].Input("Leak Test 2");
        Inputs(dialogs)[2].Input(Station.Server.Port.ToString());
        // With the address still empty, Save stays disabled.
        Assert.True(SaveButton(dialogs).HasAttribute("disabled"));
        // Each probe is cached for two seconds, the one the port field makes after its 1.5 s
        // debounce too; the address has to be probed after that.
        await Task.Delay(4500);
        Inputs(dialogs)[1].Input("127.0.0.1");
        dialogs.WaitForAssertion(() => Assert.False(SaveButton(dialogs).HasAttribute("disabled")), Wait);
        SaveButton(dialogs).Click();
        // The list is checked through Eventually because the service updates it after the click,
        // not during it.
        Eventually(() =>
        {
            var added = Assert.Single(StationsService.Stations);
            Assert.Equal(("Leak Test 2", "127.0.0.1", (ushort)Station.Server.Port), (added.Name, added.Address, added.Port));
        });

        stations.WaitForElement("button[title='Edit Details']").Click();
        Inputs(dialogs)[0].Input("Leak Test 3");
        dialogs.WaitForAssertion(() => Assert.False(SaveButton(dialogs).HasAttribute("disabled")), Wait);
        SaveButton(dialogs).Click();
        Eventually(() => Assert.Equal("Leak Test 3", Assert.Single(StationsService.Stations).Name));

        stations.Find("button[title='Edit Details']").Click();
        Inputs(dialogs)[0].Input("Not Saved");
        // Cancel has to close the dialog and leave the stored name at "Leak Test 3" rather than
        // "Not Saved".
        dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Cancel").Click();
        dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindAll(".mud-dialog")), Wait);
        Assert.Equal("Leak Test 3", Assert.Single(StationsService.Stations).Name);

        // Removing the only station must empty the service and bring back the placeholder text.
        stations.Find("button[title='Remove']").Click();
        Eventually(() => Assert.Empty(StationsService.Stations));
        stations.WaitForAssertion(() => Assert.Contains("No stations yet", stations.Markup), Wait);
    }

    [Fact]
    public async Task StationCardShowsTheOnlineDotTheScreenAndTheMessage()
    {
        var stationData = AddStation();
        var screen = await File.ReadAllBytesAsync(Path.Combine(Station.DataFolder, "screen.png"));

        var card = Context.Render<StationCard>(parameters => parameters.Add(p => p.StationData, stationData));

        card.WaitForAssertion(() =>
        {
            Assert.Contains("mud-theme-success", card.Find(".mud-badge").ClassName);
            // A setImage call must have passed the station id as a string and exactly the bytes of
            // screen.png from the fixture's data folder.
            Assert.Contains(Context.JSInterop.Invocations["setImage"],
                invocation => (string)invocation.Arguments[0]! == stationData.Id.ToString() && ((byte[])invocation.Arguments[1]!).SequenceEqual(screen));
            Assert.Equal("Waiting For Part", card.Find("h6").TextContent);
            // The message style is compared as an exact string, so any change in how the colours
            // are written will fail this check.
            Assert.Contains("background-color: #F9A825FF; color: #000000FF", card.Markup);
        }, Wait);
        Assert.NotNull(card.Find($"img[id='{stationData.Id}']"));
    }

    [Fact]
    public async Task LiveImageGivenAnotherStationShowsNoMoreOfTheFirstStationsScreen()
    {
        var screen = await File.ReadAllBytesAsync(Path.Combine(Station.DataFolder, "screen.png"));
        var first = AddStation();
        var second = Station.NewStation();
        // FreePort gives a port that nothing listens on, so the second station never answers.
        second.Port = (ushort)StationHelperTests.FreePort();
        var image = Context.Render<StationLiveImage>(parameters => parameters.Add(p => p.StationData, first));
        image.WaitForAssertion(() => Assert.Contains(Context.JSInterop.Invocations["setImage"],
            invocation => (string)invocation.Arguments[0]! == first.Id.ToString()), Wait);

        // The same component instance gets new parameters. The 3 s pause gives any fetch that was
        // still running for the first station time to finish before the check.
        image.Render(parameters => parameters.Add(p => p.StationData, second));
        await Task.Delay(3000);

        // The second station doesn't answer, so the first one's screen may not be shown under its id.
        Assert.DoesNotContain(Context.JSInterop.Invocations["setImage"],
            invocation => (string)invocation.Arguments[0]! == second.Id.ToString() && ((byte[])invocation.Arguments[1]!).SequenceEqual(screen));
    }

    [Fact]
    public void StationPageShowsTheScreenAndTheActionBar()
    {
        var stationData = AddStation();

        // The page's Id parameter is passed as a string, not as the station's id value.
        var page = Context.Render<Station>(parameters => parameters.Add(p => p.Id, stationData.Id.ToString()));

        page.WaitForAssertion(() =>
        {
            Assert.NotNull(page.Find($"img[id='{stationData.Id}']"));
            Assert.Equal($"/Recipes/{stationData.Id}", page.Find("a[title='Recipes']").GetAttribute("href"));
        }, Wait);
        Assert.NotNull(page.Find("button[title='Edit Details']"));
    }

    /// <summary>
    /// Waits until the open dialog has rendered its inputs, then queries again so callers get the
    /// current elements.
    /// </summary>
    private static IReadOnlyList<AngleSharp.Dom.IElement> Inputs(IRenderedComponent<MudBlazor.MudDialogProvider> dialogs)
    {
        dialogs.WaitForAssertion(() => Assert.NotEmpty(dialogs.FindAll("input")), Wait);
        return dialogs.FindAll("input");
    }

    /// <summary>
    /// Single throws unless exactly one button's trimmed text is "Save", so a missing or duplicated
    /// Save button fails the test.
    /// </summary>
    private static AngleSharp.Dom.IElement SaveButton(IRenderedComponent<MudBlazor.MudDialogProvider> dialogs) =>
        dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Save");
}
