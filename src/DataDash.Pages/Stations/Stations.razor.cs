/*
 * Acts as the /Stations page. It shows the grouped station grid when the service holds at least
 * one station and a placeholder otherwise, plus a fixed floating button that opens the add-station
 * dialog. The page re-renders on the service's RefreshRequested, so the choice between grid and
 * placeholder follows changes to the list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DataDash.IO.Services;
using DataDash.Pages.Stations.Components;
using DataDash.IO.Model;

namespace DataDash.Pages.Stations;

[Route("/Stations")]
public class Stations : ComponentBase, IDisposable
{
    private StationsService _stationsService;
    /// <summary>
    /// Keeps the exact delegate subscribed in the service setter so that Dispose can remove that
    /// same handler.
    /// </summary>
    private Action _refresh;
    
    [Inject]
    private IDialogService DialogService { get; set; }
    
    [Inject]
    private StationsService StationsService
    {
        get => _stationsService;
        set
        {
            _stationsService = value;
            // Re-renders this page when the service asks for a refresh, so it can switch between
            // the grid and the empty-list placeholder. Dispose removes the handler again.
            _stationsService.RefreshRequested += _refresh = () =>
            {
                InvokeAsync(StateHasChanged);
            };
        }
    }

    public void Dispose() => _stationsService.RefreshRequested -= _refresh;

    private async void AddStation()
    {
        // The dialog starts from a blank StationData whose kind is Other.
        var parameters = new DialogParameters
        {
            ["StationData"] = new StationData("", "", 19336, "", StationKind.Other)
        };
        
        var options = new DialogOptions()
        {
            CloseOnEscapeKey = true
        };
        
        var dialog = await DialogService.ShowAsync<StationDialog>("Add Station", parameters, options);
        // The dialog result is awaited and then discarded, and the page itself does not act on it.
        var _ = await dialog.Result;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null list gives a null Count, which fails the comparison, so the placeholder is shown.
        if (StationsService.Stations?.Count > 0)
        {
            builder.OpenComponent<StationGrid>(0);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<EmptyStationList>(1);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudFab>(2);
        builder.AddAttribute(3, "StartIcon", Icons.Material.TwoTone.Add);
        builder.AddAttribute(4, "Color", Color.Primary);
        builder.AddAttribute(5, "Style", "position:fixed;right: 10px;bottom: 10px");
        builder.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddStation));
        builder.CloseComponent();
    }
}
