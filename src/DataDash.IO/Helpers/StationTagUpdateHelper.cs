/*
 * Polls a station's tag groups over raw TCP and emits the tags whose values changed. Each poll
 * sends one GET-style request per group and reads the reply up to a blank line. It extracts and
 * decodes the reply's ObjectData with StationResponseHelper, then deserializes a TagGroup from it.
 * GetValuesAsync compares the results with TagCache, which holds the last value seen per tag path.
 * The first poll, and the poll after any new subscription, emit every tag; later polls emit only
 * new or changed ones. One published observable per station serves all its subscribers.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using DataDash.IO.Extensions;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine;
using DataDash.IO.Model.Engine.Data;
using AlveZa.Components.Tags;

namespace DataDash.IO.Helpers;

public static class StationTagUpdateHelper
{
    private const string HttpMessageSuffix = "\r\n\r\n";
    /// <summary>
    /// Ends with the blank line that closes the request; the group name is inserted as given.
    /// </summary>
    private static string RequestText(string groupName) => "GET /Read?TagScope=TAGGROUP&GROUPNAME=" + groupName + HttpMessageSuffix;
    private static readonly ConcurrentDictionary<StationData, IObservable<IEnumerable<TagValue>>> ObservableCache = new();
    private static readonly ConcurrentDictionary<StationData, Dictionary<string, string>> TagCache = new();
    /// <summary>
    /// The binder is given the types that a TagGroup payload is expected to contain.
    /// </summary>
    private static readonly BinaryFormatter Formatter = new()
    {
        Binder = new StationTypeBinder(typeof(TagGroup), typeof(TagCollection), typeof(Tag), typeof(Tag.Tag_Type), typeof(DictionaryEntry), typeof(object))
    };
    /// <summary>
    /// Seconds between the end of one poll and the start of the next; the value is read when a
    /// station's polling starts.
    /// </summary>
    public static int Interval { get; set; } = 5;

    public static IDisposable Subscribe(StationData stationData, XmlTagGroups xmlTagGroups,
        Action<IEnumerable<TagValue>> onNext)
    {
        if (!ObservableCache.ContainsKey(stationData))
            ObservableCache[stationData] = CreateObservable(stationData, xmlTagGroups);

        // Tag State every time we connect because we need a full refresh of the tags
        if (TagCache.TryGetValue(stationData, out var tagState))
            lock (tagState) tagState.Clear();

        return ObservableCache[stationData].Subscribe(onNext);
    }

    private static IObservable<IEnumerable<TagValue>> CreateObservable(StationData stationData,
        XmlTagGroups xmlTagGroups)
    {
        return Observable
            .FromAsync(() => GetValuesAsync(stationData, xmlTagGroups))
            .RetryWhen(ex => ex.Delay(TimeSpan.FromSeconds(2))) // Delay before retrying in case of failures
            .RepeatWhen(obs => obs.Delay(TimeSpan.FromSeconds(Interval)))
            // One poll for all of a station's subscribers, so they see the same changes.
            .Publish().RefCount();
    }

    private static async Task<IEnumerable<TagValue>> GetValuesAsync(StationData stationData,
        XmlTagGroups xmlTagGroups)
    {
        var tags = new List<Tag>();
        // Getting all tag groups
        foreach (var xmlTagGroup in xmlTagGroups.TagGroup)
        {
            var tagGroup = await ReadTagGroupAsync(stationData, xmlTagGroup);
            if (tagGroup != null)
                tags.AddRange(tagGroup.Tags.Values.Cast<Tag>());
        }

        // An empty result leaves TagCache untouched, so a station that answers later still goes
        // through the first-poll path.
        if (!tags.Any())
            return [];

        // Convert tags to TagVales
        var tagValues = tags
            .Select(tag => new TagValue(tag.FullName, tag.Alias, tag.Value?.ToString()))
            .ToList();

        // If it's completely new tagState
        if (!TagCache.ContainsKey(stationData))
        {
            // ToDictionary throws on a repeated tag path, which fails this poll and retries it
            // after two seconds.
            var newTagState = tagValues
                .Where(tagValue => tagValue?.FullPath != null)
                .ToDictionary(tagValue => tagValue.FullPath, tagValue => tagValue.Value);

            TagCache[stationData] = newTagState;
            return tagValues;
        }

        // if the tagState already exists we find the new and changed tags
        if (TagCache.TryGetValue(stationData, out var tagState))
        {
            var changedTags = new List<TagValue>();
            // Locked because Subscribe may clear the same dictionary while a poll compares against
            // it; a cleared dictionary makes every tag count as new here.
            lock (tagState)
            foreach (var tagValue in tagValues)
            {
                if (!tagState.ContainsKey(tagValue.FullPath))
                {
                    changedTags.Add(tagValue);
                    tagState[tagValue.FullPath] = tagValue.Value;
                    continue;
                }

                if (tagState[tagValue.FullPath] != tagValue.Value)
                {
                    changedTags.Add(tagValue);
                    tagState[tagValue.FullPath] = tagValue.Value;
                }
            }

            // Tags missing from this poll stay in tagState and are not reported.
            return changedTags;
        }

        return [];
    }

    private static async Task<TagGroup?> ReadTagGroupAsync(StationData stationData, XmlTagGroup tagGroup)
    {
        using TcpClient client = new();
        // Any connection or read failure, or an unexpected ObjectClass, ends the whole poll, and
        // RetryWhen tries again after two seconds.
        await client.ConnectAsync(stationData.Address, stationData.Port);

        await using var clientStream = client.GetStream();
        var requestMsg = Encoding.UTF8.GetBytes(RequestText(tagGroup.GroupName));
        await clientStream.WriteAsync(requestMsg);

        using var sr = new StreamReader(clientStream);
        // Only text before the first "\r\n\r\n" is parsed, so the whole reply, encoded data
        // included, must come before it.
        var response = sr.ReadUntil(HttpMessageSuffix);

        var responseData = await StationResponseHelper.ExtractResponseAsync(response);

        if (responseData != null)
        {
            var dataStream = await StationResponseHelper.ContentAsStream(responseData);
            if (dataStream != null)
            {
                if (responseData.ObjectClass == "AlveZa.Components.Tags.TagGroup")
                    return Formatter.Deserialize(dataStream) as TagGroup;

                throw new IOException("Non TagGroup response received: " + responseData.ObjectClass);
            }
        }

        return null;
    }
}
