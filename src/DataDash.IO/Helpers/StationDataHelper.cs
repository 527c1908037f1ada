/*
 * Wraps the station's HTTP endpoints for table data. GetDataAsync fetches a page of rows,
 * GetRowCountAsync counts rows, SetDataAsync updates or inserts one row and DeleteDataAsync
 * removes one. Each call builds a new HttpClient for the station's address and port and sends a
 * GET with every argument in the query string. A successful reply goes to StationResponseHelper to
 * unwrap. Any failure inside the try, including a timeout, is printed to the console and returned
 * as null, -1 or false, so callers must check the return value.
 */
using System.Data;
using System.Net.Http;
using System.Runtime.Serialization.Formatters.Binary;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine;

namespace DataDash.IO.Helpers;

public static class StationDataHelper
{
    /// <summary>
    /// Shared by every call. Type names in the binary payload are resolved through
    /// StationTypeBinder, which is built with the DataSet, SerializationFormat and Version types.
    /// </summary>
    private static readonly BinaryFormatter BinaryFormatter = new() { Binder = new StationTypeBinder(typeof(DataSet), typeof(SerializationFormat), typeof(Version)) };

    public static async Task<DataSet?> GetDataAsync(StationData stationData, string tableName, int? page = null,
        int? pageSize = null,
        string? sortField = null, string sortDirection = null, CriterionCollection? criterion = null)
    {
        using HttpClient client = new HttpClient();
        // The timeout is read from settings on every call, so a changed value applies to the next
        // request. It is set before the try, so a value HttpClient rejects, such as zero seconds,
        // throws to the caller instead of yielding null.
        client.Timeout = TimeSpan.FromSeconds(StationImageHelper.SettingsService.Settings.TimeoutSeconds);
        try
        {
            client.BaseAddress = new Uri("http://" + stationData.Address + ":" + stationData.Port);
            // Optional parts are appended only when given: page 2, pageSize 50 and no sort or
            // criteria yield /GetData?Table=T&PageNumber=2&RowsPerPage=50. Criteria are added
            // through their string form, and only when the collection is not empty.
            var response = await client.GetAsync("/GetData?Table=" + tableName
                                                 + (page.HasValue ? $"&PageNumber={page}" : "")
                                                 + (pageSize.HasValue ? $"&RowsPerPage={pageSize}" : "")
                                                 + (sortField != null ? $"&SortField=" + sortField : "")
                                                 + (sortDirection != null ? "&SortDirection=" + sortDirection : "")
                                                 + (criterion != null && criterion.Count > 0
                                                     ? $"&Criteria={criterion}"
                                                     : ""));

            if (response.IsSuccessStatusCode)
            {
                var engResponse = await StationResponseHelper.ExtractResponseAsync(response);
                if (engResponse != null)
                {
                    var responseStream = await StationResponseHelper.ContentAsStream(engResponse);
                    if (responseStream != null)
                    {
                        // Rewinds the stream to its start before deserializing. The as cast turns
                        // a payload that is not a DataSet into null.
                        responseStream.Position = 0;
                        return BinaryFormatter.Deserialize(responseStream) as DataSet;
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

    public static async Task<int> GetRowCountAsync(StationData stationData, string tableName,
        CriterionCollection? criterion = null)
    {
        using HttpClient client = new HttpClient();
        client.Timeout = TimeSpan.FromSeconds(StationImageHelper.SettingsService.Settings.TimeoutSeconds);
        try
        {
            client.BaseAddress = new Uri("http://" + stationData.Address + ":" + stationData.Port);
            var response = await client.GetAsync("/GetRowCount?Table=" + tableName
                                                 + (criterion != null && criterion.Count > 0
                                                     ? $"&Criteria={criterion}"
                                                     : ""));

            if (response.IsSuccessStatusCode)
            {
                var engResponse = await StationResponseHelper.ExtractResponseAsync(response);
                if (engResponse != null)
                {
                    // If Data is not an integer, int.Parse throws and the catch returns -1. So -1
                    // marks failure, apart from a real count of zero.
                    return int.Parse(engResponse.Data);
                }
            }
        }
        catch (Exception ex)
        {
            Console.Out.WriteLine(ex.Message);
        }

        return -1;
    }

    public static async Task<bool> SetDataAsync(StationData stationData, string tableName,
        IEnumerable<string> columns, object[]? oldData, object[] newData, bool insert = false)
    {
        using HttpClient client = new HttpClient();
        client.Timeout = TimeSpan.FromSeconds(StationImageHelper.SettingsService.Settings.TimeoutSeconds);
        try
        {
            client.BaseAddress = new Uri($"http://{stationData.Address}:{stationData.Port}");
            var colArray = columns as string[] ?? columns.ToArray();
            // Each column becomes a pair of parameters taken from the same index in oldData and
            // newData. Columns Id and Name with old [5, null] and new [5, "Bob"] give
            // Id_OLD=5&Id_NEW=5, then Name_OLD holding the escaped [NULL] marker and Name_NEW=Bob.
            // When oldData is null, every _OLD value is the marker. A newData shorter than columns
            // throws, and the call returns false.
            var response = await client.GetAsync("/SetData?Table=" + tableName + "&" + string.Join("&",
                columns.Select((field, index) => new Tuple<string, object?, object>(field, oldData?[index], newData[index]))
                    .Select(tup => $"{tup.Item1}_OLD={Uri.EscapeDataString(tup.Item2?.ToString() ?? "[NULL]")}&{tup.Item1}_NEW={Uri.EscapeDataString(tup.Item3?.ToString() ?? "[NULL]")}")) + "&Insert=" + (insert ? "True" : "False"));

            if (response.IsSuccessStatusCode)
            {
                var engResponse = await StationResponseHelper.ExtractResponseAsync(response);
                if (engResponse != null)
                {
                    return engResponse.Status == 1;
                }
            }
        }
        catch (Exception ex)
        {
            Console.Out.WriteLine(ex.Message);
        }

        return false;
    }
    
    public static async Task<bool> DeleteDataAsync(StationData stationData, string tableName,
        IEnumerable<string> columns, object[] oldData)
    {
        using HttpClient client = new HttpClient();
        client.Timeout = TimeSpan.FromSeconds(StationImageHelper.SettingsService.Settings.TimeoutSeconds);
        try
        {
            client.BaseAddress = new Uri($"http://{stationData.Address}:{stationData.Port}");
            // Builds one _OLD parameter per column to identify the row, skipping columns whose
            // value is a DateTime. Null values are kept and sent as the escaped [NULL] marker.
            var response = await client.GetAsync("/DeleteData?Table=" + tableName + "&" + string.Join("&",
                columns.Select((field, index) => new Tuple<string, object>(field, oldData[index]))
                    .Where(tup => tup.Item2?.GetType() != typeof(DateTime))
                    .Select(tup => tup.Item1 + "_OLD=" + Uri.EscapeDataString(tup.Item2?.ToString() ?? "[NULL]"))));

            if (response.IsSuccessStatusCode)
            {
                var engResponse = await StationResponseHelper.ExtractResponseAsync(response);
                if (engResponse != null)
                {
                    return engResponse.Status == 1;
                }
            }
        }
        catch (Exception ex)
        {
            Console.Out.WriteLine(ex.Message);
        }

        return false;
    }
}
