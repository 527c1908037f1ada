/*
 * Renders the scrolling side list of lookup lists. Each entry shows a list's Description, its item
 * count, and Edit and Delete buttons, and a click on the entry navigates to
 * /Lookups/{Id}/List/{encoded Description}. The entry whose Value equals SelectedLookupDisplay is
 * shown as selected, so selection follows Description text. Edit and Delete both change the shared
 * LookupLists objects in place and then call the parent's SaveLookups action, which must be
 * supplied.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using DataDash.IO.Model.Engine;
using DataDash.Pages.Lookups.Components.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace DataDash.Pages.Lookups.Components
{
    public class LookupsList : ComponentBase
    {
        private const string ListIcon = Icons.Material.TwoTone.Notes;
        /// <summary>
        /// Keeps a long name or count on one line, cut off with an ellipsis instead of wrapping.
        /// </summary>
        private const string EllipsisStyle = "white-space: nowrap;overflow: hidden;text-overflow: ellipsis;";

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public List<LookupList> LookupLists { get; set; }

        [Parameter]
        public string SelectedLookupDisplay { get; set; }

        [Parameter]
        public Action SaveLookups { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// List.Remove takes out only the first matching entry and does nothing when none matches;
        /// SaveLookups is still called whenever LookupLists is set.
        /// </summary>
        private void Delete(LookupList list)
        {
            if (LookupLists != null)
            {
                LookupLists.Remove(list);
                SaveLookups();
            }
        }

        private async Task Edit(LookupList lookupList)
        {
            var options = new DialogOptions { CloseOnEscapeKey = true };
            var parameters = new DialogParameters { { "LookupList", lookupList } };
            // The dialog gets the LookupList object itself under the "LookupList" key, so a
            // renamed Description is already in place when it closes.
            var dialog = await DialogService.ShowAsync<LookupListEditDialog>("Edit Name", parameters, options);
            var result = await dialog.Result;

            // On cancel nothing is saved.
            if (!result.Canceled)
            {
                // list was updated already due to reference, only trigger save
                SaveLookups();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudList<string>>(0);
            builder.AddAttribute(1, "Clickable", true);
            builder.AddAttribute(2, "Style", "height: 85vh; overflow-y: scroll");
            // MudList marks as selected the item whose Value equals this string; each item's Value
            // below is its Description, so the match is by name text.
            builder.AddAttribute(3, "SelectedValue", SelectedLookupDisplay);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(listBuilder =>
            {
                if (LookupLists == null)
                {
                    return;
                }

                // Entries appear in the stored order of LookupLists.
                foreach (var list in LookupLists)
                {
                    listBuilder.OpenComponent<MudListItem<string>>(5);
                    // Keyed by the list itself, so an entry keeps its own selected state when a
                    // new list is inserted above it.
                    listBuilder.SetKey(list);
                    listBuilder.AddAttribute(6, "IconColor", Color.Primary);
                    listBuilder.AddAttribute(7, "Icon", ListIcon);
                    listBuilder.AddAttribute(8, "Dense", true);
                    // Value doubles as the selection key compared against SelectedLookupDisplay
                    // above.
                    listBuilder.AddAttribute(9, "Value", list.Description);
                    // The description is URL-encoded because it becomes a path segment. For
                    // example, "A/B list" becomes "A%2fB+list", so a slash in the name does not
                    // split the route. The item navigates on click rather than through an Href,
                    // since MudBlazor 7 renders an Href item as a link, which the edit and delete
                    // buttons inside it would follow too.
                    listBuilder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/Lookups/" + Id + "/List/" + HttpUtility.UrlEncode(list.Description))));
                    // The foreach variable is a fresh variable on each pass, so this lambda, the
                    // navigation handler and the button handlers each capture their own list
                    // rather than the last one.
                    listBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(itemBuilder => BuildListEntry(itemBuilder, list)));
                    listBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one entry's content: a row spaced between a left column (name, then item count)
        /// and a right row holding the Edit and Delete buttons.
        /// </summary>
        private void BuildListEntry(RenderTreeBuilder builder, LookupList list)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, "Row", true);
            builder.AddAttribute(2, "Justify", Justify.SpaceBetween);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<MudStack>(4);
                rowBuilder.AddAttribute(5, "Spacing", 0);
                rowBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.OpenComponent<MudText>(7);
                    textBuilder.AddAttribute(8, "Style", EllipsisStyle);
                    textBuilder.AddAttribute(9, "Typo", Typo.h6);
                    textBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(nameBuilder => nameBuilder.AddContent(11, list.Description)));
                    textBuilder.CloseComponent();

                    textBuilder.OpenComponent<MudListSubheader>(12);
                    textBuilder.AddAttribute(13, "Class", "pa-1");
                    textBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(subheaderBuilder =>
                    {
                        subheaderBuilder.OpenComponent<MudText>(15);
                        subheaderBuilder.AddAttribute(16, "Style", EllipsisStyle + "color: dimgray");
                        subheaderBuilder.AddAttribute(17, "Typo", Typo.subtitle2);
                        subheaderBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(countBuilder =>
                        {
                            // A null or empty Items gives "No Items"; otherwise the raw count is
                            // used, so 3 items give "3 Items" and 1 item gives "1 Items".
                            var count = list.Items == null || list.Items.Count == 0 ? "No" : list.Items.Count.ToString();
                            countBuilder.AddContent(19, $"{count} Items");
                        }));
                        subheaderBuilder.CloseComponent();
                    }));
                    textBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();

                rowBuilder.OpenComponent<MudStack>(20);
                rowBuilder.AddAttribute(21, "Row", true);
                rowBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.OpenComponent<MudIconButton>(23);
                    buttonBuilder.AddAttribute(24, "Class", "my-4");
                    buttonBuilder.AddAttribute(25, "Title", "Edit");
                    buttonBuilder.AddAttribute(26, "Icon", Icons.Material.TwoTone.Edit);
                    buttonBuilder.AddAttribute(27, "Color", Color.Warning);
                    // Each handler is bound to this entry's list, so Edit and Delete act on the
                    // row that was clicked.
                    buttonBuilder.AddAttribute(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(list)));
                    buttonBuilder.CloseComponent();

                    buttonBuilder.OpenComponent<MudIconButton>(29);
                    buttonBuilder.AddAttribute(30, "Class", "my-4");
                    buttonBuilder.AddAttribute(31, "Title", "Delete");
                    buttonBuilder.AddAttribute(32, "Icon", Icons.Material.TwoTone.Delete);
                    buttonBuilder.AddAttribute(33, "Color", Color.Error);
                    buttonBuilder.AddAttribute(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(list)));
                    buttonBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
