/*
 * Serves a routed page that shows a station's lookup lists and the items of the selected list, and
 * writes changes back. Setting Id finds the station, which starts a background fetch of its engine
 * data. When that data arrives, the lists are taken from it and the list named in the route is
 * selected, or the page redirects to the first list's route. Selecting a list sorts its items by
 * Value into Elements, and searching reorders them by fuzzy score. Dialogs for adding lists and
 * items and for viewing sources change the shared LookupLists objects in place, and SaveLookups
 * then writes the whole set to the station's IdLookups.xml.
 */
namespace DataDash.Pages.Lookups;

using DataDash.IO.Extensions;
using DataDash.IO.Helpers;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine;
using DataDash.IO.Model.Engine.Data;
using DataDash.IO.Services;
using DataDash.Pages.Lookups.Components;
using DataDash.Pages.Lookups.Components.Dialogs;
using FuzzySharp;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

/// <summary>
/// The second route carries the selected list's Description in URL-encoded form.
/// </summary>
[Route("/Lookups/{Id}")]
[Route("/Lookups/{Id}/List/{SelectedLookupDisplay}")]
public class Lookups : ComponentBase
{

    #region Services/Data stuff
    [Inject] private EngineDataService? EngineDataService { get; set; }
    [Inject] private StationsService? StationsService { get; set; }

    private StationData? _stationData;
    
    private StationData? StationData
    {
        get => _stationData;
        set
        {
            _stationData = value;
            // The fetch is started and not awaited, so EngineData is assigned later on a
            // thread-pool thread. For this reason, state changes further down the chain go through
            // InvokeAsync.
            Task.Run(async () =>
            {
                return EngineData = await EngineDataService.Get(_stationData);
            });
        }
    }

    private StationEngineData? _engineData;

    private StationEngineData? EngineData
    {
        get => _engineData;
        set
        {
            _engineData = value;
            
            if (_engineData != null)
            {
                // The page reads and edits this list object directly, so saves write back whatever
                // the child components and dialogs changed in it.
                LookupLists = _engineData?.IdLookups?.LookupLists;

                if (SelectedLookupDisplay != null)
                {
                    // The match is exact against the already decoded route text. If no list has
                    // that Description, SelectedLookup becomes null and the item column is empty.
                    SelectedLookup = LookupLists?.FirstOrDefault(list => list.Description == SelectedLookupDisplay);
                }
                else
                {
                    var x = LookupLists?.FirstOrDefault();
                    if (x is not null)
                    {
                       // Passing replace as true makes the redirect replace the current history
                       // entry. UrlEncode turns "Pump State" into "Pump+State", and the
                       // SelectedLookupDisplay setter decodes it back.
                       NavigationManager.NavigateTo("/Lookups/" + Id + "/List/" + System.Web.HttpUtility.UrlEncode(x.Description), false, true);
                    }
                }
            }
        }
    }

    #endregion

    #region Navigation stuff

    [Inject] private NavigationManager? NavigationManager { get; set; }

    private string? _id;

    [Parameter]
    public string? Id
    {
        get => _id;
        set
        {
            _id = value;
            // The station's Id is compared in its string form with the raw route segment.
            StationData = StationsService?.Stations.FirstOrDefault(station => station.Id.ToString() == Id);
        }
    }

    private string? _selectedLookupDisplay;

    [Parameter]
    public string? SelectedLookupDisplay
    { 
        get => _selectedLookupDisplay;
        set
        {
            _selectedLookupDisplay = System.Web.HttpUtility.UrlDecode(value);
        } 
    }

    #endregion

    #region Rendering

    private List<LookupList>? LookupLists { get; set; }

    private string? SearchTerm { get; set; }
    
    private LookupList? _selectedLookup;

    private LookupList? SelectedLookup
    {
        get => _selectedLookup;
        set
        {
            _selectedLookup = value;
            // This is a deferred LINQ query over the same Items collection, so items inserted
            // later appear, in sorted position, on the next enumeration.
            Elements = _selectedLookup?.Items?.OrderBy(item => item.Value);
            // InvokeAsync is used because this setter can be reached from the background fetch.
            InvokeAsync(StateHasChanged);
        }
    }

    private IOrderedEnumerable<LookupItem>? Elements { get; set; }

