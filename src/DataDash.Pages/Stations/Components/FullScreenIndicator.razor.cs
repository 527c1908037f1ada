/*
 * Renders an icon button that links to a per-station page, enabled and coloured from live station
 * status. The first time the StationData parameter is assigned, it subscribes to
 * StationStatusHelper. Each status callback recomputes the link, the online flag, whether a cached
 * image exists, and the colour, then requests a re-render. BuildRenderTree only reads those
 * values, and Dispose ends the subscription.
 */
using DataDash.IO.Helpers;
using DataDash.IO.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DataDash.Pages.Stations.Components;

public class FullScreenIndicator : ComponentBase, IDisposable
{
    private const string FullScreenIcon = MudBlazor.Icons.Material.TwoTone.ScreenshotMonitor;

    private IDisposable? _observer;
    private StationData _stationData;

    [Parameter]
    public StationData StationData
    {
        get => _stationData;
        set
        {
            _stationData = value;

            // The ??= subscribes only once, using the first StationData given; later assignments
            // swap the data but keep the same subscription.
            _observer ??= Observe();
        }
    }

    private string? Href { get; set; }
    private bool Online { get; set; }
    private bool HasImage { get; set; }
    /// <summary>
    /// Until the first status callback, the button shows Error and stays disabled, because Online
    /// starts false.
    /// </summary>
    private MudBlazor.Color Color { get; set; } = MudBlazor.Color.Error;

    public void Dispose()
    {
        _observer.Dispose();
    }

    private IDisposable Observe()
    {
        return StationStatusHelper.Subscribe(StationData, (val) =>
        {
            Href = $"/Station/{StationData.Id}";
            // A null status value means offline; any non-null value counts as online.
            Online = val != null;
            HasImage = StationImageHelper.LastCachedImage(StationData).Length != 0;
            Color = Online ? MudBlazor.Color.Success : MudBlazor.Color.Error;
            // A missing cached image overrides both other colours, so an online station with an
            // empty image shows Warning but stays enabled.
            if (!HasImage)
            {
                Color = MudBlazor.Color.Warning;
            }
            // InvokeAsync runs StateHasChanged on the renderer's dispatcher, whichever thread
            // raised the status callback.
            InvokeAsync(StateHasChanged);
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudIconButton>(0);
        builder.AddAttribute(1, "Icon", FullScreenIcon);
        builder.AddAttribute(2, "Title", "FullScreen");
        builder.AddAttribute(3, "Href", Href);
        builder.AddAttribute(4, "Disabled", !Online);
        builder.AddAttribute(5, "Color", Color);
        builder.CloseComponent();
    }
}
