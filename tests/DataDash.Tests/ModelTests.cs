/*
 * Unit tests that need no station. They cover the recipe design parser reading RecipeDesign.xaml
 * against the Recipes table in Table.xml, and StationResponseHelper.ContentAsStream unpacking
 * base64 content that is plain, gzip or LZ4. They also cover the hex colour conversions and how
 * TagValue splits and compares tag paths. Response builds the StationEngineResponse these content
 * tests feed in, compressing the bytes first when given a compressor.
 */
using System.IO.Compression;
using System.Xml.Linq;
using System.Xml.Serialization;
using DataDash.IO.Extensions;
using DataDash.IO.Helpers;
using DataDash.IO.Model;
using DataDash.IO.Model.Engine;
using DataDash.IO.Model.Engine.Data;
using DataDash.IO.Recipe;
using LZ4;

namespace DataDash.Tests;

public class ModelTests
{
    [Fact]
    public void RecipeDesignParserReadsTabsGroupsFieldTypesAndHeaders()
    {
        var data = Path.Combine(AppContext.BaseDirectory, "data");
        using var tableFile = File.OpenRead(Path.Combine(data, "Table.xml"));
        // The parser needs the Recipes table definition alongside the XAML, so Table.xml is
        // deserialized first.
        var tables = (Tables)new XmlSerializer(typeof(Tables)).Deserialize(tableFile)!;

        var design = new StructuredRecipeDesignParser().Parse(
            XDocument.Load(Path.Combine(data, "RecipeDesign.xaml")),
            tables.TableList.Single(table => table.Name == "Recipes"));

        Assert.Equal(["Leak Test", "Fastening"], design.Tabs.Select(tab => tab.Display));
        var pressure = design.Tabs[0].Groups.Single();
        Assert.Equal("Pressure Settings", pressure.Display);
        Assert.Equal([new RecipeGroupField("Pressure", "text", "Target Pressure"), new RecipeGroupField("Mode", "combo", "Mode")], pressure.Fields);
        Assert.Equal("Torque (Nm)", design.Tabs[1].Groups.Single().Fields.Single().Display);
        // design.Groups holds the groups outside any tab, here only General.
        var general = design.Groups.Single();
        Assert.Equal(("General", "Description"), (general.Display, general.Fields.Single().Name));
    }

    [Fact]
    public async Task ContentAsStreamReadsGzipAndLz4AndNothingForStatusZero()
    {
        byte[] content = [1, 2, 3, 250];

        var gzip = await StationResponseHelper.ContentAsStream(Response(content, stream => new GZipStream(stream, CompressionMode.Compress)));
        var lz4 = await StationResponseHelper.ContentAsStream(Response(content, stream => new LZ4Stream(stream, LZ4StreamMode.Compress)));
        var plain = await StationResponseHelper.ContentAsStream(Response(content, null));

        Assert.Equal(content, ((MemoryStream)gzip!).ToArray());
        Assert.Equal(content, ((MemoryStream)lz4!).ToArray());
        Assert.Equal(content, ((MemoryStream)plain!).ToArray());
        // The with expression copies the response with only Status changed to 0. Even valid
        // content then gives null.
        Assert.Null(await StationResponseHelper.ContentAsStream(Response(content, null) with { Status = 0 }));
    }

    [Fact]
    public void ColourExtensionsRoundTrip()
    {
        Assert.Equal(-13730510, "#2E7D32".GetRgba8FromHex());
        // Converting back to hex appends an alpha of FF, so the round trip is checked through the
        // number.
        Assert.Equal("#2E7D32FF", (-13730510).GetHexFromRgba8());
        Assert.Equal(-13730510, (-13730510).GetHexFromRgba8().GetRgba8FromHex());
    }

    [Fact]
    public void TagValueSplitsGroupAndNameAndIsIdentifiedByItsPath()
    {
        var tag = new TagValue("TAGGROUP::Line1::TAG::Temp", "Temperature", "21");

        Assert.Equal(("Line1", "Temp"), (tag.Group, tag.Name));
        // Two TagValues with the same path are equal even when their alias and value differ.
        Assert.Equal(tag, new TagValue("TAGGROUP::Line1::TAG::Temp", null, "22"));
        // A bare name without the TAGGROUP::...::TAG:: form leaves Name null.
        Assert.Null(new TagValue("Temp").Name);
    }

    private static StationEngineResponse Response(byte[] content, Func<Stream, Stream>? compress)
    {
        var output = new MemoryStream();
        // Disposing the compressing stream flushes its last block into output before ToArray reads
        // it. Without a compressor, output itself is disposed, and MemoryStream.ToArray still
        // works after that.
        using (var target = compress?.Invoke(output) ?? output)
        {
            target.Write(content);
        }

        // The flag says whether the content is compressed, and the content goes over as base64
        // text.
        return new StationEngineResponse(1, compress != null, "System.Byte[]", Convert.ToBase64String(output.ToArray()));
    }
}
