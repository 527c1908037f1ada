using System;
using DataDash.IO.Helpers;
using DataDash.IO.Model;
using DataDash.IO.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace DataDash.Pages.Stations.Components;

public partial class StationDialog : ComponentBase
{
    /// <summary>
    /// SVG markup shown as the address and port adornment while a reachability check is running.
    /// </summary>
    private const string ConnectingIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M22.59,10.39L24,8.98C20.93,5.9,16.69,4,12,4C7.31,4,3.07,5.9,0,8.98L12,21l1.41-1.42L2.93,9.08C5.45,7.16,8.59,6,12,6 C16.13,6,19.88,7.68,22.59,10.39z\"/><path d=\"M23,18.59l-2.56-2.56C20.79,15.44,21,14.75,21,14c0-2.24-1.76-4-4-4s-4,1.76-4,4c0,2.24,1.76,4,4,4 c0.75,0,1.44-0.21,2.03-0.56L21.59,20L23,18.59z M15,14c0-1.12,0.88-2,2-2s2,0.88,2,2c0,1.12-0.88,2-2,2S15,15.12,15,14z\"/><path d=\"M22.59,10.39C19.88,7.68,16.13,6,12,6C8.59,6,5.45,7.16,2.93,9.08l2.26,2.26l8.24,8.24l0.46-0.46 C12.15,18.09,11,16.21,11,14c0-1.62,0.62-3.13,1.75-4.25S15.38,8,17,8c2.21,0,4.09,1.15,5.13,2.89l0.49-0.49l-0.02-0.02 L22.59,10.39z\" opacity=\".3\"/></g></g>";

    private const string StationIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 6h16v10H4z\" opacity=\".3\"/><path d=\"M20 18c1.1 0 1.99-.9 1.99-2L22 6c0-1.1-.9-2-2-2H4c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2H0v2h24v-2h-4zM4 6h16v10H4V6z\"/>";

    private StationData _stationData;
    private StationData _toEditData;

    [Inject] private ISnackbar Snackbar { get; set; }
    [Inject] private StationsService StationsService { get; set; }

    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public StationData StationData
    {
        get => _stationData;
        set
        {
            _stationData = value;
            // Form fields bind to this copy, so Cancel leaves the caller's StationData unchanged.
            // Values are copied back only in SaveStation.
            _toEditData = StationData.From(value);
            // Each new station passed in is probed straight away, so the Save button reflects that
            // station's reachability.
            HandleConnectionInformation();
        }
    }

    private bool Online { get; set; }

    private string ConnectionIcon { get; set; }

    private Color ConnectionColor { get; set; }

    private void Cancel()
    {
        MudDialog?.Cancel();
        Snackbar.Add("Station operation cancelled.", Severity.Error);
    }

    private void SaveStation()
    {
        // Edited values are written onto the caller's object before the upsert, so the caller sees
        // them even if the upsert throws.
        StationData.Name      = _toEditData.Name;
        StationData.Address   = _toEditData.Address;
        StationData.Port      = _toEditData.Port;
        StationData.LineName  = _toEditData.LineName;
        StationData.Kind      = _toEditData.Kind;

        try
        {
            // A true result means the station was added and false means it was updated. The dialog
            // closes only when no exception is thrown.
            var added = StationsService.TryUpsert(StationData);
            MudDialog?.Close();
            Snackbar.Add($"Station {(added ? "Added" : "Updated")}!", Severity.Success);
        }
        catch (Exception ex)
        {
            Snackbar.Add("Unable to update Station!", Severity.Error);
        }
        
    }

    /// <summary>
    /// Also runs 1.5 s after typing stops in Address or Port. The warning icon stays up until the
    /// probe returns.
    /// </summary>
    private async void HandleConnectionInformation()
    {
        ConnectionIcon  = ConnectingIcon;
        ConnectionColor = Color.Warning;

        var online = await StationStatusHelper.GetStatusAsync(_toEditData);
        // Any non-null status counts as reachable. Save stays disabled while Online is false.
        Online = online != null;

        ConnectionIcon  = Online ? Icons.Material.Filled.Wifi : Icons.Material.Filled.WifiOff;
        ConnectionColor = Online ? Color.Success : Color.Error;
        
        // The result arrives after an await, outside a UI event, so the component must be told to
        // re-render.
        StateHasChanged();
    }
}
