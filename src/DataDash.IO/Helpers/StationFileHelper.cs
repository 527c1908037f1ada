/*
 * Moves files between this program and a station. GetFile downloads a file's raw bytes over HTTP
 * and PutFile uploads bytes over a plain TCP socket, while the generic overloads turn those bytes
 * into or out of XML-serialized objects of type T. Downloads unwrap the reply with
 * StationResponseHelper and read the payload with BinaryFormatter as a byte array. Uploads wrap
 * the bytes in a BeltaDorFile, binary-serialize it and send it Base64-encoded in the request line.
 * Errors inside the try blocks are printed and returned as null, default(T) or false.
 */
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine;
using AlveZa;

namespace DataDash.IO.Helpers;

public static class StationFileHelper
{
    private static readonly BinaryFormatter BinaryFormatter = new() { Binder = new StationTypeBinder() };
    private const string ConfigPrefix = "%%SPECIAL::CONFIGURATIONDATAPATH%%";

    public static async Task<T> GetFile<T>(StationData stationData, string filePath, bool prefixConfig = true)
    {
        var data = await GetFile(stationData, filePath, prefixConfig);
        if (data != null)
        {
            // A failed download and XML that does not match T both end in default(T), which is
            // null for class types. Callers cannot tell the two cases apart.
            try
            {
                await using (var ms = new MemoryStream(data))
                {
                    var xs = new XmlSerializer(typeof(T));
                    using (var xr = XmlReader.Create(ms))
                    {
                        return (T)xs.Deserialize(xr);
                    }
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        return default(T);
    }

    public static async Task<byte[]?> GetFile(StationData stationData, string filePath, bool prefixConfig = true)
    {
        using HttpClient client = new HttpClient();
        client.Timeout = TimeSpan.FromSeconds(StationImageHelper.SettingsService.Settings.TimeoutSeconds);
        try
        {
            client.BaseAddress = new Uri("http://" + stationData.Address + ":" + stationData.Port);
            // With prefixConfig true, ConfigPrefix is put in front of filePath, so "Table.xml" is
            // requested as %%SPECIAL::CONFIGURATIONDATAPATH%%Table.xml. Pass false to send
            // filePath unchanged.
            var response = await client.GetAsync("/GetFile?Path=" + (prefixConfig ? ConfigPrefix : "") +
                                                 filePath +
                                                 "&Type=Raw");
            if (response.IsSuccessStatusCode)
            {
                var engResponse = await StationResponseHelper.ExtractResponseAsync(response);
                if (engResponse != null)
                {
                    var responseStream = await StationResponseHelper.ContentAsStream(engResponse);
                    if (responseStream != null)
                    {
                        return BinaryFormatter.Deserialize(responseStream) as byte[];
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.Out.WriteLine(ex.Message);
        }

        return null;
    }

    public static async Task<bool> PutFile<T>(StationData stationData, string fileName, T objectToSave)
    {
        using var ms = new MemoryStream();
        var xs = new XmlSerializer(typeof(T));
        xs.Serialize(ms, objectToSave);
        return await PutFile(stationData, fileName, ms.ToArray());
    }

    public static async Task<bool> PutFile(StationData stationData, string fileName, byte[] bytes)
    {
        using TcpClient client = new TcpClient(stationData.Address, stationData.Port);
        client.SendTimeout = StationImageHelper.SettingsService.Settings.TimeoutSeconds * 1000;
        client.ReceiveTimeout = StationImageHelper.SettingsService.Settings.TimeoutSeconds * 1000;
        try
        {
            var beltadorFile = new BeltaDorFile(Assembly.GetExecutingAssembly().Location)
            {
                Name = fileName, FileBytes = bytes
            };
            var ms = new MemoryStream();
            BinaryFormatter.Serialize(ms, beltadorFile);
            ms.Position = 0;
            var encodedData = Convert.ToBase64String(ms.ToArray());
            await client.Client.SendAsync(
                Encoding.UTF8.GetBytes($"GET /PutFile?File={encodedData} \r\n\r\n"));
            List<byte> data = new List<byte>();
            byte[] buffer = new byte[32768];
            int received;
            // Reads until the station closes the connection and ReceiveAsync returns zero. Every
            // chunk is collected before the whole reply is decoded as UTF-8.
            while ((received = await client.Client.ReceiveAsync(buffer)) > 0)
            {
                data.AddRange(buffer.Take(received));
            }

            client.Close();
            var engResponse = await StationResponseHelper.ExtractResponseAsync(Encoding.UTF8.GetString(data.ToArray()));
            if (engResponse != null)
            {
                return engResponse.Status == 1;
            }
        }
        catch (Exception ex)
        {
            await Console.Out.WriteLineAsync(ex.Message);
        }

        return false;
    }
}
