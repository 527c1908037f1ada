/*
 * One bUnit test drives the Lookups page through adding, renaming and deleting lists, and through
 * adding, editing and deleting items. It also switches an item's text to Spanish and changes a
 * list's source. After each step it checks IdLookups.xml in the station's data folder. Saved
 * reloads that file on every call, so the Eventually polls see each later write. EditAndSave
 * serves every dialog in the test. By waiting for the dialog to close, it keeps the next step from
 * finding an old dialog. Open hands the page a new route, and the test ends with the lists, items
 * and source it started with.
 */
using System.Xml.Linq;
using AngleSharp.Dom;
using Bunit;
using DataDash.Pages.Lookups;

namespace DataDash.Tests;

public class LookupsPageTests(StationFixture station) : PageTest(station)
{
    [Fact]
    public void ListsItemsAndSourcesAreEditedAndSavedToTheStation()
    {
        var stationData = AddStation();
        var lookups = Context.Render<Lookups>(parameters => parameters
            .Add(p => p.Id, stationData.Id.ToString())
            .Add(p => p.SelectedLookupDisplay, "Test+Mode"));
        // Test Mode starts with two items, Standard and Extended.
        lookups.WaitForAssertion(() => Assert.Equal(2, lookups.FindAll("#lookupItems .mud-list-item").Count), Wait);

        // The first Add button on the page adds a list, not an item.
        lookups.FindAll("button[title='Add']")[0].Click();
        EditAndSave("Alarm Codes");
        Eventually(() => Assert.Contains("Alarm Codes", Lists()));
        // The new list goes to the top, and the highlight stays on the open list.
        lookups.WaitForAssertion(() => Assert.Equal("Test Mode", lookups.Find(".mud-selected-item h6").TextContent), Wait);
        // A list just added takes items like one read back from the station, and its Sources
        // button, with no sources, opens nothing.
        Open(lookups, stationData.Id, "Alarm+Codes");
        lookups.FindAll("button").Single(button => button.TextContent.Contains("Sources")).Click();
        lookups.Find(".mud-fab").Click();
        // A new item opens its dialog with a default display text, New Item 0.
        Dialogs.WaitForAssertion(() => Assert.Equal("New Item 0", Dialogs.Find(".mud-dialog input").GetAttribute("value")), Wait);
        EditAndSave("Overheat");
        Eventually(() => Assert.Equal(["Overheat"], Items("Alarm Codes")));
        // Of two entries with one display text, Delete removes the one clicked, here the later.
        lookups.Find(".mud-fab").Click();
        EditAndSave("Overheat");
        Eventually(() => Assert.Equal(["Overheat", "Overheat"], Items("Alarm Codes")));
        // The click sits inside WaitForAssertion, so it is retried until the entry shown as Value:
        // [0] has rendered.
        lookups.WaitForAssertion(() => lookups.FindAll("#lookupItems .mud-list-item").Single(item => item.TextContent.Contains("Value: [0]"))
            .QuerySelector("button[title='Delete']")!.Click(), Wait);
        // Only the entry saved with value -1 remains. This tells the two same-named entries apart
        // in the saved file.
        Eventually(() => Assert.Equal(["-1"], SavedList("Alarm Codes").Elements("ITEM").Select(item => item.Attribute("value")!.Value)));
        ListEntry(lookups, "Alarm Codes").QuerySelector("button[title='Edit']")!.Click();
        EditAndSave("Alarm List");
        // After the rename, the added list is still saved first, ahead of the lists the station
        // had.
        Eventually(() => Assert.Equal(["Alarm List", "Station Message", "Test Mode", "Test Result"], Lists()));
        ListEntry(lookups, "Alarm List").QuerySelector("button[title='Delete']")!.Click();
        Eventually(() => Assert.Equal(["Station Message", "Test Mode", "Test Result"], Lists()));

        // Test Mode is opened again before its items are edited, since the page was left on the
        // list just deleted.
        Open(lookups, stationData.Id, "Test+Mode");
        lookups.Find(".mud-fab").Click();
        EditAndSave("Long Cycle");
        // The new item is saved ahead of the two existing ones.
        Eventually(() => Assert.Equal(["Long Cycle", "Standard", "Extended"], Items()));
        lookups.WaitForAssertion(() => ItemEntry(lookups, "Long Cycle").QuerySelector("button[title='Edit']")!.Click(), Wait);
        Dialogs.WaitForAssertion(() => Assert.NotEmpty(Dialogs.FindAll(".mud-dialog input")), Wait);
        // The English text is changed before the switch. EditAndSave then types the Spanish text
        // into the same first input.
        Dialogs.Find(".mud-dialog input").Change("Extra Long Cycle");
        // The switch turns the text field to the Spanish text.
        Dialogs.Find(".mud-switch input").Change(false);
        Dialogs.WaitForAssertion(() => Assert.Contains("Spanish", Dialogs.Find(".mud-switch").TextContent), Wait);
        EditAndSave("Ciclo extra largo");
        // Both texts end up on one item: the English as its display and the Spanish in its spanish
        // attribute.
        Eventually(() => Assert.Equal(("Extra Long Cycle", "Ciclo extra largo"),
            (Items()[0], TestMode().Elements("ITEM").First().Attribute("spanish")!.Value)));
        lookups.WaitForAssertion(() => ItemEntry(lookups, "Extra Long Cycle").QuerySelector("button[title='Delete']")!.Click(), Wait);
        Eventually(() => Assert.Equal(["Standard", "Extended"], Items()));

        // The source is changed and then set back. Each save is checked in the file, and the
        // station ends with the path it started with.
        lookups.FindAll("button").Single(button => button.TextContent.Contains("Sources")).Click();
        Dialogs.WaitForAssertion(() => Assert.Contains("Test Mode Sources", Dialogs.Markup), Wait);
        Dialogs.Find("input").Change("Table::Recipes::Field::Mode2");
        Dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();
        Eventually(() => Assert.Equal("Table::Recipes::Field::Mode2", TestMode().Element("SOURCE")!.Attribute("path")!.Value));
        lookups.FindAll("button").Single(button => button.TextContent.Contains("Sources")).Click();
        Dialogs.WaitForAssertion(() => Assert.Contains("Test Mode Sources", Dialogs.Markup), Wait);
        Dialogs.Find("input").Change("Table::Recipes::Field::Mode");
        Dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();
        Eventually(() => Assert.Equal("Table::Recipes::Field::Mode", TestMode().Element("SOURCE")!.Attribute("path")!.Value));
    }

