/*
 * Shows the display text of a station's message lookup entry, styled with that entry's background
 * and text colours. Setting StationData starts a background fetch of engine data. When the data
 * arrives, the EngineData setter finds the first lookup list whose description contains "Message"
 * and subscribes to the tag at that list's first source path. Each tag value that parses as a
 * double is matched against the list's item values, and a match becomes Item, which rebuilds the
 * style string and requests a re-render; Dispose ends the subscription.
 */
using DataDash.IO.Extensions;
using DataDash.IO.Helpers;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine;
using DataDash.IO.Model.Engine.Data;
using DataDash.IO.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DataDash.Pages.Stations.Components
{
    public class StationMessageLookup : ComponentBase, IDisposable
    {
        private StationEngineData _engineData;
        private LookupItem _item;
        private IDisposable _observer;
        private StationData _stationData;

        public StationMessageLookup()
        {
            // This placeholder stays until a tag value matches a lookup item, and assigning it
            // through Item rather than _item also builds ColorStyling for it.
            Item = new LookupItem() { Display = "No Message Available", Background = -998881145, Color = -1};
        }

        [Inject] private EngineDataService EngineDataService { get; set; }

        [Parameter]
        public StationData StationData
        {
            get => _stationData;
            set
            {
                _stationData = value;
                // The fetch is not awaited, so EngineData can be set after the first render has
                // already shown the placeholder.
                Task.Run(async () => EngineData = await EngineDataService.Get(_stationData));
            }
        }

        private StationEngineData EngineData
        {
            get => _engineData;
            set
            {
                _engineData = value;
                var list = _engineData?.IdLookups?.LookupLists.FirstOrDefault(list => list.Description.Contains("Message"));
                if (list is not null)
                {
                    string path = list.SourceList[0].Path;
                    // The ??= keeps only the first subscription, so later StationData or engine
                    // data changes do not subscribe to a different path.
                    _observer ??= StationTagHelper.Subscribe(_stationData, path, OnNext);
                }
            }
        }

        public LookupItem Item { get => _item; set {
                _item = value;

                if (_item is not null)
                {
                    ColorStyling = $"background-color: {_item.Background.GetHexFromRgba8()}; color: {_item.Color.GetHexFromRgba8()}";
                }
                else
                {
                    ColorStyling = string.Empty;
                }
            } }

        private string ColorStyling { get; set; }

        public void Dispose()
        {
            _observer?.Dispose();
        }

        private void OnNext(TagValue tagValue)
        {           
            if (tagValue?.Value is not null && double.TryParse(tagValue.Value, out double val))
            {
                // The list is searched again for each value rather than cached, so it always
                // reflects the current _engineData.
                var list = _engineData?.IdLookups?.LookupLists.FirstOrDefault(list => list.Description.Contains("Message"));
                // The match uses exact double equality: a tag value "3" parses to 3.0 and matches
                // an item whose Value is 3, while a value with no matching item leaves the
                // previous Item displayed.
                var item = list?.Items.FirstOrDefault(item => item.Value == val);
                if (item is not null)
                {
                    Item = item;
                    // OnNext can run off the renderer's thread, so the re-render goes through
                    // InvokeAsync.
                    InvokeAsync(StateHasChanged);
                }              
            }

        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudElement>(0);
            builder.AddAttribute(1, "Style", ColorStyling);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudText>(3);
                content.AddAttribute(4, "Typo", Typo.h6);
                content.AddAttribute(5, "Align", Align.Center);
                content.AddAttribute(6, "Style", "text-overflow: ellipsis; white-space: nowrap; overflow: clip; padding: 0 8px");
                content.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, Item?.Display)));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
