/*
 * Polls a station's /Status endpoint over HTTP and hands the ObjectData text to subscribers. Each
 * subscription repeats GetStatusAsync 500 ms after each completion, and GetStatusAsync answers
 * from a per-station cache for two seconds, so roughly every fourth poll reaches the station.
 * Failures, including timeouts, become null, which is cached and emitted like any other status.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DataDash.IO.Extensions;
using DataDash.IO.Model;

namespace DataDash.IO.Helpers;

public static class StationStatusHelper
{
    #region Constants

    // sec
    private const int AgeOutSeconds = 2;

    private const string DataRegex = "(?<=<ObjectData>).*?(?=<\\/ObjectData>)";

    #endregion

    #region Private Fields

    private static readonly ConcurrentDictionary<StationData, Tuple<DateTime, string?>> Cache = new();

    private static readonly ConcurrentDictionary<StationData, IObservable<string>> ObservableCache = new();

    #endregion

    #region Subscribe

    public static IDisposable Subscribe(StationData stationData, Action<string?> onNext)
    {
        if (!ObservableCache.ContainsKey(stationData))
            ObservableCache[stationData] = CreateObservable(stationData);

        return ObservableCache[stationData].Subscribe(onNext);
    }

    private static IObservable<string> CreateObservable(StationData stationData)
    {
        // Only an exception thrown from GetStatusAsync reaches RetryWhen; a failed request already
        // arrives here as null.
        return Observable
            .FromAsync(() => GetStatusAsync(stationData))
            .RetryWhen(ex => ex.Delay(TimeSpan.FromSeconds(AgeOutSeconds))) // Delay before retrying in case of failures
            .RepeatWhen(obs => obs.Delay(TimeSpan.FromMilliseconds(500)));
    }

    public static async Task<string> GetStatusAsync(StationData stationData)
    {
        if (Cache.TryGetValue(stationData, out var statusTuple))
        {
            var age = DateTime.Now.Subtract(statusTuple.Item1).TotalSeconds;
            // A cached null also counts as fresh, so a failed request is repeated to subscribers
            // for up to two seconds.
            if (age < AgeOutSeconds)
                return statusTuple.Item2;
        }

        var status = await GetStationStatusAsync(stationData);
        Cache[stationData] = new Tuple<DateTime, string?>(DateTime.Now, status);
        return status;
    }
    #endregion

    private static async Task<string?> GetStationStatusAsync(StationData stationData)
    {
        try
        {
            // A new client is made for each call, with a 2.5 s timeout; Data is returned only when
            // ResponseStatus, ObjectCompressed and ObjectData were all found.
            using var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(2.5) };
            httpClient.BaseAddress = new Uri($"http://{stationData.Address}:{stationData.Port}");
            using var response = await httpClient.GetAsync("/Status");

            return (await StationResponseHelper.ExtractResponseAsync(response))?.Data;
        }
        catch (Exception)
        {
            // ignore
        }

        return null;
    }
}
