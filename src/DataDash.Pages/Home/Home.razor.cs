using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace DataDash.Pages.Home;

/// <summary>
/// Start page, shown at the application root.
/// </summary>
[Route("/")]
public class Home : ComponentBase
{
    /// <summary>
    /// Raw SVG inner markup handed to MudIcon in place of a built-in icon name.
    /// </summary>
    private const string ConstructionIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"8.48\" transform=\"matrix(0.7071 -0.7071 0.7071 0.7071 -6.8717 17.6255)\" width=\"3\" x=\"16.34\" y=\"12.87\"/><path d=\"M17.5,10c1.93,0,3.5-1.57,3.5-3.5c0-0.58-0.16-1.12-0.41-1.6l-2.7,2.7L16.4,6.11l2.7-2.7C18.62,3.16,18.08,3,17.5,3 C15.57,3,14,4.57,14,6.5c0,0.41,0.08,0.8,0.21,1.16l-1.85,1.85l-1.78-1.78l0.71-0.71L9.88,5.61L12,3.49 c-1.17-1.17-3.07-1.17-4.24,0L4.22,7.03l1.41,1.41H2.81L2.1,9.15l3.54,3.54l0.71-0.71V9.15l1.41,1.41l0.71-0.71l1.78,1.78 l-7.41,7.41l2.12,2.12L16.34,9.79C16.7,9.92,17.09,10,17.5,10z\"/></g></g>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Flex column centres the heading, icon and link both ways within the top 75% of the
        // parent's height.
        builder.OpenElement(0, "div");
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
        // MudIcon renders its SVG at font size, so 150px sets the icon's size.
        builder.AddAttribute(11, "Style", "font-size: 150px");
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\r\n    ");
        builder.OpenComponent<MudLink>(13);
        // Plain href navigation to the station view; this page holds no state that leaving would
        // lose.
        builder.AddAttribute(14, "Href", "/Stations");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(link =>
        {
            link.OpenComponent<MudText>(16);
            // mt-6 here matches mb-6 on the heading, keeping the icon's spacing even above and
            // below.
            link.AddAttribute(17, "Class", "mt-6");
            link.AddAttribute(18, "Typo", Typo.h2);
            link.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, "Go to Station View")));
            link.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
