/*
 * Keeps an in-memory list of stations copied from the "stations" collection in datadash.db. Each
 * change opens the database, writes, reloads the whole list and raises RefreshRequested so
 * listeners can read Stations again.
 */
using DataDash.IO.Model;
using LiteDB;

namespace DataDash.IO.Services;

public class StationsService : RefreshServiceBase
{
    public StationsService()
    {
        // Shared connection mode lets each short-lived LiteDatabase open the same file that the
        // other services also open.
        using var engineDbContext = new LiteDatabase("filename=datadash.db;connection=shared");
        Stations = engineDbContext
            .GetCollection<StationData>("stations")
            .FindAll()
            .ToList();
    }

    public List<StationData> Stations { get; set; }

    public bool TryUpsert(StationData stationData)
    {
        using var engineDbContext = new LiteDatabase("filename=datadash.db;connection=shared");
        var engineDbContextStations = engineDbContext.GetCollection<StationData>("stations");
        // LiteDB's Upsert returns true for an insert and false for an update of an existing Id.
        var engineDbContextStationsUpsert = engineDbContextStations.Upsert(stationData);

        // A new list is assigned, so references taken earlier still hold the old contents.
        Stations = engineDbContextStations
            .FindAll()
            .ToList();

        RequestRefresh();

        return engineDbContextStationsUpsert;
    }

    public bool TryRemove(StationData stationData)
    {
        using var engineDbContext = new LiteDatabase("filename=datadash.db;connection=shared");
        var engineDbContextStations = engineDbContext.GetCollection<StationData>("stations");
        // Returns false when no station has this Id, yet the reload and refresh still happen.
        var engineDbContextStationsDelete = engineDbContextStations.Delete(stationData.Id);

        Stations = engineDbContextStations
            .FindAll()
            .ToList();

        RequestRefresh();

        return engineDbContextStationsDelete;
    }
}
