/*
 * Renders the site's root page as a centered placeholder: a large "Under Construction" heading, a
 * warning-colored construction icon at 150px, and a heading-sized link that navigates to
 * /Stations.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace DataDash.Pages.Home;

[Route("/")]
public class Home : ComponentBase
{
    private const string ConstructionIcon = Icons.Material.TwoTone.Construction;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The numeric arguments are sequence numbers that Blazor uses to match elements between
        // renders. Each must stay unique and fixed for its position, so new content needs new
        // numbers rather than reused ones.
        builder.OpenElement(0, "div");
        // A column flex layout with both centering rules stacks the three children and centers
        // them both ways within three quarters of the parent's height.
        builder.AddAttribute(1, "style", "width:100%; height:75%; display: flex; align-items: center; justify-content: center; flex-direction: column");
        builder.OpenComponent<MudText>(2);
        builder.AddAttribute(3, "Class", "mb-6");
        builder.AddAttribute(4, "Typo", Typo.h2);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, "Under Construction")));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n    ");
        builder.OpenComponent<MudIcon>(8);
        builder.AddAttribute(9, "Icon", ConstructionIcon);
        builder.AddAttribute(10, "Color", Color.Warning);
        builder.AddAttribute(11, "Style", "font-size: 150px");
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\r\n    ");
        builder.OpenComponent<MudLink>(13);
        builder.AddAttribute(14, "Href", "/Stations");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(link =>
        {
            link.OpenComponent<MudText>(16);
            link.AddAttribute(17, "Class", "mt-6");
            link.AddAttribute(18, "Typo", Typo.h2);
            link.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, "Go to Station View")));
            link.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
