/*
 * Models the RECIPES XML for XmlSerializer: each RECIPE describes a recipe backed by a source
 * table, with display settings and a list of RecipeField entries that pair a Source with a
 * Destination and a display text. All data is carried in child elements rather than attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataDash.IO.Model.Engine
{
    [XmlRoot(ElementName = "RecipeField")]
    public class RecipeField
    {
        [XmlElement(ElementName = "Source")]
        public string Source { get; set; }

        [XmlElement(ElementName = "Destination")]
        public string Destination { get; set; }

        [XmlElement(ElementName = "Display")]
        public string Display { get; set; }
    }

    [XmlRoot(ElementName = "RECIPE")]
    public class Recipe
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Display")]
        public string Display { get; set; }

        /// <summary>
        /// Bool elements must hold xs:boolean text such as true or false, and other text fails
        /// deserialization.
        /// </summary>
        [XmlElement(ElementName = "ShowToUser")]
        public bool ShowToUser { get; set; }

        [XmlElement(ElementName = "SourceTable")]
        public string SourceTable { get; set; }

        [XmlElement(ElementName = "KeyComponentMaster")]
        public object KeyComponentMaster { get; set; }

        [XmlElement(ElementName = "LookupField")]
        public string LookupField { get; set; }

        [XmlElement(ElementName = "XAMLFile")]
        public string XAMLFile { get; set; }

        [XmlElement(ElementName = "TriggerField")]
        public string TriggerField { get; set; }

        [XmlElement(ElementName = "RequiresRevisionLogs")]
        public bool RequiresRevisionLogs { get; set; }

        /// <summary>
        /// RecipeField elements repeat straight under RECIPE with no wrapper element, one list
        /// entry per element.
        /// </summary>
        [XmlElement(ElementName = "RecipeField")]
        public List<RecipeField> RecipeFields { get; set; }
    }

    [XmlRoot(ElementName = "RECIPES")]
    public class Recipes
    {
        [XmlElement(ElementName = "RECIPE")]
        public List<Recipe> RecipeList { get; set; }
    }
}
