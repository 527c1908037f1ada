/*
 * Renders one station's page from the /Station/{Id} route. The route value picks a station from
 * the shared StationsService list, and that single StationData is handed to a live image and an
 * action bar stacked in a centered, medium-width container.
 */
using DataDash.IO.Model;
using DataDash.IO.Services;
using DataDash.Pages.Stations.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace DataDash.Pages.Stations;

[Route("/Station/{Id}")]
public class Station : ComponentBase
{
    private string _id;
    
    [Inject]
    private StationsService StationsService { get; set; }
    
    private StationData StationData { get; set; }
    
    [Parameter]
    public string Id
    {
        get => _id;
        set
        {
            _id = value;
            // Matches by comparing each station's Id, as text, with the route string, so an
            // unknown Id leaves StationData null and both children receive null.
            StationData = StationsService.Stations.FirstOrDefault(station => station.Id.ToString() == Id);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "MaxWidth", MaxWidth.Medium);
        builder.AddAttribute(2, "Style", "height: 100%");
        builder.AddAttribute(3, "Class", "d-flex justify-center flex-column");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<StationLiveImage>(5);
            content.AddAttribute(6, "StationData", StationData);
            content.CloseComponent();

            content.OpenComponent<StationCardActions>(8);
            content.AddAttribute(9, "StationData", StationData);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
