/*
 * Shows live images of one station in the page through the JS function "setImage", keyed by the
 * station id. Setting the StationData parameter starts background tasks. These tasks write the
 * BitmapQuality environment value from settings, show the last cached image and subscribe to image
 * frames and to status text. When the station changes, the old subscriptions are disposed and
 * cleared first, so new ones are made. Status text sets Online. A change from online to offline
 * clears the cached image and sends an empty buffer to setImage. Dispose ends both subscriptions.
 */
using System;
using System.Threading.Tasks;
using DataDash.IO.Helpers;
using DataDash.IO.Model;
using DataDash.IO.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace DataDash.Pages.Stations.Components;

public partial class StationLiveImage : ComponentBase, IDisposable
{
    /// <summary>
    /// Online is true when the status text contains this string anywhere, not only when it matches
    /// exactly.
    /// </summary>
    private const string RunningStatus = "System Connection Status:1";

    private const string UnavailableIcon = MudBlazor.Icons.Material.Outlined.HideImage;

    /// <summary>
    /// Set by the first frame, so only that frame triggers a re-render, and later frames only call
    /// setImage.
    /// </summary>
    private bool _hasImageShown = false;

    private IDisposable _observer;
    private IDisposable _onlineObserver;

    private StationData _stationData;

    private bool _online;

    [Inject] private IJSRuntime         JS              { get; set; }
    [Inject] private SettingsService    SettingsService { get; set; }
    
    [Parameter]
    public StationData StationData
    {
        get => _stationData;
        set
        {
            // Another station drops the subscriptions of the one shown before.
            if (!Equals(_stationData, value))
            {
                Dispose();
                // Clearing the fields lets the ??= assignments below subscribe again for the new
                // station.
                _observer = _onlineObserver = null;
            }

            _stationData = value;
            
            // Not awaited, so the setter returns without waiting for the quality value to be
            // written.
            Task.Run(() => StationTagHelper.SetEnvironmentValueAsync(_stationData, "BitmapQuality", SettingsService.Settings.ScreenshotQuality));

            Task.Run(async () =>
            {
                var lastCachedBytes = StationImageHelper.LastCachedImage(value);

                // An empty array means no image is cached, so nothing is drawn until a frame
                // arrives.
                if (lastCachedBytes.Length > 0)
                {
                    SetImageAsync(value.Id.ToString(), lastCachedBytes);
                }

                // The ??= keeps a single image subscription even if the same station is set again.
                // Frames are tagged with the current _stationData id.
                _observer ??= await StationImageHelper.Subscribe(
                    value,
                    async (bytes) =>
                    {
                        if (bytes is { Length: > 0 })
                        {
                            await SetImageAsync(_stationData.Id.ToString(), bytes);
                        }
                    });
            });
            
            // A null status value counts as offline.
            Task.Run(() => _onlineObserver ??= StationStatusHelper.Subscribe(
                value,
                (val) => Online = val?.Contains(RunningStatus) ?? false));
        }
    }

    private bool Online
    {
        get => _online;
        set
        {
            // An unchanged value returns early, so repeated status updates cause no re-render.
            if (_online == value)
            {
                return;
            }

            // Only the change from online to offline clears the image, and going online leaves it
            // as it is.
            if (_online && !value)
            {
                StationImageHelper.Clear(StationData);
                
                JS.InvokeVoidAsync(
                    "setImage",
                    StationData.Id.ToString(),
                    Array.Empty<byte>());
            }

            _online = value;
            // InvokeAsync is used because this setter runs from subscription callbacks, not from
            // the renderer.
            InvokeAsync(StateHasChanged);
        }
    }

    public void Dispose()
    {
        _observer?.Dispose();
        _onlineObserver?.Dispose();
    }
    
    private async Task SetImageAsync(string divName, byte[] buffer)
    {
        try
        {
            // The flag is set before the await, so a frame that arrives during the re-render does
            // not render again.
            if (!_hasImageShown)
            {
                _hasImageShown = true;
                
                await InvokeAsync(StateHasChanged);
            }
            
            await JS.InvokeVoidAsync(
                "setImage",
                divName,
                buffer);
        }
        catch (Exception)
        {
        }
    }
}
