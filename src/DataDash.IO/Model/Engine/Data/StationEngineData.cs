/*
 * Holds a station's configuration as parsed from its XML files, and Load fetches those files
 * through StationFileHelper.GetFile<T>.
 */
using System.Xml.Serialization;
using DataDash.IO.Helpers;

namespace DataDash.IO.Model.Engine.Data
{
    public class StationEngineData
    {
        public IdLookupsRootItem IdLookups { get; set; }
        public Tables Tables { get; set; }
        public TableRelations TableRelation { get; set; }
        public Environment Environment { get; set; }
        public Recipes Recipes { get; set; }
        public OutputMappings OutputMappings { get; set; }
        public XmlTags Tags { get; set; }
        public XmlTagGroups TagGroups { get; set; }
    }
    
    public static class StationEngineDataEx
    {
        public static async Task<StationEngineData> Load(this StationData stationData)
        {
            // Files are fetched one after another. A file that fails to download or parse leaves
            // its property null without stopping the rest.
            StationEngineData? se = new StationEngineData
            {
                IdLookups = await StationFileHelper.GetFile<IdLookupsRootItem>(stationData, "IdLookups.xml"),
                Tables = await StationFileHelper.GetFile<Tables>(stationData, "Table.xml"),
                TableRelation = await StationFileHelper.GetFile<TableRelations>(stationData, "TableRelation.xml"),
                Environment = await StationFileHelper.GetFile<Environment>(stationData, "Environment.xml"),
                Recipes = await StationFileHelper.GetFile<Recipes>(stationData, "Recipe.xml"),
                OutputMappings = await StationFileHelper.GetFile<OutputMappings>(stationData, "OutputMapping.xml"),
                Tags = await StationFileHelper.GetFile<XmlTags>(stationData, "Tag.xml"),
                TagGroups = await StationFileHelper.GetFile<XmlTagGroups>(stationData, "TagGroup.xml")
            };
            // Only a missing or unreadable Table.xml makes the whole load return null. The other
            // seven properties may still be null in a returned object.
            return se.Tables == null ? null : se;        
        }
    }
}
