/*
 * Renders a fixed-height, scrolling MudList with the element id "lookupItems", holding one
 * LookupItemDisplay per entry of Elements in the order given. Each child receives the same
 * SearchTerm, SelectedLookup and SaveLookups. When SearchTerm receives a different value, the
 * setter calls the browser function scrollToTop with that id, so a new filter starts at the top of
 * the list.
 */
using System;
using System.Linq;
using DataDash.IO.Model.Engine;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;

namespace DataDash.Pages.Lookups.Components
{
    public class LookupItemList : ComponentBase
    {
        private string _searchTerm;

        [Parameter]
        public IOrderedEnumerable<LookupItem> Elements { get; set; }

        [Parameter]
        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                // Blazor reassigns parameters on each parent render; this check keeps an unchanged
                // term from scrolling the list back up.
                if (_searchTerm == value)
                {
                    return;
                }
                _searchTerm = value;
                // The call is started and not awaited, so the setter returns immediately.
                JS.InvokeVoidAsync("scrollToTop", "lookupItems").ConfigureAwait(false);
            }
        }

        [Parameter]
        public Action SaveLookups { get; set; }

        [Parameter]
        public LookupList SelectedLookup { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudList<string>>(0);
            builder.AddAttribute(1, "id", "lookupItems");
            builder.AddAttribute(2, "Style", "height: 95vh; overflow-y: scroll");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(listBuilder =>
            {
                // With no elements the list renders empty.
                if (Elements == null)
                {
                    return;
                }

                foreach (var element in Elements)
                {
                    listBuilder.OpenComponent<LookupItemDisplay>(4);
                    listBuilder.AddAttribute(5, "Item", element);
                    listBuilder.AddAttribute(6, "SearchTerm", SearchTerm);
                    listBuilder.AddAttribute(7, "SelectedLookup", SelectedLookup);
                    listBuilder.AddAttribute(8, "SaveLookups", SaveLookups);
                    listBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }
}
