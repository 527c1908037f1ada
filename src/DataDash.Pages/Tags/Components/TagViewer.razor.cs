/*
 * Lists a station's tags in a virtualized, searchable table and keeps their values current.
 * Setting StationEngineData subscribes once, through StationTagUpdateHelper, to updates for the
 * engine's tag groups. Each batch goes to OnNext, which merges it into the Elements set on the
 * renderer and re-renders. Typing in the toolbar search box calls OnSearch after a 200 ms pause;
 * OnSearch reorders the set by fuzzy match and hands the lowered term to every row for display.
 * Dispose ends the subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using FuzzySharp;
using MudBlazor;
using DataDash.IO.Helpers;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine.Data;

namespace DataDash.Pages.Tags.Components;

public class TagViewer : ComponentBase, IDisposable
{
    /// <summary>
    /// Subscription handle for tag updates. It is created on the first non-null StationEngineData
    /// and disposed with the component.
    /// </summary>
    private IDisposable _observer;
    private StationEngineData _stationEngineData;

    /// <summary>
    /// Holds one entry per tag as TagValue equality defines it. Updates change the held entries
    /// instead of adding copies.
    /// </summary>
    private HashSet<TagValue> Elements { get; set; } = new();
    
    private MudBlazor.MudTable<TagValue> _tableRef;
    
    public string SearchTerm { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; }
    
    [Parameter]
    public StationData StationData { get; set; }

    [Parameter]
    public StationEngineData StationEngineData
    {
        get => _stationEngineData;
        set
        {
            _stationEngineData = value;

            if (_stationEngineData is not null)
            {
                // Later assignments keep the first subscription, so the StationData and tag groups
                // in effect at that moment decide what is observed.
                if (_observer is null)
                {
                    _observer = StationTagUpdateHelper.Subscribe(StationData, _stationEngineData.TagGroups, OnNext);
                }

                InvokeAsync(StateHasChanged);
            }
        }
    }

    private async Task OnSearch(string searchTerm)
    {
        // Calls the JavaScript function scrollMudTableToRow with row 0, so the table jumps back to
        // its first row before the order changes.
        await JS.InvokeVoidAsync("scrollMudTableToRow", 0);
        
        SearchTerm = searchTerm.ToLower();

        if (string.IsNullOrWhiteSpace(searchTerm))
        {
            Elements = Elements
                .OrderBy(tagValue => tagValue.Name)
                .ToHashSet();
        }
        else
        {
            // Each tag is ranked by the best of three FuzzySharp partial-ratio scores (0 to 100)
            // against its lowered name, value and alias, and a missing value or alias is compared
            // as "n/a". For scores of 40, 90 and 55 the sort key is 90, so that tag sorts ahead of
            // tags whose best match is weaker.
            Elements = Elements
                .OrderByDescending(tagValue => Math.Max(Fuzz.PartialRatio(SearchTerm, tagValue.Name.ToLower()), Math.Max(Fuzz.PartialRatio(SearchTerm, tagValue.Value?.ToLower() ?? "n/a"), Fuzz.PartialRatio(SearchTerm, tagValue.Alias?.ToLower() ?? "n/a"))))
                .ToHashSet();
        }
        
        InvokeAsync(StateHasChanged);
    }

    private void OnNext(IEnumerable<TagValue> next)
    {
        // An array is used as is, and any other sequence is enumerated once into an array. An
        // empty batch schedules nothing.
        var tagValues = (next as TagValue[]) ?? next.ToArray();
        
        if (!tagValues.Any())
        {
            return;
        }
        
        // Updates arrive from the subscription callback, so the set is changed and rendered on
        // the renderer, where the table and OnSearch enumerate it.
        InvokeAsync(() =>
        {
            foreach (var value in tagValues)
            {
                if (Elements.TryGetValue(value, out var existing))
                {
                    // Only the value is copied onto the entry already in the set, so the set keeps
                    // its original object and only that entry's Value changes.
                    existing.Value = value.Value;
                }
                else
                {
                    Elements.Add(value);
                }
            }
        
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        _observer?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<TagValue>>(0);
        builder.AddAttribute(2, "Items", Elements);
        builder.AddAttribute(3, "Dense", true);
        builder.AddAttribute(4, "FixedHeader", true);
        builder.AddAttribute(5, "Height", "90vh");
        builder.AddAttribute(6, "Breakpoint", Breakpoint.Sm);
        builder.AddAttribute(7, "Virtualize", true);
        builder.AddAttribute(8, "ToolBarContent", (RenderFragment)(toolBar =>
        {
            toolBar.OpenComponent<MudText>(9);
            toolBar.AddAttribute(10, "Typo", Typo.h6);
            toolBar.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, "Station Tags")));
            toolBar.CloseComponent();

            toolBar.OpenComponent<MudSpacer>(14);
            toolBar.CloseComponent();

            toolBar.OpenComponent<MudTextField<string>>(16);
            toolBar.AddAttribute(17, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, OnSearch));
            toolBar.AddAttribute(18, "DebounceInterval", 200d);
            toolBar.AddAttribute(19, "Placeholder", "Search");
            toolBar.AddAttribute(20, "Adornment", Adornment.Start);
            toolBar.AddAttribute(21, "AdornmentIcon", Icons.Material.Filled.Search);
            toolBar.AddAttribute(22, "IconSize", Size.Medium);
            toolBar.AddAttribute(23, "Class", "mt-0");
            toolBar.AddAttribute(24, "Value", SearchTerm);
            toolBar.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                SearchTerm = value;
            }));
            toolBar.CloseComponent();
        }));
        builder.AddAttribute(26, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(27);
            header.AddAttribute(28, "ChildContent", (RenderFragment)(cell => cell.AddContent(29, "Group")));
            header.CloseComponent();

            header.OpenComponent<MudTh>(31);
            header.AddAttribute(32, "ChildContent", (RenderFragment)(cell => cell.AddContent(33, "Alias")));
            header.CloseComponent();

            header.OpenComponent<MudTh>(35);
            header.AddAttribute(36, "ChildContent", (RenderFragment)(cell => cell.AddContent(37, "Name")));
            header.CloseComponent();

            header.OpenComponent<MudTh>(39);
            header.AddAttribute(40, "ChildContent", (RenderFragment)(cell => cell.AddContent(41, "Value")));
            header.CloseComponent();
        }));
        builder.AddAttribute(42, "RowTemplate", (RenderFragment<TagValue>)(context => row =>
        {
            row.OpenComponent<TagDisplayItem>(43);
            row.AddAttribute(44, "Value", context);
            // Rows receive the lowered search term, so each re-render passes the current term to
            // TagDisplayItem.
            row.AddAttribute(45, "SearchTerm", SearchTerm);
            row.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(46, table => _tableRef = (MudTable<TagValue>)table);
        builder.CloseComponent();
    }
}
