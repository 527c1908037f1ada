/*
 * Pulls the ResponseStatus, ObjectCompressed, ObjectClass and ObjectData values out of a station's
 * XML reply with regular expressions, and turns the ObjectData text into a readable stream.
 * ExtractResponseAsync works on raw text or on an HTTP response, and ContentAsStream then decodes
 * the Data of a response it produced.
 */
using System.Threading.Tasks;
using System;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.IO;
using LZ4;
using DataDash.IO.Model.Engine.Data;

namespace DataDash.IO.Helpers;

public class StationResponseHelper
{
    /// <summary>
    /// Lookbehind and lookahead keep only the text between the tags. The lazy .*? stops at the
    /// first closing tag, and since . skips newlines, the value must sit on one line.
    /// </summary>
    private const string StatusRegex = "(?<=<ResponseStatus>).*?(?=<\\/ResponseStatus>)";
    private const string CompressedRegex = "(?<=<ObjectCompressed>).*?(?=<\\/ObjectCompressed>)";
    private const string ClassRegex = "(?<=<ObjectClass>).*?(?=<\\/ObjectClass>)";
    private const string DataRegex = "(?<=<ObjectData>).*?(?=<\\/ObjectData>)";

    public static async Task<StationEngineResponse?> ExtractResponseAsync(string xml)
    {
        var status = Regex.Match(xml, StatusRegex);
        var compressed = Regex.Match(xml, CompressedRegex);
        var objectClass = Regex.Match(xml, ClassRegex)?.Value;
        var data = Regex.Match(xml, DataRegex);

        // ObjectClass is optional and becomes an empty string when absent; status text that is not
        // an integer, or compressed text other than true or false, makes Convert throw.
        if (status.Success && compressed.Success && data.Success)
        {
            return new StationEngineResponse(
                Convert.ToInt32(status.Value),
                Convert.ToBoolean(compressed.Value),
                objectClass,
                data.Value);
        }

        return null;
    }

    public static async Task<StationEngineResponse?> ExtractResponseAsync(HttpResponseMessage response)
    {
        if (response != null && response.IsSuccessStatusCode)
        {
            var xml = await response.Content.ReadAsStringAsync();
            return await ExtractResponseAsync(xml);
        }

        return null;
    }

    public static async Task<Stream?> ContentAsStream(StationEngineResponse response)
    {
        // Only status 1 carries usable data; any other status yields null rather than a stream.
        if(response.Status != 1) return null;
        var responseBytes = Convert.FromBase64String(response.Data);

        var inputStream = new MemoryStream(responseBytes);
        if (!response.Compressed) return inputStream;

        // emulating the logic for figuring out if the data is GZip or LZ4
        var gzip = ((responseBytes.Length >= 2) && (responseBytes[0] == (byte)31) && (responseBytes[1] == (byte)139));
        await using Stream compressedStream = gzip
            ? new System.IO.Compression.GZipStream(inputStream, System.IO.Compression.CompressionMode.Decompress)
            : new LZ4Stream(inputStream, LZ4StreamMode.Decompress);

        var output = new MemoryStream();
        await compressedStream.CopyToAsync(output);
        // Rewound so the caller reads the decoded bytes from the start; the caller owns and
        // disposes this stream.
        output.Position = 0;
        return output;
    }
}
