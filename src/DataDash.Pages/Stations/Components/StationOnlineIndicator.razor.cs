/*
 * Renders a dot badge in the Success colour while the station status subscription's latest value
 * is non-null, and in the Error colour otherwise. The first StationData assigned creates the
 * subscription, whose callback updates Online and requests a re-render; Dispose releases it.
 */
using DataDash.IO.Helpers;
using DataDash.IO.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;

namespace DataDash.Pages.Stations.Components
{
    public class StationOnlineIndicator : ComponentBase, IDisposable
    {
        private IDisposable _observer;
        private StationData _stationData;

        [Parameter]
        public StationData StationData
        { get => _stationData; 
            set
            {
                _stationData = value;
                // Only the first station assigned is subscribed; later StationData values are
                // stored but keep the original subscription.
                _observer ??= StationStatusHelper.Subscribe(value, val =>
                {
                    Online = val is not null;
                    InvokeAsync(StateHasChanged);
                });
            } 
        }

        private bool Online { get; set; }

        public void Dispose()
        {
            _observer?.Dispose();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBadge>(0);
            builder.AddAttribute(1, "Dot", true);
            builder.AddAttribute(2, "Class", "align-self-end");
            builder.AddAttribute(3, "Overlap", true);
            builder.AddAttribute(4, "Color", Online ? Color.Success : Color.Error);
            builder.CloseComponent();
        }
    }
}
