/*
 * bUnit tests render the Recipes, History, RecipeGroup and Tags pages against a station and drive
 * them as a user would. Context, Navigation, Dialogs, Wait, Eventually, AddStation and
 * StationsService all come from PageTest. Loads are asynchronous, so every check on the markup
 * waits with WaitForAssertion. Checks on what the station stored use Row, which reads the Recipes
 * table straight from the station rather than from the page. The private helpers find elements by
 * MudBlazor CSS classes and by visible text or labels. Those texts must therefore match the page
 * exactly.
 */
using System.Data;
using System.Xml.Linq;
using AngleSharp.Dom;
using Bunit;
using DataDash.IO.Helpers;
using LookupItem = DataDash.IO.Model.Engine.LookupItem;
using LookupList = DataDash.IO.Model.Engine.LookupList;
using DataDash.IO.Recipe;
using DataDash.Pages.History;
using DataDash.Pages.Recipes;
using DataDash.Pages.Recipes.Components;
using DataDash.Pages.Tags;
using Microsoft.AspNetCore.Components;
using StationStandIn;

namespace DataDash.Tests;

/// <summary>
/// The fixture passed in goes straight to PageTest, which holds the station these pages talk to.
/// </summary>
public class DataPageTests(StationFixture station) : PageTest(station)
{
    [Fact]
    public void RecipesLoadSaveCopyDeleteAndAskBeforeLeavingChanges()
    {
        // Every test adds its own station entry, whose Id goes into each route and page parameter.
        var stationData = AddStation();
        // The Model parameter stays URL-encoded, as it appears in the route the navigation sets.
        Navigation.NavigateTo($"/Recipes/{stationData.Id}/Recipe/Housing%20A100");
        var recipes = Context.Render<Recipes>(parameters => parameters
            .Add(p => p.Id, stationData.Id.ToString())
            .Add(p => p.Model, "Housing%20A100"));
        // The same recipe open in another tab, whose save button an edit here leaves alone.
        var otherTab = Context.Render<Recipes>(parameters => parameters
            .Add(p => p.Id, stationData.Id.ToString())
            .Add(p => p.Model, "Housing%20A100"));
        // Waiting for the stored 12.5 on the second tab makes sure it has fully loaded. Only then
        // does its disabled save button below show that an edit on the other tab leaves it
        // unchanged.
        otherTab.WaitForAssertion(() => Assert.Equal("12.5", Field(otherTab, "Target Pressure").GetAttribute("value")), Wait);

        recipes.WaitForAssertion(() =>
        {
            // The recipe names come back sorted by name, and the group headings in design order,
            // ending with General.
            Assert.Equal(["Cover C300", "Housing A100", "Housing B200", "Manifold D400"], RecipeNames(recipes));
            Assert.Equal(["Recipe Details", "Pressure Settings", "General"], recipes.FindAll("h3").Select(h => h.TextContent));
            Assert.Equal("12.5", Field(recipes, "Target Pressure").GetAttribute("value"));
        }, Wait);
        // A search moves the open recipe to the top, and the highlight goes with it.
        recipes.Find("input[placeholder='Search']").Input("pump");
        // The first list entry and the selected entry's title are compared as one tuple, so a
        // failure shows both at once.
        recipes.WaitForAssertion(() => Assert.Equal(("Housing A100", "Housing A100"),
            (RecipeNames(recipes).First(), recipes.Find(".mud-selected-item h6").TextContent)), Wait);

        // Change fires the input's change event, which is what marks this tab as edited.
        Field(recipes, "Target Pressure").Change("14");
        recipes.WaitForAssertion(() => Assert.False(SaveChanges(recipes).HasAttribute("disabled")), Wait);
        Assert.True(SaveChanges(otherTab).HasAttribute("disabled"));
        // The other tab, with nothing changed, opens another recipe without asking.
        ListItem(otherTab, "Cover C300").Click();
        // The new route encodes the space as '+', as every navigation URI checked in these tests
        // does.
        Eventually(() => Assert.EndsWith("/Recipe/Cover+C300", Navigation.Uri));
        SaveChanges(recipes).Click();
        // The text "14" reaches the station as the number 14.0 in the Pressure column.
        Eventually(() => Assert.Equal(14.0, Row(stationData, "Housing A100")!["Pressure"]));

        // The Copy and Delete buttons are found by their title attributes. The copy is named "Copy
        // Of " followed by the source recipe's name.
        ListItem(recipes, "Cover C300").QuerySelector("button[title='Copy']")!.Click();
        recipes.WaitForAssertion(() => Assert.Contains("Copy Of Cover C300", RecipeNames(recipes)), Wait);
        Assert.NotNull(Row(stationData, "Copy Of Cover C300"));
        ListItem(recipes, "Copy Of Cover C300").QuerySelector("button[title='Delete']")!.Click();
        recipes.WaitForAssertion(() => Assert.DoesNotContain("Copy Of Cover C300", RecipeNames(recipes)), Wait);
        // Deleting in the list also removes the row from the station, so Row finds nothing.
        Assert.Null(Row(stationData, "Copy Of Cover C300"));

        // The description is edited but not saved, so choosing another recipe must ask first.
        Field(recipes, "Description").Change("Not saved");
        ListItem(recipes, "Housing B200").Click();
        Dialogs.WaitForAssertion(() => Assert.Contains("Housing A100 has unsaved changes", Dialogs.Markup), Wait);
        Dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Abandon").Click();
        Eventually(() => Assert.EndsWith($"/Recipes/{stationData.Id}/Recipe/Housing+B200", Navigation.Uri));
        // Abandon moves on without saving, so the station keeps the description it had at the
        // start.
        Assert.Equal("Pump housing, short cycle", Row(stationData, "Housing A100")!["Description"]);
    }

