// Stand-in for the engine of an assembly-line station, which can't be had here. It answers, on one
// TCP port, the requests that DataDash.IO sends, and does the work on the files of its data folder:
// the engine's config files, the tables in Tables/ (DataSet XML with schema) and screen.png.
using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml.Linq;
using AlveZa;
using AlveZa.Components.Tags;
using LZ4;

namespace StationStandIn;

public class StationServer
{
    private const string ConfigPrefix = "%%SPECIAL::CONFIGURATIONDATAPATH%%";
    private const string Blank = "\r\n\r\n";

#pragma warning disable SYSLIB0011
    private static readonly BinaryFormatter Formatter = new();
#pragma warning restore SYSLIB0011

    private readonly string _dataFolder;
    private readonly TcpListener _listener;
    private readonly TagList _tags;
    private readonly object _lock = new();

    public StationServer(int port, string dataFolder)
    {
        _dataFolder = dataFolder;
        _tags = LoadTags();
        _listener = new TcpListener(IPAddress.Loopback, port);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Start()
    {
        _listener.Start();
        _ = AcceptAsync();
    }

    public void Stop() => _listener.Stop();

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return; // Stop closed the listener.
            }

            _ = ServeAsync(client);
        }
    }

    /// <summary>
    /// Both kinds of request end with a blank line: HttpClient's GETs, answered as HTTP, and the bare
    /// request lines sent over a TcpClient, answered with the body alone.
    /// </summary>
    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var received = new MemoryStream();
            var buffer = new byte[65536];
            string request;
            do
            {
                var read = await stream.ReadAsync(buffer);
                if (read == 0) return;
                received.Write(buffer, 0, read);
                request = Encoding.UTF8.GetString(received.GetBuffer(), 0, (int)received.Length);
            } while (!request.Contains(Blank));

            var requestLine = request[..request.IndexOf("\r\n", StringComparison.Ordinal)].Split(' ');
            var isHttp = requestLine.Length > 2 && requestLine[2].StartsWith("HTTP/");
            var target = requestLine[1].Split('?', 2);
            var query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in target.Length > 1 ? target[1].Split('&') : [])
            {
                var keyValue = pair.Split('=', 2);
                query[Uri.UnescapeDataString(keyValue[0])] = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1]) : "";
            }

            byte[] body;
            try
            {
                lock (_lock)
                {
                    body = Answer(target[0].ToUpperInvariant(), query);
                }
            }
            catch (Exception ex)
            {
                body = Envelope(0, "System.String", ex.GetType().Name);
            }

            if (isHttp)
            {
                await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: {body.Length}\r\nConnection: close{Blank}"));
                await stream.WriteAsync(body);
            }
            else
            {
                await stream.WriteAsync(body);
                if (target[0].ToUpperInvariant() != "/READSCREEN") await stream.WriteAsync(Encoding.ASCII.GetBytes(Blank));
            }
        }
    }

    private byte[] Answer(string path, Dictionary<string, string> query)
    {
        switch (path)
        {
            case "/STATUS":
                return Envelope(1, "System.String", "System Connection Status:1");
            case "/GETFILE":
                var file = Path.Combine(_dataFolder, query["Path"].Replace(ConfigPrefix, ""));
                return File.Exists(file)
                    ? Envelope(1, "System.Byte[]", Pack(File.ReadAllBytes(file), stream => new GZipStream(stream, CompressionLevel.Optimal)), true)
                    : Envelope(0, "System.Byte[]", "");
            case "/GETDATA":
                return Envelope(1, "System.Data.DataSet", Pack(GetData(query), stream => new LZ4Stream(stream, LZ4StreamMode.Compress)), true);
            case "/GETROWCOUNT":
                return Envelope(1, "System.Int32", LoadTable(query["Table"]).Rows.Count.ToString());
            case "/SETDATA":
                return SetData(query);
            case "/DELETEDATA":
                var table = LoadTable(query["Table"]);
                var deleted = Matching(table, query).ToList();
                deleted.ForEach(table.Rows.Remove);
                SaveTable(table);
                return Envelope(deleted.Count > 0 ? 1 : 0, "System.Int32", deleted.Count.ToString());
            case "/READ" when query["TagScope"] == "TAGGROUP":
                var group = _tags.TagGroups[query["GROUPNAME"]];
                return group == null
                    ? Envelope(0, typeof(TagGroup).FullName!, "")
                    : Envelope(1, typeof(TagGroup).FullName!, Pack(group, null));
            case "/READ":
                var tag = _tags.Tag(query["TAGNAME"]);
                return tag == null ? Envelope(0, "System.String", "") : Envelope(1, "System.String", tag.Value?.ToString() ?? "");
            case "/WRITE":
                var written = "";
                foreach (var (name, value) in query.Where(pair => !pair.Key.Equals("WRITESTYLE", StringComparison.OrdinalIgnoreCase)))
                {
                    var target = _tags.Tag(name);
                    if (target == null) return Envelope(0, "System.String", "");
                    target.Value = value;
                    written = target.Value?.ToString() ?? "";
                }
                return Envelope(1, "System.String", written);
            case "/UPDATEENVIRONMENTITEM":
                var environmentFile = Path.Combine(_dataFolder, "Environment.xml");
                var environment = XDocument.Load(environmentFile);
                var item = environment.Root!.Elements()
                    .FirstOrDefault(element => element.Elements().Any(child => child.Name.LocalName == "Name" && child.Value == query["ITEMNAME"]));
                if (item == null) return Envelope(0, "System.String", "");
                item.SetElementValue(item.Name.Namespace + "Value", query["ITEMVALUE"]);
                environment.Save(environmentFile);
                return Envelope(1, "System.String", query["ITEMVALUE"]);
            case "/READSCREEN":
                var packed = new MemoryStream();
                using (var lz4 = new LZ4Stream(packed, LZ4StreamMode.Compress))
                    lz4.Write(File.ReadAllBytes(Path.Combine(_dataFolder, "screen.png")));
                var screen = packed.ToArray();
                return [..BitConverter.GetBytes(screen.Length), ..screen];
            case "/PUTFILE":
                var beltaDorFile = (BeltaDorFile)Formatter.Deserialize(new MemoryStream(Convert.FromBase64String(query["File"])));
                File.WriteAllBytes(Path.Combine(_dataFolder, Path.GetFileName(beltaDorFile.Name)), beltaDorFile.FileBytes);
                return Envelope(1, "System.String", beltaDorFile.Name);
        }

        return Envelope(0, "System.String", "Unknown request " + path);
    }

    private DataSet GetData(Dictionary<string, string> query)
    {
        var table = LoadTable(query["Table"]);
        if (query.TryGetValue("SortField", out var sortField))
        {
            var descending = query.GetValueOrDefault("SortDirection", "").StartsWith("desc", StringComparison.OrdinalIgnoreCase);
            table.DefaultView.Sort = sortField + (descending ? " DESC" : " ASC");
        }

        var rows = table.DefaultView.Cast<DataRowView>();
        if (query.TryGetValue("PageNumber", out var page) && query.TryGetValue("RowsPerPage", out var rowsPerPage))
        {
            rows = rows.Skip((int.Parse(page) - 1) * int.Parse(rowsPerPage)).Take(int.Parse(rowsPerPage));
        }

        var result = table.Clone();
        foreach (var row in rows) result.ImportRow(row.Row);
        var dataSet = new DataSet();
        dataSet.Tables.Add(result);
        return dataSet;
    }

    /// <summary>
    /// "[NULL]" stands for null. An insert adds a row of the _NEW values; an update gives them to
    /// the row whose columns equal the _OLD values.
    /// </summary>
    private byte[] SetData(Dictionary<string, string> query)
    {
        var table = LoadTable(query["Table"]);
        var row = query.GetValueOrDefault("Insert") == "True" ? table.NewRow() : Matching(table, query).FirstOrDefault();
        if (row == null) return Envelope(0, "System.Int32", "0");

        foreach (DataColumn column in table.Columns)
        {
            if (query.TryGetValue(column.ColumnName + "_NEW", out var text))
            {
                row[column] = text == "[NULL]" || (text == "" && column.DataType != typeof(string))
                    ? DBNull.Value
                    : Convert.ChangeType(text, column.DataType, CultureInfo.CurrentCulture);
            }
        }

        // A repeated key throws ConstraintException here, which answers status 0.
        if (row.RowState == DataRowState.Detached) table.Rows.Add(row);
        SaveTable(table);
        return Envelope(1, "System.Int32", "1");
    }

    private static IEnumerable<DataRow> Matching(DataTable table, Dictionary<string, string> query) =>
        table.Rows.Cast<DataRow>().Where(row => table.Columns.Cast<DataColumn>()
            .Where(column => query.ContainsKey(column.ColumnName + "_OLD"))
            .All(column => query[column.ColumnName + "_OLD"] is var text
                           && (text == "[NULL]" ? row[column] is DBNull : row[column].ToString() == text)));

    private string TablePath(string name) => Path.Combine(_dataFolder, "Tables", name + ".xml");

    /// <summary>
    /// The table's KeyField in Table.xml is its primary key, so an insert may not repeat it.
    /// </summary>
    private DataTable LoadTable(string name)
    {
        var dataSet = new DataSet();
        dataSet.ReadXml(TablePath(name), XmlReadMode.ReadSchema);
        var table = dataSet.Tables[0];
        var keyField = XDocument.Load(Path.Combine(_dataFolder, "Table.xml")).Root!.Elements("Table")
            .FirstOrDefault(config => (string?)config.Element("Name") == name)?
            .Element("KeyField")?.Element("Name")?.Value;
        if (keyField != null) table.PrimaryKey = [table.Columns[keyField]!];
        return table;
    }

    private void SaveTable(DataTable table) => table.DataSet!.WriteXml(TablePath(table.TableName), XmlWriteMode.WriteSchema);

    /// <summary>
    /// The live tag table, built with AlveZa's own TagGroup from the rows of TagGroup.xml and Tag.xml.
    /// </summary>
    private TagList LoadTags()
    {
        var tags = new DataTable();
        tags.Columns.Add("Name");
        tags.Columns.Add("GroupName");
        tags.Columns.Add("Source");
        tags.Columns.Add("TagType", typeof(int));
        tags.Columns.Add("BitPos", typeof(int));
        tags.Columns.Add("Alias");
        tags.Columns.Add("InitialValue", typeof(object));
        foreach (var tag in XDocument.Load(Path.Combine(_dataFolder, "Tag.xml")).Root!.Elements("TAG"))
        {
            tags.Rows.Add((string?)tag.Element("Name"), (string?)tag.Element("GroupName"), (string?)tag.Element("Source") ?? "",
                (int)tag.Element("TagType")!, (int?)tag.Element("BitPos") ?? 0,
                (object?)(string?)tag.Element("Alias") ?? DBNull.Value, (object?)(string?)tag.Element("InitialValue") ?? DBNull.Value);
        }

        var groups = new DataTable();
        groups.Columns.Add("GroupName");
        groups.Columns.Add("GroupSource");
        groups.Columns.Add("PollFrequency", typeof(long));
        var tagList = new TagList();
        foreach (var group in XDocument.Load(Path.Combine(_dataFolder, "TagGroup.xml")).Root!.Elements("TAGGROUP"))
        {
            var row = groups.Rows.Add((string?)group.Element("GroupName"), (string?)group.Element("GroupSource") ?? "",
                (long?)group.Element("PollFrequency") ?? 0);
            tagList.TagGroups.Add(new TagGroup(row, tags.Rows.Cast<DataRow>().Where(tag => (string)tag["GroupName"] == (string)row["GroupName"]).ToArray()));
        }

        return tagList;
    }

    /// <summary>
    /// The base64 of the BinaryFormatter-serialized value, compressed when a compressor is given.
    /// </summary>
    private static string Pack(object value, Func<Stream, Stream>? compress)
    {
        var output = new MemoryStream();
        using (var target = compress?.Invoke(output) ?? output)
        {
            Formatter.Serialize(target, value);
        }

        return Convert.ToBase64String(output.ToArray());
    }

    private static byte[] Envelope(int status, string objectClass, string data, bool compressed = false) =>
        Encoding.UTF8.GetBytes($"<ResponseStatus>{status}</ResponseStatus><ObjectCompressed>{compressed}</ObjectCompressed>" +
                               $"<ObjectClass>{objectClass}</ObjectClass><ObjectData>{data}</ObjectData>");
}
