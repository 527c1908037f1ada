using Bunit;
using DataDash.IO;
using DataDash.IO.Model;
using DataDash.IO.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;

namespace DataDash.Tests;

/// <summary>
/// A bUnit context with MudBlazor's services, loose JS interop and DataDash's services joined as
/// Program joins them, with its own datadash.db, against the in-process station stand-in.
/// </summary>
[Collection("Station")]
public abstract class PageTest : IAsyncLifetime
{
    protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    protected PageTest(StationFixture station)
    {
        Station = station;
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("datadash-page").FullName);
        Context.JSInterop.Mode = JSRuntimeMode.Loose;
        Context.Services.AddMudServices();
        Context.Services.AddDataDashServices();
        Context.Render<MudPopoverProvider>();
        Context.Render<MudSnackbarProvider>();
        Dialogs = Context.Render<MudDialogProvider>();
    }

    /// <summary>
    /// The providers are the ones MainLayout renders; dialogs appear in this one's markup.
    /// </summary>
    protected IRenderedComponent<MudDialogProvider> Dialogs { get; }

    protected BunitContext Context { get; } = new();

    protected StationFixture Station { get; }

    protected StationsService StationsService => Context.Services.GetRequiredService<StationsService>();

    protected NavigationManager Navigation => Context.Services.GetRequiredService<NavigationManager>();

    protected StationData AddStation(string lineName = "Line A")
    {
        var stationData = Station.NewStation();
        stationData.LineName = lineName;
        StationsService.TryUpsert(stationData);
        return stationData;
    }

    /// <summary>
    /// Retries an assertion on what the station holds, which changes without a render.
    /// </summary>
    protected static void Eventually(Action assertion)
    {
        for (var deadline = DateTime.Now + Wait; ; Thread.Sleep(200))
        {
            try
            {
                assertion();
                return;
            }
            catch (Exception) when (DateTime.Now < deadline)
            {
            }
        }
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await Context.DisposeAsync();
}