    [Fact]
    public void HistoryRedirectsToTheFirstTableAndPagesThroughItsRowsWithLookupText()
    {
        var stationData = AddStation();
        Navigation.NavigateTo($"/History/{stationData.Id}");
        Context.Render<History>(parameters => parameters.Add(p => p.Id, stationData.Id.ToString()));
        var redirect = $"/History/{stationData.Id}/Table/Test+Results";
        Eventually(() => Assert.EndsWith(redirect, Navigation.Uri));

        // The page is rendered again with the table parameter the redirect named, as the router
        // would do.
        var history = Context.Render<History>(parameters => parameters
            .Add(p => p.Id, stationData.Id.ToString())
            .Add(p => p.SelectedTableDisplay, "Test+Results"));

        history.WaitForAssertion(() =>
        {
            Assert.Equal("Test Results", history.Find(".mud-selected-item").TextContent.Trim());
            // Rows 0 and 6 show the serial numbers in order and the result as lookup text rather
            // than a stored value.
            Assert.Equal(["SN10001", "Pass"], Cells(history, 0));
            Assert.Equal(["SN10007", "Fail"], Cells(history, 6));
        }, Wait);
        // The third pagination action moves one page on. The first row going from SN10001 to
        // SN10021 shows that pages hold 20 rows.
        history.FindAll(".mud-table-pagination-actions button")[2].Click();
        history.WaitForAssertion(() => Assert.Equal(["SN10021", "Fail"], Cells(history, 0)), Wait);
    }

    [Fact]
    public void RecipeFieldsShowAnUnsetValueAsEmpty()
    {
        // This local function hides the class's Field helper within this test. It makes a field
        // with an empty type whose display text is its name.
        RecipeGroupField Field(string name) => new(name, "", name);
        // The CascadingValue supplies the row the group reads its values from, with both values
        // null. Mode also gets a lookup list that holds only value 0.
        var group = Context.Render<CascadingValue<Dictionary<string, object>>>(parameters => parameters
            .Add(p => p.Value, new Dictionary<string, object> { ["Description"] = null!, ["Mode"] = null! })
            .AddChildContent<RecipeGroup>(content => content
                .Add(p => p.Group, new RecipeFieldGroup("General", [Field("Description"), Field("Mode")]))
                .Add(p => p.FieldLookups, new Dictionary<string, LookupList> { ["Mode"] = new() { Items = [new LookupItem { Value = 0, Display = "Standard" }] } })));

        Assert.Equal(2, group.FindAll(".mud-input-control").Count);
        // Both the plain field and the lookup field must render an empty input, not a placeholder
        // text.
        Assert.All(group.FindAll("input"), input => Assert.True(string.IsNullOrEmpty(input.GetAttribute("value"))));
    }

