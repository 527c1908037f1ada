/*
 * Polls a station's screen image over TCP and hands the decompressed bytes to subscribers.
 * Subscribe reuses one observable per station, and each poll goes through GetImageBufferAsync.
 * That method serves a cached image younger than one second, or else fetches a new one with
 * ObtainImageBuffer. Cache and ObservableCache are static and shared by all callers.
 * SettingsService must be assigned before a subscription starts, since the repeat delay reads the
 * frame rate from it.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using DataDash.IO.Services;
using LZ4;
using Microsoft.Extensions.DependencyInjection;
using System.Reactive.Linq;
using System;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using DataDash.IO.Model;

namespace DataDash.IO.Helpers;

public static class StationImageHelper
{
    #region Constants

    // ms
    private const int AgeOutTime = 1000;

    #endregion

    #region Private Fields

    /// <summary>
    /// Holds each station's last image with the time it was stored; only non-null images are
    /// written here, apart from the marker that Clear stores.
    /// </summary>
    private static readonly ConcurrentDictionary<StationData, Tuple<DateTime, byte[]?>> Cache = new();

    private static readonly ConcurrentDictionary<StationData, IObservable<byte[]?>> ObservableCache = new();

    #endregion

    #region Public Properties

    public static SettingsService SettingsService { get; set; }

    public static StationsService StationsService { get; set; }

    #endregion

    #region Public Methods

    public static void Clear(StationData stationData)
    {
        // The entry is stamped with the current time, so for the next second GetImageBufferAsync
        // returns these marker bytes instead of contacting the station.
        Cache[stationData] = new Tuple<DateTime, byte[]?>(DateTime.Now, "no-image"u8.ToArray());
    }

    public static byte[] LastCachedImage(StationData stationData)
    {
        if (Cache.TryGetValue(stationData, out var imageData))
        {
            return imageData.Item2 ?? [];
        }

        return [];
    }

    private static byte[] GetScreenEndPoint(StationData stationData)
    {
        return "GET /READSCREEN?AssemblyVersion=3.0.8\r\n\r\n"u8.ToArray();
    }

    #endregion

    #region Subscribe

    public static Task<IDisposable> Subscribe(StationData stationData, Action<byte[]?> onNext)
    {
        if (!ObservableCache.ContainsKey(stationData))
            ObservableCache[stationData] = CreateObservable(stationData);

        // Without Publish, each subscription runs its own polling loop; the shared Cache keeps
        // them from all reaching the station within the same second.
        return Task.FromResult(ObservableCache[stationData].Subscribe(onNext));
    }

    private static IObservable<byte[]?> CreateObservable(StationData stationData)
    {
        // The repeat delay is 1/FramesPerSecond seconds, for example 0.1 s at 10. A failed fetch
        // returns null rather than throwing, so subscribers receive null and polling goes on at
        // that rate instead of waiting the 10 s retry delay.
        return Observable
            .FromAsync(() => GetImageBufferAsync(stationData))
            .RetryWhen(ex => ex.Delay(TimeSpan.FromSeconds(10.0))) // Delay for 10 seconds before retrying in case of failures
            .RepeatWhen(obs => obs.Delay(TimeSpan.FromSeconds(1.0 / SettingsService.Settings.FramesPerSecond)));
    }

    public static async Task<byte[]?> GetImageBufferAsync(StationData stationData)
    {
        if (Cache.TryGetValue(stationData, out var imageTuple))
        {
            var age = DateTime.Now.Subtract(imageTuple.Item1).TotalMilliseconds;
            if (age < AgeOutTime && imageTuple.Item2 != null)
                return imageTuple.Item2;
        }

        var imageBuffer = await stationData.ObtainImageBuffer();
        if (imageBuffer != null)
        {
            Cache[stationData] = new Tuple<DateTime, byte[]?>(DateTime.Now, imageBuffer);
            return imageBuffer;
        }

        return null;
    }

    #endregion

    private static async Task<byte[]?> ObtainImageBuffer(this StationData stationData)
    {
        using var client = new TcpClient { ReceiveTimeout = 5000, SendTimeout = 5000 };

        try
        {
            await client.ConnectAsync(stationData.Address, stationData.Port);
            await using var networkStream = client.GetStream();

            var br = new BinaryReader(networkStream);
            var endpoint = GetScreenEndPoint(stationData);
            networkStream.Write(endpoint, 0, endpoint.Length);

            // The reply is framed as a little-endian 4-byte length followed by that many
            // LZ4-compressed bytes; these synchronous reads are bounded by the 5000 ms receive
            // timeout.
            var size = br.ReadInt32();

            var response = br.ReadBytes(size);
            using var stream = new MemoryStream(response);

            await using var lz4Stream = new LZ4Stream(stream, LZ4StreamMode.Decompress);
            using var output = new MemoryStream();
            await lz4Stream.CopyToAsync(output);

            return output.ToArray();
        }
        catch
        {
            // ignored
        }

        return null;
    }
}
