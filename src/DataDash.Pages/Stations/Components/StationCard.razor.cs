/*
 * Renders one station as a 16:9 MudCard by building the render tree in code. The header stacks an
 * online indicator, the station name and an address:port caption. The content area holds the live
 * image and a message lookup, followed by an actions row. Each child component gets the same
 * StationData instance as a parameter, so each reacts to the station independently. This component
 * keeps no state of its own beyond that parameter.
 */
using DataDash.IO.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DataDash.Pages.Stations.Components;

public class StationCard : ComponentBase
{
    /// <summary>
    /// The parent must supply this, because rendering reads Name, Address and Port from it
    /// directly.
    /// </summary>
    [Parameter]
    public StationData StationData { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals that rise in source order, so Blazor's diff can
        // match frames between renders. Gaps such as 9 or 14 are fine, but a number must not be
        // reused or computed at run time.
        builder.OpenComponent<MudBlazor.MudCard>(0);
        builder.AddAttribute(1, "Elevation", 5);
        builder.AddAttribute(2, "Style", "aspect-ratio: 16/9");
        // Each ChildContent is a RenderFragment lambda, and the lambda's builder parameter writes
        // into that component's slot rather than into the outer builder.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudBlazor.MudCardHeader>(4);
            card.AddAttribute(5, "Class", "d-flex flex-column");
            card.AddAttribute(6, "ChildContent", (RenderFragment)(header =>
            {
                // The header's flex-column class stacks these three children top to bottom, in the
                // order they are added.
                header.OpenComponent<StationOnlineIndicator>(7);
                header.AddAttribute(8, "StationData", StationData);
                header.CloseComponent();

                header.OpenComponent<MudBlazor.MudText>(10);
                header.AddAttribute(11, "Typo", MudBlazor.Typo.h5);
                header.AddAttribute(12, "ChildContent", (RenderFragment)(name =>
                {
                    name.AddContent(13, StationData.Name);
                }));
                header.CloseComponent();

                header.OpenComponent<MudBlazor.MudText>(15);
                header.AddAttribute(16, "Color", MudBlazor.Color.Info);
                header.AddAttribute(17, "Typo", MudBlazor.Typo.caption);
                header.AddAttribute(18, "ChildContent", (RenderFragment)(address =>
                {
                    address.AddContent(19, StationData.Address);
                    address.AddContent(20, ":");
                    address.AddContent(21, StationData.Port);
                }));
                header.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<MudBlazor.MudCardContent>(23);
            card.AddAttribute(24, "Class", "d-flex justify-center pa-0 flex-column");
            // The minimum width keeps the image and message area from shrinking below 200 pixels
            // on narrow layouts.
            card.AddAttribute(25, "Style", "min-width: 200px");
            card.AddAttribute(26, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<StationLiveImage>(27);
                content.AddAttribute(28, "StationData", StationData);
                content.CloseComponent();

                content.OpenComponent<StationMessageLookup>(30);
                content.AddAttribute(31, "StationData", StationData);
                content.CloseComponent();
            }));
            card.CloseComponent();

            // The actions are added after the content, so they render as the card's bottom row.
            card.OpenComponent<StationCardActions>(33);
            card.AddAttribute(34, "StationData", StationData);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
