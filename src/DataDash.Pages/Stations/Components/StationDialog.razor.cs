/*
 * Edits a station in a dialog and shows whether its address and port can be reached. Setting the
 * StationData parameter keeps the passed object, makes a working copy with StationData.From and
 * starts a reachability check on that copy, which sets the connection icon and color. Edits go to
 * the copy, so the original changes only on save. Saving copies the edited fields back, upserts
 * the original through StationsService and closes the dialog. Cancel closes the dialog, and a
 * snackbar reports each outcome.
 */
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
    /// Icon shown as the address and port adornment while a reachability check is running.
    /// </summary>
    private const string ConnectingIcon = Icons.Material.TwoTone.WifiFind;

    private const string StationIcon = Icons.Material.TwoTone.Computer;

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
            // Each assignment replaces the working copy, so edits not yet saved are dropped.
            _toEditData = StationData.From(value);
            // Not awaited: the setter returns while the check is still running.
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
        // Only these five fields are copied back, and other fields of the original keep their
        // values.
        StationData.Name      = _toEditData.Name;
        StationData.Address   = _toEditData.Address;
        StationData.Port      = _toEditData.Port;
        StationData.LineName  = _toEditData.LineName;
        StationData.Kind      = _toEditData.Kind;

        try
        {
            // The returned flag picks the message: true gives "Station Added!", false gives
            // "Station Updated!". If this throws, the dialog stays open and the fields copied
            // above stay on the original.
            var added = StationsService.TryUpsert(StationData);
            MudDialog?.Close();
            Snackbar.Add($"Station {(added ? "Added" : "Updated")}!", Severity.Success);
        }
        catch (Exception)
        {
            Snackbar.Add("Unable to update Station!", Severity.Error);
        }
        
    }

    private async void HandleConnectionInformation()
    {
        ConnectionIcon  = ConnectingIcon;
        ConnectionColor = Color.Warning;

        // A null result counts as offline, and any other result counts as online.
        var online = await StationStatusHelper.GetStatusAsync(_toEditData);
        Online = online != null;

        ConnectionIcon  = Online ? Icons.Material.Filled.Wifi : Icons.Material.Filled.WifiOff;
        ConnectionColor = Online ? Color.Success : Color.Error;
        
        // Needed because this runs from the parameter setter, not from a UI event that would
        // re-render by itself.
        StateHasChanged();
    }
}
