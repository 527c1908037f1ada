using DataDash.IO;
using DataDash.IO.Model;
using Microsoft.Extensions.DependencyInjection;
using StationStandIn;

namespace DataDash.Tests;

/// <summary>
/// The station stand-in, in-process on a free loopback port over a temporary copy of its data
/// folder, and DataDash's services joined as Program joins them, in a temporary working folder.
/// </summary>
public sealed class StationFixture : IDisposable
{
    public StationFixture()
    {
        var work = Directory.CreateTempSubdirectory("datadash-tests").FullName;
        DataFolder = Path.Combine(work, "data");
        CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), DataFolder);
        Directory.SetCurrentDirectory(work);

        Server = new StationServer(0, DataFolder);
        Server.Start();

        var services = new ServiceCollection();
        services.AddDataDashServices();
        Services = services.BuildServiceProvider();
    }

    public string DataFolder { get; }

    public StationServer Server { get; }

    public IServiceProvider Services { get; }

    /// <summary>
    /// A new station each time, so the helpers' caches, keyed by station, start empty.
    /// </summary>
    public StationData NewStation() => new("Leak Test 1", "127.0.0.1", (ushort)Server.Port, "Line A", StationKind.LeakTest);

    public void Dispose() => Server.Stop();

    internal static void CopyFolder(string from, string to)
    {
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
    }
}

[CollectionDefinition("Station")]
public class StationCollection : ICollectionFixture<StationFixture>;