    /// <summary>
    /// The sequence numbers are fixed literals so the renderer can match frames across renders. Any
    /// edit must keep each number unique and constant.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(2);
            grid.AddAttribute(3, "md", 12);
            grid.AddAttribute(4, "lg", 4);
            grid.AddAttribute(5, "ChildContent", (RenderFragment)(listColumn =>
            {
                listColumn.OpenComponent<MudStack>(6);
                listColumn.AddAttribute(7, "Row", true);
                listColumn.AddAttribute(8, "AlignItems", AlignItems.Center);
                listColumn.AddAttribute(9, "Justify", Justify.SpaceBetween);
                listColumn.AddAttribute(10, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(11);
                    header.AddAttribute(12, "Typo", Typo.h3);
                    header.AddAttribute(13, "Class", "pb-2");
                    header.AddAttribute(14, "ChildContent", (RenderFragment)(title =>
                    {
                        title.AddMarkupContent(15, "Lookup Lists");
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudIconButton>(16);
                    header.AddAttribute(17, "Size", Size.Large);
                    header.AddAttribute(18, "Title", "Add");
                    header.AddAttribute(19, "Icon", Icons.Material.TwoTone.Add);
                    header.AddAttribute(20, "Color", Color.Primary);
                    header.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddList));
                    header.CloseComponent();
                }));
                listColumn.CloseComponent();

                listColumn.OpenComponent<LookupsList>(22);
                listColumn.AddAttribute(23, "Id", Id);
                listColumn.AddAttribute(24, "LookupLists", LookupLists);
                listColumn.AddAttribute(25, "SelectedLookupDisplay", SelectedLookupDisplay);
                // Both child components receive this same callback, so an edit made in either one
                // saves all lists.
                listColumn.AddAttribute(26, "SaveLookups", (Action)SaveLookups);
                listColumn.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(27);
            grid.AddAttribute(28, "md", 12);
            grid.AddAttribute(29, "lg", 8);
            grid.AddAttribute(30, "Class", "pr-4");
            grid.AddAttribute(31, "ChildContent", (RenderFragment)(itemColumn =>
            {
                itemColumn.OpenComponent<MudStack>(32);
                itemColumn.AddAttribute(33, "Row", true);
                itemColumn.AddAttribute(34, "ChildContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudTextField<string>>(35);
                    // After typing pauses for 200 ms, OnSearch reranks Elements. Meanwhile
                    // ValueChanged at 188 only stores the raw text.
                    toolbar.AddAttribute(36, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, OnSearch));
                    toolbar.AddAttribute(37, "DebounceInterval", 200d);
                    toolbar.AddAttribute(38, "Placeholder", "Search");
                    toolbar.AddAttribute(39, "Adornment", Adornment.Start);
                    toolbar.AddAttribute(40, "AdornmentIcon", Icons.Material.Filled.Search);
                    toolbar.AddAttribute(41, "IconSize", Size.Medium);
                    toolbar.AddAttribute(42, "Class", "mt-0");
                    toolbar.AddAttribute(43, "Value", SearchTerm);
                    toolbar.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => SearchTerm = value)));
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudButton>(45);
                    toolbar.AddAttribute(46, "StartIcon", Icons.Material.TwoTone.Source);
                    toolbar.AddAttribute(47, "Color", Color.Primary);
                    toolbar.AddAttribute(48, "Variant", Variant.Outlined);
                    toolbar.AddAttribute(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSourceDialog));
                    toolbar.AddAttribute(50, "ChildContent", (RenderFragment)(label =>
                    {
                        // If there are zero sources, the label reads "No Sources"; with three, it
                        // reads "3 Sources". With no list selected, Count is null, which is not 0,
                        // so the label shows just " Sources".
                        label.AddContent(51, $"{(SelectedLookup?.SourceList?.Count == 0 ? "No" : (object?)SelectedLookup?.SourceList?.Count)} Sources");
                    }));
                    toolbar.CloseComponent();
                }));
                itemColumn.CloseComponent();

                itemColumn.OpenComponent<LookupItemList>(52);
                itemColumn.AddAttribute(53, "SaveLookups", (Action)SaveLookups);
                itemColumn.AddAttribute(54, "Elements", Elements);
                itemColumn.AddAttribute(55, "SelectedLookup", SelectedLookup);
                itemColumn.AddAttribute(56, "SearchTerm", SearchTerm);
                itemColumn.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        // This floating button adds an item to the selected list. The header button at 150 adds a
        // whole new list.
        builder.OpenComponent<MudFab>(57);
        builder.AddAttribute(58, "StartIcon", Icons.Material.TwoTone.Add);
        builder.AddAttribute(59, "Color", Color.Primary);
        builder.AddAttribute(60, "Title", "Add");
        builder.AddAttribute(61, "Style", "position:fixed;right: 10px;bottom: 10px");
        builder.AddAttribute(62, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddLookupItem));
        builder.CloseComponent();
    }

    #endregion

    #region Component stuff

    [Inject] private IDialogService? DialogService { get; set; }
    [Inject] private ISnackbar? Snackbar { get; set; }
    
    private async Task OnSearch(string searchTerm)
    {
        // The term is lower-cased once, for the item list and for the ranking below.
        SearchTerm = searchTerm.ToLower();
        
        // The check uses the original argument, so whitespace-only input restores the plain Value
        // order.
        if (string.IsNullOrWhiteSpace(searchTerm))
        {
            Elements = Elements?.OrderBy(item => item.Value);
        }
        else
        {
            // The score is the better of two partial matches, on lower-cased Display and on
            // invariant-formatted Value. For example, the term "12" scores 100 against Value 12
            // even if its Display does not contain "12". LINQ sorting is stable, so items with
            // equal scores keep their previous relative order.
            Elements = Elements?.OrderByDescending(item =>
                Math.Max(
                    Fuzz.PartialRatio(SearchTerm, item.Display.ToLower()),
                    Fuzz.PartialRatio(SearchTerm, item.Value.ToString(System.Globalization.CultureInfo.InvariantCulture))
                )
            );
        }
        
        await InvokeAsync(StateHasChanged);
    }
    
    private async Task OpenSourceDialog()
    {
        if (SelectedLookup is not null)
        {
            var sources = SelectedLookup.SourceList;
            // If there are no sources, the button does nothing. No dialog opens.
            if (sources.Count > 0)
            {
                var options = new DialogOptions { CloseOnEscapeKey = true, NoHeader = true };
                // The dialog receives the lookup's own SourceList object, so any changes it makes
                // are already in the data that SaveLookups writes.
                var parameters = new DialogParameters
                {
                    ["Sources"] = sources
                };

                var dialog = await DialogService?.ShowAsync<SourcesDialog>(SelectedLookup.Description + " Sources", parameters, options)!;
                var result = await dialog.Result;
                // Closing the dialog without cancelling triggers a save, and no other check is
                // made.
                if (!result.Canceled)
                {
                    SaveLookups();
                }
            }
        }
    }
    
    /// <summary>
    /// The method is async void so it can be passed as a plain Action. Because of this, callers
    /// cannot await it or catch its errors, which is why failures are reported here through the
    /// snackbar.
    /// </summary>
    private async void SaveLookups()
    {
        try
        {
            // The entire LookupLists collection is wrapped in a root item and written as one file,
            // not just the list that changed.
            var result = await StationFileHelper.PutFile(StationData, "IdLookups.xml", new IdLookupsRootItem
            {
                LookupLists = this.LookupLists
            });

            if (result)
            {
                Snackbar.Add("IdLookups Saved!", Severity.Success);
            }
            else
            {
                Snackbar.Add("Error saving IdLookups", Severity.Error);
            }

            await InvokeAsync(StateHasChanged);
        }
        catch (Exception e)
        {
            Snackbar.Add("Exception saving IdLookups " + e.Message, Severity.Error);
        }
    }

    private async Task AddList()
    {
        // The list starts with empty Items and SourceList, so later item additions and the Sources
        // label do not meet null collections.
        var list = new LookupList { Items = new(), SourceList = new() };
        
        var options = new DialogOptions()
        {
          CloseOnEscapeKey = true
        };
        
        var parameters = new DialogParameters
        {
            ["LookupList"] = list
        };

        // The edit dialog fills in the Description on this same object. That is why the check
        // below reads list.Description after the dialog closes.
        var dialog = await DialogService?.ShowAsync<LookupListEditDialog>("Edit Name", parameters, options)!;
        var result = await dialog.Result;
        
        // A cancelled dialog, an empty Description or lists not loaded yet drop the new list
        // without saving, so the stored lists are not overwritten.
        if (!result.Canceled && !string.IsNullOrEmpty(list.Description) && LookupLists != null)
        {
            // Inserting at index 0 puts the new list at the top of the left-hand list.
            LookupLists?.Insert(0, list);
            SaveLookups();
        }
    }
    
    private async Task AddLookupItem()
    {
        if (SelectedLookup is not null)
        {
            // The new Value is one below the current minimum, so it cannot collide with existing
            // values and sorts first. For example, with values 3 and 5 the new item gets 2 and the
            // display "New Item 2"; an empty list starts at 0.
            var value = SelectedLookup.Items.Count > 0 ? SelectedLookup.Items.Min(item => item.Value) - 1 : 0d;
            
            // Each new item defaults to black text on a white background. The edit dialog may
            // change these colours before the item is inserted.
            var lookup = new LookupItem { Value = value, Display = $"New Item {value}", Color = "#000000".GetRgba8FromHex(), Background = "#FFFFFF".GetRgba8FromHex() };
        
            var parameters = new DialogParameters
            {
                ["Item"] = lookup
            };
            var options = new DialogOptions()
            {
                CloseOnEscapeKey = true
            };

            var dialog = await DialogService?.ShowAsync<LookupEditDialog>("Edit Lookup Item", parameters, options)!;
            var result = await dialog.Result;
        
            if (!result.Canceled)
            {
                // The item is added to Items, the collection the Elements query reads, so the next
                // render shows it without rebuilding Elements.
                SelectedLookup.Items.Insert(0, lookup);
                SaveLookups();
            }
        }
    }
    #endregion
}