    [Fact]
    public void HistoryShowsLookupTextForAFieldThatTwoListsName()
    {
        // A copy of the data folder gets a second list whose SOURCE names the same TestResults
        // Result field, so two lists claim one field. Port 0 lets the system choose a free port,
        // which server.Port then reports.
        var folder = Path.Combine(Directory.CreateTempSubdirectory("datadash-lookups").FullName, "data");
        StationFixture.CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), folder);
        var lookups = XDocument.Load(Path.Combine(folder, "IdLookups.xml"));
        lookups.Root!.Add(new XElement("LOOKUPLIST", new XAttribute("description", "Result Copy"),
            new XElement("SOURCE", new XAttribute("path", "Table::TestResults::Field::Result"))));
        lookups.Save(Path.Combine(folder, "IdLookups.xml"));
        var server = new StationServer(0, folder);
        server.Start();
        try
        {
            // A fresh station entry is pointed at this server and upserted, so the page can find
            // it by its Id.
            var stationData = Station.NewStation();
            stationData.Port = (ushort)server.Port;
            StationsService.TryUpsert(stationData);

            var history = Context.Render<History>(parameters => parameters
                .Add(p => p.Id, stationData.Id.ToString())
                .Add(p => p.SelectedTableDisplay, "Test+Results"));

            // With two lists naming the field, the result must still show as lookup text.
            history.WaitForAssertion(() => Assert.Equal(["SN10001", "Pass"], Cells(history, 0)), Wait);
        }
        finally
        {
            // The server is stopped even when the assertion fails, so no listener outlives the
            // test.
            server.Stop();
        }
    }

    [Fact]
    public void TagsShowTheStationsTagsAndASearchReordersThem()
    {
        var stationData = AddStation();

        var tags = Context.Render<Tags>(parameters => parameters.Add(p => p.Id, stationData.Id.ToString()));

        // Five tag rows show up, with the group, alias and name in the first three cells.
        tags.WaitForAssertion(() => Assert.Equal(5, tags.FindAll("tbody tr").Count), Wait);
        Assert.Equal(["Status", "Station Message", "MessageCode"], tags.FindAll("tbody tr")[0].QuerySelectorAll("td").Take(3).Select(td => td.TextContent));
        // Typing "torque" in the first input moves the Torque tag to the top.
        tags.Find("input").Input("torque");
        tags.WaitForAssertion(() => Assert.Equal("Torque", tags.FindAll("tbody tr")[0].QuerySelectorAll("td")[2].TextContent), Wait);
    }

    private static IEnumerable<string> RecipeNames(IRenderedComponent<Recipes> recipes) =>
        recipes.FindAll(".mud-list-item h6").Select(h => h.TextContent);

    /// <summary>
    /// Single throws when no entry or more than one entry has that title, so a duplicate name fails
    /// the test here.
    /// </summary>
    private static IElement ListItem(IRenderedComponent<Recipes> recipes, string name) =>
        recipes.FindAll(".mud-list-item").Single(item => item.QuerySelector("h6")?.TextContent == name);

    /// <summary>
    /// Trailing '*' marks are trimmed from labels, so required fields are found by their plain
    /// label. The input inside the control is returned.
    /// </summary>
    private static IElement Field(IRenderedComponent<Recipes> recipes, string label) =>
        recipes.FindAll(".mud-input-control").Single(control => control.QuerySelector("label")?.TextContent.TrimEnd('*') == label).QuerySelector("input")!;

    private static IElement SaveChanges(IRenderedComponent<Recipes> recipes) =>
        recipes.FindAll("button").Single(button => button.TextContent.Trim() == "Save Changes");

    /// <summary>
    /// The serial number and the result of a row.
    /// </summary>
    private static string[] Cells(IRenderedComponent<History> history, int row) =>
        history.FindAll("tbody tr")[row].QuerySelectorAll("td").Where((_, index) => index is 0 or 2).Select(td => td.TextContent).ToArray();

    /// <summary>
    /// This blocks on .Result and reads the whole Recipes table from the station. It returns null
    /// when no row has that RecipeName.
    /// </summary>
    private static DataRow? Row(DataDash.IO.Model.StationData stationData, string recipe) =>
        StationDataHelper.GetDataAsync(stationData, "Recipes").Result!.Tables[0].Rows.Cast<DataRow>()
            .FirstOrDefault(row => (string)row["RecipeName"] == recipe);
}
