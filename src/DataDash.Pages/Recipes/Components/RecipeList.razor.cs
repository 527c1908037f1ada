/*
 * Shows the recipes in the first table of RecipeData as a scrollable list. Each row gives the name
 * from column 0 and shortened text from column 1, plus copy and delete buttons that hand the name
 * to the parent's callbacks. A search box keeps SearchTerm current, and 200 ms after typing stops,
 * OnSearch replaces the name-sorted query with one ordered by fuzzy match score. Clicking a row
 * goes through Navigate, which asks for confirmation only while the page's save button carries the
 * modified flag, then routes to that recipe and clears the flag.
 */
using DataDash.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Data;
using FuzzySharp;
using Microsoft.JSInterop;
using System.Web;

namespace DataDash.Pages.Recipes.Components
{
    public class RecipeList : ComponentBase
    {
        private const string RecipeIcon = Icons.Material.TwoTone.ListAlt;
        /// <summary>
        /// Both styles clip text to one line of at most 200 px with an ellipsis; the subtext style
        /// also greys it.
        /// </summary>
        private const string TextStyle = "white-space: nowrap;overflow: hidden;text-overflow: ellipsis;max-width:200px;";
        private const string SubTextStyle = "white-space: nowrap;overflow: hidden;text-overflow: ellipsis;color: dimgray;max-width:200px;";

        private string _model;
        private DataSet _recipeData;

