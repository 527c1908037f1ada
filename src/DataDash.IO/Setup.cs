/*
 * Registers the DataDash services for dependency injection and hands the same settings and
 * stations instances to StationImageHelper.
 */
using DataDash.IO.Helpers;
using DataDash.IO.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DataDash.IO;

public static class Setup
{
    public static void AddDataDashServices(this IServiceCollection services)
    {
        // Built here, so the database is read at once and the container and helper share one
        // instance each.
        var settingsService = new SettingsService();
        var stationsService = new StationsService();
        services.AddSingleton(settingsService);
        services.AddSingleton(stationsService);
        // The container builds this one when it is first resolved.
        services.AddSingleton<EngineDataService>();

        StationImageHelper.SettingsService = settingsService;
        StationImageHelper.StationsService = stationsService;
    }
}
