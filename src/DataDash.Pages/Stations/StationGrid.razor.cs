/*
 * Shows every station from StationsService as cards, grouped under one heading per line name. The
 * groups are built into GroupedStations when the component initializes and again whenever the
 * service raises RefreshRequested, and BuildRenderTree only reads that dictionary. The service
 * setter attaches the handler and Dispose detaches it, so the component stops rebuilding once it
 * is removed.
 */
using DataDash.IO.Model;
using DataDash.IO.Services;
using DataDash.Pages.Stations.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Globalization;

namespace DataDash.Pages.Stations;

public class StationGrid : ComponentBase, IDisposable
{
    private StationsService _stationsService;
    
    [Inject]
    private StationsService StationsService
    {
        get => _stationsService;
        set
        {
            _stationsService = value;
            // Subscribed each time the service is injected; Dispose unsubscribes.
            _stationsService.RefreshRequested += RefreshGroupings;
        }
    }

    public void Dispose() => _stationsService.RefreshRequested -= RefreshGroupings;

    private Dictionary<string, StationData[]> GroupedStations { get; set; } = new();

    protected override Task OnInitializedAsync()
    {
        RefreshGroupings();
        
        return base.OnInitializedAsync();
    }

    private void RefreshGroupings()
    {
        // Keys are trimmed, title-cased line names, and a missing name is grouped as "Default".
        // For example, " north line " and "North Line" both land in "North Line". Groups are
        // ordered by key before the dictionary is built.
        GroupedStations = StationsService.Stations
            .GroupBy(station => CultureInfo.CurrentCulture.TextInfo.ToTitleCase((station.LineName?.Trim()) ?? "Default"))
            .OrderBy(lineGroup => lineGroup.Key)
            .ToDictionary(group => group.Key ?? "Default", group => group.ToArray());
        
        // InvokeAsync runs the re-render through the component's dispatcher, because this method
        // also runs as the RefreshRequested handler.
        InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Class", "d-flex flex-column flex-grow-1 overflow-x-auto pa-4");
        builder.AddAttribute(2, "Style", "height: 100vh");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
        {
            foreach (var group in GroupedStations)
            {
                stack.OpenComponent<MudText>(4);
                stack.AddAttribute(5, "Typo", Typo.h4);
                stack.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, group.Key)));
                stack.CloseComponent();

                stack.OpenComponent<MudGrid>(9);
                stack.AddAttribute(10, "ChildContent", (RenderFragment)(grid =>
                {
                    foreach (var station in group.Value)
                    {
                        grid.OpenComponent<MudItem>(11);
                        // On MudBlazor's 12-column grid these spans give three cards per row at xl
                        // and lg, two at md and one at sm.
                        grid.AddAttribute(12, "xl", 4);
                        grid.AddAttribute(13, "lg", 4);
                        grid.AddAttribute(14, "md", 6);
                        grid.AddAttribute(15, "sm", 12);
                        grid.AddAttribute(16, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<StationCard>(17);
                            item.AddAttribute(18, "StationData", station);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }
                }));
                stack.CloseComponent();

                // A divider follows every group, including the last one.
                stack.OpenComponent<MudDivider>(20);
                stack.AddAttribute(21, "Class", "mt-2");
                stack.AddAttribute(22, "DividerType", DividerType.Middle);
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