        /// <summary>
        /// Name of the recipe that is now open. It selects the matching list entry and is the name
        /// shown in the abandon dialog.
        /// </summary>
        [Parameter]
        public string Model
        {   
            get => _model;
            set
            {
                _model = value;
                InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Id forms the segment after /Recipes/ in the URL that Navigate builds.
        /// </summary>
        [Parameter] public string Id { get; set; }

        [Parameter]
        public DataSet RecipeData
        {
            get => _recipeData;
            set
            {
                _recipeData = value;
                if (_recipeData != null)
                {
                    // The query is deferred, so each render re-enumerates and re-sorts the rows in
                    // ascending order of the first column. Assigning null keeps the previous
                    // order.
                    OrderedData = _recipeData.Tables[0].Rows.Cast<DataRow>().Select(row => row.ItemArray).OrderBy(items => items[0]);
                }
            }
        }

        [Inject] private IJSRuntime JS { get; set; }
        [CascadingParameter] public Recipes RecipesPage { get; set; }
        private IOrderedEnumerable<object[]> OrderedData { get; set; }

        /// <summary>
        /// Not a parameter; the search box's ValueChanged keeps it in step with the typed text.
        /// </summary>
        public string SearchTerm { get; set; }
        [Parameter] public Action<string> CopyRecipe { get; set; }
        [Parameter] public Action<string> DeleteRecipe { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Runs from the search box's debounce callback. The scoring lambdas read SearchTerm each
        /// time the list is enumerated, not once here. For example, the term "bake" against the
        /// name "Bake Bread" scores 100.
        /// </summary>
        private void OnSearch(string arg)
        {
            if (RecipeData != null)
            {
                // Rows with fewer than two columns are dropped here but kept in the unsearched
                // order. A row's score is its best partial-ratio match (0 to 100) on either the
                // name or the secondary text. Term and row text are both lower-cased.
                OrderedData = RecipeData
                    .Tables[0]
                    .Rows
                    .Cast<DataRow>()
                    .Select(row => row.ItemArray)
                    .Where(items => items.Length > 1)
                    .OrderByDescending(items => Math.Max(Fuzz.PartialRatio(SearchTerm?.ToLower(), items[0].ToString().ToLower()), Fuzz.PartialRatio(SearchTerm?.ToLower(), items[1].ToString().ToLower())));

                // Calls a page script named scrollToTop with the list's element id. The call is
                // not awaited, so OnSearch returns at once.
                JS.InvokeVoidAsync("scrollToTop", "recipeItems").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns true when the user confirms and false when the dialog is cancelled. The
        /// parameter keys bind by name to SimpleDialog's parameters.
        /// </summary>
        private async Task<bool> ConfirmLeaveRecipe(string recipeName)
        {
            var parameters = new DialogParameters();
            parameters.Add("ContentText", $"{recipeName} has unsaved changes, are you sure you want to abandon them?");
            parameters.Add("ButtonText", "Abandon");
            parameters.Add("Color", Color.Primary);

            var dialog = await DialogService.ShowAsync<SimpleDialog>("Abandon Changes?", parameters);
            var result = await dialog.Result;

            return !result.Canceled;
        }

        /// <summary>
        /// The dialog names Model, the recipe being left, while recipe is the destination.
        /// </summary>
        private async Task Navigate(string recipe)
        {
            // The dialog appears only when some field has raised the page's modified flag.
            if(!RecipesPage.SaveButton.RecipeModifiedFlag || await ConfirmLeaveRecipe(Model))
            {
                // UrlEncode escapes the name for use in the path, turning "My Recipe" into
                // "My+Recipe". forceLoad false keeps the navigation inside the app, and replace
                // false adds a history entry.
                NavigationManager.NavigateTo($"/Recipes/{Id}/Recipe/{HttpUtility.UrlEncode(recipe)}", false, false);
                
                // This updates AFTER the naviagtion is fired so its okay to set this to false after.
                RecipesPage.SaveButton.RecipeModifiedFlag = false;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudTextField<string>>(2);
                // The field has two callbacks: ValueChanged updates SearchTerm, and OnSearch fires
                // once input pauses for the DebounceInterval of 200 ms.
                paper.AddAttribute(3, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, OnSearch));
                paper.AddAttribute(4, "DebounceInterval", 200d);
                paper.AddAttribute(5, "Placeholder", "Search");
                paper.AddAttribute(6, "Adornment", Adornment.Start);
                paper.AddAttribute(7, "AdornmentIcon", Icons.Material.Filled.Search);
                paper.AddAttribute(8, "IconSize", Size.Medium);
                paper.AddAttribute(9, "Class", "px-4 mb-2");
                paper.AddAttribute(10, "Value", SearchTerm);
                paper.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchTerm = value));
                paper.CloseComponent();

                // Until RecipeData is set, only the search box shows, so OrderedData is never
                // enumerated while it is null.
                if (RecipeData != null)
                {
                    paper.OpenComponent<MudPaper>(12);
                    paper.AddAttribute(13, "Width", "100%");
                    paper.AddAttribute(14, "ChildContent", (RenderFragment)(listPaper =>
                    {
                        listPaper.OpenComponent<MudList<string>>(15);
                        // This id is the one OnSearch passes to the scrollToTop script.
                        listPaper.AddAttribute(16, "id", "recipeItems");
                        listPaper.AddAttribute(17, "Clickable", true);
                        // Passing Model as the selected value highlights the open recipe. This
                        // works because each item's Value is its name, and each item is keyed by
                        // it, so a reordered item keeps its own selected state.
                        listPaper.AddAttribute(18, "SelectedValue", Model);
                        listPaper.AddAttribute(19, "Style", "height: 85vh; overflow-y: scroll");
                        listPaper.AddAttribute(20, "ChildContent", (RenderFragment)(list =>
                        {
                            // Enumerating OrderedData runs the current sort, including any fuzzy
                            // scoring, on every render.
                            foreach (object[] items in OrderedData)
                            {
                                RenderRecipeItem(list, items);
                            }
                        }));
                        listPaper.CloseComponent();
                    }));
                    paper.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one list row from a row's item array. items[0] is the name, used as key, value,
        /// title and navigation target; items[1] supplies the subtitle.
        /// </summary>
        private void RenderRecipeItem(RenderTreeBuilder list, object[] items)
        {
            string recipeName = items[0].ToString();

            list.OpenComponent<MudListItem<string>>(21);
            // Keys must be unique among siblings, so each recipe name is expected to appear only
            // once in the table.
            list.SetKey(recipeName);
            list.AddAttribute(22, "IconColor", Color.Primary);
            list.AddAttribute(23, "Icon", RecipeIcon);
            list.AddAttribute(24, "Dense", true);
            list.AddAttribute(25, "Value", recipeName);
            // Navigate returns a Task that the event callback awaits, so the confirm dialog can
            // finish before navigation happens.
            list.AddAttribute(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigate(recipeName)));
            list.AddAttribute(27, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudElement>(28);
                item.AddAttribute(29, "Class", "d-flex");
                item.AddAttribute(30, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<MudStack>(31);
                    row.AddAttribute(32, "Class", "flex-grow-1");
                    row.AddAttribute(33, "ChildContent", (RenderFragment)(texts =>
                    {
                        texts.OpenComponent<MudText>(34);
                        texts.AddAttribute(35, "Style", TextStyle);
                        texts.AddAttribute(36, "Typo", Typo.h6);
                        texts.AddAttribute(37, "ChildContent", (RenderFragment)(title =>
                        {
                            title.OpenComponent<MudHighlighter>(38);
                            title.AddAttribute(39, "Class", "mud-secondary-text");
                            // MudHighlighter marks occurrences of SearchTerm within the name, and
                            // the subtitle below does the same.
                            title.AddAttribute(40, "HighlightedText", SearchTerm);
                            title.AddAttribute(41, "Text", recipeName);
                            title.CloseComponent();
                        }));
                        texts.CloseComponent();

                        texts.OpenComponent<MudListSubheader>(43);
                        texts.AddAttribute(44, "Class", "pa-1");
                        texts.AddAttribute(45, "ChildContent", (RenderFragment)(subheader =>
                        {
                            subheader.OpenComponent<MudText>(46);
                            subheader.AddAttribute(47, "Style", SubTextStyle);
                            subheader.AddAttribute(48, "Typo", Typo.subtitle2);
                            subheader.AddAttribute(49, "ChildContent", (RenderFragment)(subtitle =>
                            {
                                subtitle.OpenComponent<MudHighlighter>(50);
                                subtitle.AddAttribute(51, "Class", "mud-secondary-text");
                                subtitle.AddAttribute(52, "HighlightedText", SearchTerm);
                                // Take(20) keeps the first 20 characters, so "Mixed grain
                                // sourdough loaf" becomes "Mixed grain sourdoug". Shorter text is
                                // kept whole.
                                subtitle.AddAttribute(53, "Text", string.Concat(items[1].ToString().Take(20)));
                                subtitle.CloseComponent();
                            }));
                            subheader.CloseComponent();
                        }));
                        texts.CloseComponent();
                    }));
                    row.CloseComponent();

                    // The second part of the row holds the Copy and Delete buttons side by side.
                    row.OpenComponent<MudStack>(55);
                    row.AddAttribute(56, "Row", true);
                    row.AddAttribute(57, "Spacing", 1);
                    row.AddAttribute(58, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<MudIconButton>(59);
                        buttons.AddAttribute(60, "Class", "my-4");
                        buttons.AddAttribute(61, "Color", Color.Info);
                        buttons.AddAttribute(62, "Title", "Copy");
                        buttons.AddAttribute(63, "Icon", Icons.Material.TwoTone.ContentCopy);
                        // Copy and Delete only pass the recipe name to the parent's actions; what
                        // happens next depends on the parent.
                        buttons.AddAttribute(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyRecipe.Invoke(recipeName)));
                        buttons.CloseComponent();

                        buttons.OpenComponent<MudIconButton>(66);
                        buttons.AddAttribute(67, "Class", "my-4");
                        buttons.AddAttribute(68, "Color", Color.Error);
                        buttons.AddAttribute(69, "Title", "Delete");
                        buttons.AddAttribute(70, "Icon", Icons.Material.TwoTone.Delete);
                        buttons.AddAttribute(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteRecipe.Invoke(recipeName)));
                        buttons.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                item.CloseComponent();
            }));
            list.CloseComponent();
        }
    }
}
