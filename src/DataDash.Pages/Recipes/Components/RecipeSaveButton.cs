using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace DataDash.Pages.Recipes.Components;

public partial class RecipeSaveButton : ComponentBase
{

    /// <summary>
    /// Each Recipes page has its own button, and so its own flag, which the page cascades to its
    /// list and fields.
    /// </summary>
    private bool _recipeModifiedFlag;

    [Parameter]
    public Action ReloadRecipesFromCache { get; set; }
    
    [Parameter]
    public Action SaveCurrentRecipe { get; set; }

    public bool RecipeModifiedFlag
    {
        get => _recipeModifiedFlag;
        set
        {
            // Unchanged values return early, so repeated sets trigger no reload or re-render.
            if (_recipeModifiedFlag == value)
            {
                return;
            }
            
            // Only a change from modified to unmodified (e.g. after a save or discard) reloads
            // recipes from the cache; setting true never reloads.
            var reloadRecipesFromCache = _recipeModifiedFlag && !value;
            _recipeModifiedFlag = value;
            
            if (reloadRecipesFromCache)
            {
                ReloadRecipesFromCache?.Invoke();
            }
            
            InvokeAsync(StateHasChanged);
        }
    }
}
