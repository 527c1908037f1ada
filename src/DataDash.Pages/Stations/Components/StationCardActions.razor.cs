/*
 * Drives the action buttons for one station card. The first StationData assignment subscribes to
 * status updates, where a non-null update means Online and each update triggers a rerender.
 * Dispose ends that subscription. Removal reports its result in a snackbar, and editing opens
 * StationDialog with the current station.
 */
using System;
using DataDash.IO.Helpers;
using DataDash.IO.Model;
using DataDash.IO.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace DataDash.Pages.Stations.Components;

    /// <summary>
    /// Card actions for a station.
    /// </summary>
    public partial class StationCardActions : IDisposable
    {
        /// <summary>
        /// Set only once, so later StationData values keep the subscription made for the first
        /// station.
        /// </summary>
        private IDisposable _observer = null;
    
        private StationData _stationData;
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private StationsService StationsService { get; set; }
        [Parameter] public StationData StationData
        {
            get => _stationData;
            set
            {
                _stationData = value;
                if(_observer is null)
                    _observer = StationStatusHelper.Subscribe(value, val =>
                    {
                        Online = val is not null;
                        // InvokeAsync runs StateHasChanged on the component's dispatcher.
                        InvokeAsync(StateHasChanged);
                    });
            }
        }
        private bool Online { get; set; }

        public void Dispose() => _observer.Dispose();
        private void RemoveStation()
        {
            var result = StationsService.TryRemove(StationData);
            // For example, a false result shows "Station failed to remove." as an error.
            Snackbar.Add($"Station {(result ? "removed" : "failed to remove")}.",
                result ? Severity.Success : Severity.Error);
        }

        private async void EditStation()
        {
            var options = new DialogOptions { CloseOnEscapeKey = true };
            var parameters = new DialogParameters { ["StationData"] = StationData };

            var dialog = await DialogService.ShowAsync<StationDialog>("Edit Station", parameters, options);
            var result = await dialog.Result;
        }
    }
