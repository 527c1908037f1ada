/*
 * Keeps each station's engine data in memory, keyed by StationData, and loads it through
 * StationEngineDataEx.Load on the first request for that station.
 */
using System.Collections.Concurrent;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine.Data;

namespace DataDash.IO.Services;

public class EngineDataService
{
    private readonly ConcurrentDictionary<StationData, StationEngineData> _engineData = new();

    public async Task<StationEngineData> Get(StationData stationData)
    {
        if (_engineData.TryGetValue(stationData, out var data))
            return data;

        var stationEngineData = await StationEngineDataEx.Load(stationData);
        _engineData[stationData] = stationEngineData;
        return stationEngineData;
    }

    /// <summary>
    /// Stations load one after another, and each result replaces any cached entry for that station,
    /// so this also refreshes data already held.
    /// </summary>
    public async void LoadData(params StationData[] stations)
    {
        foreach (var stationData in stations)
        {
            _engineData[stationData] = await StationEngineDataEx.Load(stationData);
        }
    }
}
