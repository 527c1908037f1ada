/*
 * Shows and edits the recipes of one station, picked by the route's station id and an optional
 * recipe name. Setting Id finds the station, which starts a background fetch of its engine data.
 * Once that data has a recipe section, LoadRecipes runs on the renderer: it picks the first recipe
 * shown to users, with its table configuration and field lookups, parses its design file and loads
 * the table rows. The rows are reshaped into Data, keyed by the recipe's lookup field, and the
 * copy, delete and save actions read this along with RecipeData before writing back through
 * StationDataHelper. When no recipe name is given, the first row's name becomes Model, which moves
 * the browser to the recipe route.
 */
using DataDash.IO.Helpers;
using DataDash.IO.Model.Engine;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine.Data;
using DataDash.IO.Recipe;
using DataDash.IO.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Data;
using Recipe = DataDash.IO.Model.Engine.Recipe;
using DataDash.Pages.Recipes.Components;
using System.Web;
using System.Xml.Linq;
using Microsoft.AspNetCore.Components.Web;

namespace DataDash.Pages.Recipes;

[Route("/Recipes/{Id}")]
[Route("/Recipes/{Id}/Recipe/{Model}")]
public partial class Recipes : ComponentBase {
    [Inject]
    private ISnackbar Snackbar { get; set; }
    
    [Inject]
    private EngineDataService EngineDataService { get; set; }

    [Inject]
    private StationsService StationsService { get; set; }
    
    /// <summary>
    /// Set in the constructor, so the save button reloads through its own page.
    /// </summary>
    private Action ReloadRecipesFromCache;

    /// <summary>
    /// This page's save button, whose modified flag its list and fields share.
    /// </summary>
    internal RecipeSaveButton SaveButton { get; private set; }


    private StationEngineData _engineData;
    
    private string _id;

    private Recipe MainRecipe { get; set; }

    private StationData _stationData;

    public Recipes() {
        // The reload is wrapped in InvokeAsync so that it runs on the renderer whichever thread
        // the save button calls it from, and it always forces a fresh fetch of the rows.
        ReloadRecipesFromCache = () => {
            InvokeAsync(() => {
                LoadRecipes(true);
            });
        };
    }

    private StationData StationData {
        get => _stationData;
        set {
            _stationData = value;

            // Fire-and-forget: the engine data arrives later on a pool thread, and its setter
            // queues the recipe load on the renderer.
            Task.Run(async () => {
                EngineData = await EngineDataService.Get(_stationData);
            });
        }
    }
    
