/*
 * Renders a recipe field group as a heading followed by one RecipeField per entry in Group.Fields,
 * passing FieldLookups down to each. It re-cascades the ModelData dictionary it receives, so every
 * field reads and writes the same dictionary instance.
 */
using DataDash.IO.Model.Engine;
using DataDash.IO.Recipe;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DataDash.Pages.Recipes.Components
{
    public class RecipeGroup : ComponentBase
    {
        private Dictionary<string, object> _modelData;

        [Parameter] public RecipeFieldGroup Group { get; set; }
        [Parameter] public Dictionary<string, LookupList> FieldLookups { get; set; }

        [CascadingParameter] public Dictionary<string, object> ModelData
        {
            get => _modelData;
            set
            {
                _modelData = value;
                InvokeAsync(StateHasChanged);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascading values are matched by type, so this one reaches RecipeField's
            // Dictionary<string, object> ModelData parameter.
            builder.OpenComponent<CascadingValue<Dictionary<string, object>>>(0);
            builder.AddAttribute(1, "Value", ModelData);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "h3");
                content.AddContent(4, Group.Display);
                content.CloseElement();

                // No key is set, so on a re-render Blazor pairs existing RecipeField instances
                // with fields by their position.
                foreach (RecipeGroupField field in Group.Fields)
                {
                    content.OpenComponent<RecipeField>(5);
                    content.AddAttribute(6, "RecipeGroupField", field);
                    content.AddAttribute(7, "FieldLookups", FieldLookups);
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }
}
