/*
 * Reads and writes single tag values and environment items on a station through HTTP GET requests.
 * Reads are cached for two seconds per station and tag, under a key built by GetIndexer. Subscribe
 * keeps one polling observable per key that rereads the value every 500 ms. Writes are not cached
 * and leave any cached read in place until it ages out. Every request takes its timeout from
 * StationImageHelper.SettingsService, so that property must be set before the first call.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DataDash.IO.Model;

namespace DataDash.IO.Helpers;

public static class StationTagHelper
{
    #region Constants

    // sec
    private const int AgeOutSeconds = 2;

    #endregion

    #region Private Fields

    /// <summary>
    /// Keyed by the GetIndexer string, so the same tag path on two stations gets two separate
    /// entries.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Tuple<DateTime, TagValue?>> Cache = new();

    private static readonly ConcurrentDictionary<string, IObservable<TagValue>> ObservableCache = new();
    #endregion

    #region Subscribe
    public static IDisposable Subscribe(StationData stationData, string fullTagPath, Action<TagValue> onNext)
    {
        var indexer = GetIndexer(stationData, fullTagPath);

        if (!ObservableCache.ContainsKey(indexer))
            ObservableCache[indexer] = CreateObservable(stationData, fullTagPath);

        return ObservableCache[indexer].Subscribe(onNext);
    }

    private static IObservable<TagValue> CreateObservable(StationData stationData, string fullTagPath)
    {
        return Observable
            .FromAsync(() => GetValueAsync(stationData, fullTagPath))
            .RetryWhen(ex => ex.Delay(TimeSpan.FromSeconds(AgeOutSeconds))) // Delay before retrying in case of failures
            .RepeatWhen(obs => obs.Delay(TimeSpan.FromMilliseconds(500)));
    }

    private static string GetIndexer(StationData stationData, string fullTagPath)
    {
        // Example: station Id 7 and path "Line1.Speed" give "[7]Line1.Speed".
        return $"[{stationData.Id}]{fullTagPath}";
    }
    #endregion


    public static async Task<TagValue?> GetValueAsync(StationData stationData, string fullTagPath)
    {
        var indexer = GetIndexer(stationData, fullTagPath);

        if (Cache.TryGetValue(indexer, out var tagTuple))
        {
            var age = DateTime.Now.Subtract(tagTuple.Item1).TotalSeconds;
            // Null results are cached as well, so a failed read is reported again for up to two
            // seconds.
            if (age < AgeOutSeconds)
                return tagTuple.Item2;
        }

        var tag = await InternalGetValueAsync(stationData, fullTagPath);
        Cache[indexer] = new Tuple<DateTime, TagValue?>(DateTime.Now, tag);
        return tag;
    }

    private static async Task<TagValue?> InternalGetValueAsync(StationData stationData, string fullTagPath)
    {
        // Built before the try, so a missing SettingsService throws out of this method instead of
        // returning null; in a subscription, that leads to a retry after two seconds.
        using var httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(StationImageHelper.SettingsService.Settings.TimeoutSeconds)
        };

        try
        {
            httpClient.BaseAddress = new Uri($"http://{stationData.Address}:{stationData.Port}");
            using var response = await httpClient.GetAsync($"/READ?TAGSCOPE=TAG&TAGNAME={fullTagPath}&VALUEONLY=TRUE");

            var responseData = await StationResponseHelper.ExtractResponseAsync(response);
            // The reply's Data becomes the TagValue's value, and the alias is left null.
            if (responseData != null)
                return new TagValue(fullTagPath, null, responseData.Data);
        }
        catch (Exception)
        {
            //ignore
        }

        return null;
    }

    public static async Task<TagValue?> SetValueAsync(StationData stationData, string fullTagPath, string value)
    {
        using var httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(StationImageHelper.SettingsService.Settings.TimeoutSeconds)
        };

        try
        {
            httpClient.BaseAddress = new Uri($"http://{stationData.Address}:{stationData.Port}");
            // The tag path is the query key and only the value is escaped; the reply's Data is
            // returned as the TagValue's value.
            using var response = await httpClient.GetAsync($"/WRITE?WRITESTYLE=KEYPAIR&{fullTagPath}={Uri.EscapeDataString(value)}");

            var responseData = await StationResponseHelper.ExtractResponseAsync(response);
            if (responseData != null)
                return new TagValue(fullTagPath, null, responseData.Data);
        }
        catch (Exception)
        {
            //ignore
        }

        return null;
    }

    public static async Task<TagValue?> SetEnvironmentValueAsync(StationData stationData, string varName, object value)
    {
        using var httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(StationImageHelper.SettingsService.Settings.TimeoutSeconds)
        };

        try
        {
            httpClient.BaseAddress = new Uri($"http://{stationData.Address}:{stationData.Port}");
            // A null value throws inside the try and so yields null, like any other failure.
            using var response = await httpClient.GetAsync($"/UPDATEENVIRONMENTITEM?ITEMNAME={Uri.EscapeDataString(varName)}&ITEMVALUE={Uri.EscapeDataString(value.ToString())}");

            var responseData = await StationResponseHelper.ExtractResponseAsync(response);
            if (responseData != null)
                return new TagValue(varName, null, responseData.Data);
        }
        catch (Exception)
        {
            //ignore
        }

        return null;
    }
}
