using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace DataDash.Pages.Recipes.Components;

public partial class RecipeSaveButton : ComponentBase
{

    /// <summary>
    /// Static, so the flag is shared by every instance in the process; the last constructed button
    /// receives the re-render callbacks.
    /// </summary>
    private static bool _recipeModifiedFlag;

    private static Action _internalStateHasChanged;

    private static Action _internalReloadRecipes;

    private Action _reloadRecipesFromCache;

    public RecipeSaveButton()
    {
        _internalStateHasChanged = () => InvokeAsync(StateHasChanged);
    }
    
    [Parameter]
    public Action ReloadRecipesFromCache
    {
        get => _reloadRecipesFromCache;
        set
        {
            _reloadRecipesFromCache = value;
            _internalReloadRecipes = value;
        }
    }
    
    [Parameter]
    public Action SaveCurrentRecipe { get; set; }

    public static bool RecipeModifiedFlag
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
                _internalReloadRecipes?.Invoke();
            }
            
            _internalStateHasChanged?.Invoke();
        }
    }
}
