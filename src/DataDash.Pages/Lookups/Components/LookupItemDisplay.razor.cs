/*
 * Renders one lookup item as a dense MudBlazor list row, colored with the item's own background
 * and text colors. The row shows the item's Display text and its bracketed Value, with any match
 * of SearchTerm highlighted, plus Edit and Delete buttons. The color style is rebuilt each time
 * the Item parameter is assigned, so it is ready before BuildRenderTree reads it. Both buttons
 * change shared objects in place (the item itself, or SelectedLookup's Items) and then persist
 * only by calling the parent's SaveLookups action, so that parameter must be supplied.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DataDash.IO.Extensions;
using DataDash.IO.Model.Engine;
using DataDash.Pages.Lookups.Components.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace DataDash.Pages.Lookups.Components
{
    public class LookupItemDisplay : ComponentBase
    {
        /// <summary>
        /// Square icon drawn at the start of every row.
        /// </summary>
        private const string ItemIcon = Icons.Material.TwoTone.Square;

        private LookupItem _item;

        [Parameter]
        public LookupItem Item
        {
            get => _item;
            set
            {
                _item = value;
                // Built here rather than during rendering, so every new Item assignment refreshes
                // the colors. The result has the form "background-color: X; color: Y", where X and
                // Y are whatever GetHexFromRgba8 returns for the item's Background and Color.
                ColorStyling = "background-color: " + _item.Background.GetHexFromRgba8() + "; color: " + _item.Color.GetHexFromRgba8();
            }
        }

        [Parameter]
        public string SearchTerm { get; set; }

        /// <summary>
        /// Read only by BuildRenderTree, where it becomes the Style of the outer list item.
        /// </summary>
        private string ColorStyling { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; }

        [Parameter]
        public Action SaveLookups { get; set; }

        [Parameter]
        public LookupList SelectedLookup { get; set; }

        private async Task EditItem()
        {
            var dialogParams = new DialogParameters { { "Item", Item } };
            var options = new DialogOptions { CloseOnEscapeKey = true, };
            // The dialog gets the same Item object, not a copy, so its edits land directly on the
            // entry held in the selected list.
            var dialog = await DialogService.ShowAsync<LookupEditDialog>("Edit Lookup Item", dialogParams, options);
            var result = await dialog.Result;

            // On cancel nothing is saved.
            if (!result.Canceled)
            {
                // `item` was updated already because of reference, only save lookups
                SaveLookups();
            }
        }

        /// <summary>
        /// Removes this exact entry from the selected list, even when another shares its Display
        /// text. If it is no longer in the list, nothing is removed or saved.
        /// </summary>
        private void Delete()
        {
            var selectedItem = SelectedLookup.Items.FirstOrDefault(item => ReferenceEquals(item, Item));
            if (selectedItem != null)
            {
                SelectedLookup.Items.Remove(selectedItem);
                SaveLookups();
            }
        }

        /// <summary>
        /// Layout is a list item holding a row spaced between two stacks: a vertical stack with the
        /// title and value texts on the left, and a horizontal stack with the two buttons on the
        /// right. Sequence numbers are fixed literals per call site, which lets Blazor match frames
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudListItem<string>>(0);
            builder.AddAttribute(1, "Style", ColorStyling);
            builder.AddAttribute(2, "Dense", true);
            builder.AddAttribute(3, "Icon", ItemIcon);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudStack>(5);
                itemBuilder.AddAttribute(6, "Justify", Justify.SpaceBetween);
                itemBuilder.AddAttribute(7, "Row", true);
                itemBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<MudStack>(9);
                    rowBuilder.AddAttribute(10, "Row", false);
                    rowBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        AddHighlightedText(textBuilder, Typo.h5, Item.Display);
                        // The value line passes through the same highlighter, including its
                        // literal "Value: [" prefix, so a search for "Value" marks that prefix on
                        // every row.
                        AddHighlightedText(textBuilder, Typo.subtitle1, $"Value: [{Item.Value}]");
                    }));
                    rowBuilder.CloseComponent();

                    rowBuilder.OpenComponent<MudStack>(12);
                    rowBuilder.AddAttribute(13, "Row", true);
                    rowBuilder.AddAttribute(14, "Spacing", 1);
                    rowBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(buttonBuilder =>
                    {
                        buttonBuilder.OpenComponent<MudIconButton>(16);
                        buttonBuilder.AddAttribute(17, "Class", "my-4");
                        buttonBuilder.AddAttribute(18, "Title", "Edit");
                        buttonBuilder.AddAttribute(19, "Icon", Icons.Material.TwoTone.Edit);
                        buttonBuilder.AddAttribute(20, "Color", Color.Warning);
                        // Creating the callback with this as receiver makes the component
                        // re-render once EditItem finishes.
                        buttonBuilder.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, EditItem));
                        buttonBuilder.CloseComponent();

                        buttonBuilder.OpenComponent<MudIconButton>(22);
                        buttonBuilder.AddAttribute(23, "Class", "my-4");
                        buttonBuilder.AddAttribute(24, "Title", "Delete");
                        buttonBuilder.AddAttribute(25, "Icon", Icons.Material.TwoTone.Delete);
                        buttonBuilder.AddAttribute(26, "Color", Color.Error);
                        buttonBuilder.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Delete));
                        buttonBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps the text in a MudText of the given typography and, inside it, a MudHighlighter
        /// that marks occurrences of SearchTerm. It is called twice within one fragment, each time
        /// using sequence numbers 0 to 6; the builder appends frames in call order, so the two
        /// calls produce two separate texts.
        /// </summary>
        private void AddHighlightedText(RenderTreeBuilder builder, Typo typo, string text)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", typo);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(highlightBuilder =>
            {
                highlightBuilder.OpenComponent<MudHighlighter>(3);
                highlightBuilder.AddAttribute(4, "Class", "mud-primary-text");
                highlightBuilder.AddAttribute(5, "HighlightedText", SearchTerm);
                highlightBuilder.AddAttribute(6, "Text", text);
                highlightBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