    private string _model;

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Parameter]
    public string Model {
        get => _model;
        set {
            // The decoded name is stored because it is used as a key into Data; for example
            // "Mix%20A" is stored as "Mix A". The navigation below uses the raw value.
            _model = HttpUtility.UrlDecode(value);

            // Navigation happens only when the URL is not already on the recipe route. Without
            // this check, the page reloaded by forceLoad would set Model and navigate again. The
            // last argument replaces the history entry instead of adding one.
            if (value != null && !NavigationManager.Uri.Contains("/Recipe/")) {
                try {
                    NavigationManager.NavigateTo($"/Recipes/{Id}/Recipe/{value}", true, true);
                } catch (Exception) {
                    // Silently catch and ignore; When opening a new tab, NavigationManager throws an exception, which is expected
                }
            }
        }
    }

    private DataSet _recipeData;

    private DataSet RecipeData {
        get => _recipeData;
        set {
            _recipeData = value;

            // If the recipe, the data or the lookup column is missing, Data keeps its previous
            // value.
            if (MainRecipe == null || RecipeData == null || !RecipeData.Tables[0].Columns.Contains(MainRecipe.LookupField)) return;

            var lookupIndex = RecipeData.Tables[0].Columns[MainRecipe.LookupField].Ordinal;
            
            // For example, columns Name and Speed with a row ("A", 5) give Data["A"] = {Name: "A",
            // Speed: 5}. Two rows with the same lookup value make ToDictionary throw an
            // ArgumentException.
            Data = RecipeData.Tables[0].Rows.Cast<DataRow>().ToDictionary(
                row => row[lookupIndex].ToString() ?? "",
                row => row.ItemArray.Select((item, index) => new { item, index })
                    .ToDictionary(
                        item => RecipeData.Tables[0].Columns[item.index].ColumnName, 
                        item => item.item ?? "N/A"
                    )
            );
        }
    }
    
    private Dictionary<string, Dictionary<string, object>> Data { get; set; }

    private RecipeDesign RecipeDesign { get; set; }
    
    private StationEngineData EngineData {
        get => _engineData;
        set {
            _engineData = value;

            // Recipes are loaded only once engine data with a recipe section exists; until then
            // the page shows its loading text. They load on the renderer, where a failure is
            // kept in the returned task instead of ending the process.
            if (EngineData is {Recipes: not null}) {
                InvokeAsync(() => LoadRecipes());
            }
        }
    }
    
    private Dictionary<string, LookupList> FieldLookups { get; set; }
    private TableConfiguration RecipeTableConfiguration { get; set; }
    
    public Dictionary<string, LookupList> GetFieldsWithLookups() {
        // Returns null when the engine data or its id lookups are missing. The path prefix is
        // matched without regard to case, and if a path appears in several lists, the first list
        // is kept.
        return EngineData?.IdLookups?.LookupLists
            .SelectMany(list => 
                list.SourceList
                    .Where(source => source.Path.StartsWith($"Table::{MainRecipe?.SourceTable}::Field::", StringComparison.CurrentCultureIgnoreCase))
                    .Select(source => new { Path = source.Path, List = list })
            )
            .DistinctBy(element => element.Path)
            .ToDictionary(
                val => {
                    var path = val.Path;
                    // The +2 skips the separator itself, so "Table::R::Field::Speed" gives the key
                    // "Speed".
                    var lastIndex = val.Path.LastIndexOf("::", StringComparison.Ordinal) + 2;
                    return path.Substring(lastIndex, path.Length - lastIndex);
                },
                val => val.List
            );
    }
    
    [Parameter]
    public string Id {
        get => _id;
        set {
            _id = value;

            // The station is matched by comparing its id as a string. If nothing matches,
            // StationData is set to null, and its setter still starts the fetch.
            StationData = StationsService.Stations.FirstOrDefault(station => station.Id.ToString() == Id);
        }
    }

    private async Task LoadRecipes(bool force = false) {
        // Cleared before reloading so a freshly loaded recipe is not reported as modified. The
        // button is there once the page has rendered its recipes.
        SaveButton?.RecipeModifiedFlag = false;
        // The recipe, the field lookups and the table configuration are chosen again on every
        // load, including forced ones.
        MainRecipe = EngineData.Recipes.RecipeList.FirstOrDefault(recipe => recipe.ShowToUser);
        FieldLookups = GetFieldsWithLookups();
        RecipeTableConfiguration = EngineData?.Tables?.TableList.FirstOrDefault(table => table.Name == MainRecipe?.SourceTable);

        // Because && binds tighter than ||, rows load when a recipe exists and no rows are loaded
        // yet, or whenever force is set. A forced load with no recipe stops in LoadDesign.
        if (MainRecipe != null && RecipeData == null || force) {
            if (await LoadDesign()) {
                    
                // This assignment runs the RecipeData setter, which rebuilds Data.
                RecipeData = await StationDataHelper.GetDataAsync(StationData, MainRecipe.SourceTable);

                if (RecipeData is {Tables.Count: > 0} && RecipeData.Tables[0].Rows.Count > 0 &&
                    RecipeData.Tables[0].Columns.Count > 0 && RecipeData.Tables[0].Columns.Contains(MainRecipe.LookupField) && string.IsNullOrEmpty(Model))
                {
                    // Assigning Model here goes through its setter, which moves the browser to
                    // this recipe's URL.
                    Model = RecipeData.Tables[0].Rows[0][MainRecipe.LookupField].ToString();
                }
            
                // The page is redrawn only after a design has loaded.
                await InvokeAsync(StateHasChanged);
            }
        }
    }
    
    private async Task<bool> LoadDesign() {
        // All three values are required. If any is missing, or the file is not found, the method
        // returns false and LoadRecipes loads no rows.
        if (StationData is not null && MainRecipe is not null && RecipeTableConfiguration is not null) {
            byte[]? xaml = await StationFileHelper.GetFile(StationData, MainRecipe.XAMLFile);

            if (xaml is not null) {
                MemoryStream ms = new MemoryStream(xaml);
                XDocument document = XDocument.Load(ms);
                StructuredRecipeDesignParser parser = new StructuredRecipeDesignParser();
                // The XAML document is parsed against the source table's configuration.
                RecipeDesign = parser.Parse(document, RecipeTableConfiguration);
                return true;
            }
        }

        return false;
    }

    private bool IsSourceTable(TableConfiguration table) => table.Name == MainRecipe?.SourceTable;
    
    private async void CopyRecipe(string recipeName)
    {
        var lookupIndex = RecipeData.Tables[0].Columns[MainRecipe.LookupField].Ordinal;
        var selectedRow = RecipeData.Tables[0].Rows.Cast<DataRow>()
            .FirstOrDefault(row => row.ItemArray[lookupIndex]?.ToString() == recipeName);

        // ItemArray returns a new array, so renaming the value below leaves the cached row
        // unchanged. For example, "A" becomes "Copy Of A".
        var originalValues = selectedRow.ItemArray;
        var oldName = originalValues[lookupIndex];
        originalValues[lookupIndex] = $"Copy Of {recipeName}";
        
        // Unlike the save path, this call passes null as the previous values and true as the last
        // argument.
        var success = await StationDataHelper.SetDataAsync(
            StationData,
            RecipeTableConfiguration.Name, RecipeData.Tables[0].Columns.Cast<DataColumn>().Select(column => column.ColumnName),
            null,
            originalValues,
            true
        );

        if (success)
        {
            Snackbar.Add($"Recipe '{oldName}' copied successfully.", Severity.Success);
            // The forced reload fetches the rows again, so the copy appears in Data.
            LoadRecipes(true);
        }
        else
        {
            Snackbar.Add($"Failed to copy recipe '{oldName}'.", Severity.Error);
        }
    }

    private async void DeleteRecipe(string recipeName)
    {
        var lookupIndex = RecipeData.Tables[0].Columns[MainRecipe.LookupField].Ordinal;
        var selectedRow = RecipeData.Tables[0].Rows.Cast<DataRow>()
            .FirstOrDefault(row => row.ItemArray[lookupIndex]?.ToString() == recipeName);

        // The whole row is passed, so every column value identifies the row to delete.
        var success = await StationDataHelper.DeleteDataAsync(
            StationData,
            RecipeTableConfiguration.Name, RecipeData.Tables[0].Columns.Cast<DataColumn>().Select(column => column.ColumnName),
            selectedRow.ItemArray
        );

        if (success)
        {
            Snackbar.Add($"Recipe '{selectedRow[lookupIndex]}' deleted successfully.", Severity.Success);
            // The forced reload fetches the rows again, so the deleted recipe leaves Data.
            LoadRecipes(true);
        }
        else
        {
            Snackbar.Add($"Failed to delete recipe '{selectedRow[lookupIndex]}'.", Severity.Error);
        }
    }
    
    private async void SaveCurrentRecipe()
    {
        var lookupIndex = RecipeData.Tables[0].Columns[MainRecipe.LookupField].Ordinal;
        var columnList = RecipeData.Tables[0].Columns.Cast<DataColumn>().Select(col => col.ColumnName).ToList();
        
        //Just convert the dict to an array
        var currentModel = Data[Model].OrderBy(kvp => columnList.IndexOf(kvp.Key)).Select(vap => vap.Value).ToArray();
        
        // Edits go into Data, not RecipeData, so this row still holds the loaded values. It is
        // passed as the previous values.
        var selectedRow = RecipeData.Tables[0].Rows.Cast<DataRow>()
            .FirstOrDefault(row => row.ItemArray[lookupIndex]?.ToString() == Model);

        var success = await StationDataHelper.SetDataAsync(
            StationData,
            RecipeTableConfiguration.Name,
            columnList,
            selectedRow.ItemArray,
            currentModel,
            false
        );

        if (success)
        {
            Snackbar.Add($"Recipe '{Model}' saved successfully.", Severity.Success);
            
            // Nothing is reloaded after a save. Clearing the flag only marks the shared button as
            // unmodified.
            SaveButton.RecipeModifiedFlag = false;
        }
        else
        {
            Snackbar.Add($"Failed to save recipe '{Model}'.", Severity.Error);
        }
    }
}