    /// <summary>
    /// Types the text into the open dialog's first field, then saves.
    /// </summary>
    private void EditAndSave(string text)
    {
        Dialogs.WaitForAssertion(() => Assert.NotEmpty(Dialogs.FindAll(".mud-dialog input")), Wait);
        Dialogs.Find(".mud-dialog input").Change(text);
        Dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();
        Dialogs.WaitForAssertion(() => Assert.Empty(Dialogs.FindAll(".mud-dialog")), Wait);
    }

    /// <summary>
    /// This reloads the file on every call, with no caching, so each check sees the station's
    /// latest save.
    /// </summary>
    private XElement Saved() => XDocument.Load(Path.Combine(Station.DataFolder, "IdLookups.xml")).Root!;

    private string[] Lists() => Saved().Elements("LOOKUPLIST").Select(list => list.Attribute("description")!.Value).ToArray();

    private XElement SavedList(string description) => Saved().Elements("LOOKUPLIST").Single(list => list.Attribute("description")!.Value == description);

    private XElement TestMode() => SavedList("Test Mode");

    /// <summary>
    /// This reads the display attribute of each item, by default from Test Mode.
    /// </summary>
    private string[] Items(string list = "Test Mode") => SavedList(list).Elements("ITEM").Select(item => item.Attribute("display")!.Value).ToArray();

    /// <summary>
    /// Gives the page the route of a list, as the router does when a list is clicked.
    /// </summary>
    private static void Open(IRenderedComponent<Lookups> lookups, Guid id, string list)
    {
        // Render with new parameters re-renders the same component instance, so its state carries
        // over.
        lookups.Render(parameters => parameters.Add(p => p.SelectedLookupDisplay, list).Add(p => p.Id, id.ToString()));
        // The route form Alarm+Codes is decoded to the shown title Alarm Codes for the comparison.
        lookups.WaitForAssertion(() => Assert.Equal(System.Web.HttpUtility.UrlDecode(list), lookups.Find(".mud-selected-item h6").TextContent), Wait);
    }

    private static IElement ListEntry(IRenderedComponent<Lookups> lookups, string description) =>
        lookups.FindAll(".mud-list-item").Single(item => item.QuerySelector("h6")?.TextContent == description);

    /// <summary>
    /// Items are told apart from lists by the #lookupItems container and an h5 title, where lists
    /// use h6.
    /// </summary>
    private static IElement ItemEntry(IRenderedComponent<Lookups> lookups, string display) =>
        lookups.FindAll("#lookupItems .mud-list-item").Single(item => item.QuerySelector("h5")?.TextContent == display);
}
