/*
 * Maps the OUTPUTMAPPINGS XML for XmlSerializer: each OUTPUTMAPPING names a table and a display
 * text and lists Mapping elements that pair a Source field with a Destination field.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataDash.IO.Model.Engine
{
    [XmlRoot(ElementName = "Mapping")]
    public class FieldMap
    {
        [XmlElement(ElementName = "Destination")]
        public string Destination { get; set; }

        [XmlElement(ElementName = "Source")]
        public string Source { get; set; }
    }

    [XmlRoot(ElementName = "OUTPUTMAPPING")]
    public class OutputMapping
    {
        [XmlElement(ElementName = "Display")]
        public string Display { get; set; }

        /// <summary>
        /// Repeated Mapping elements sit directly under OUTPUTMAPPING without a wrapper, because
        /// XmlElement on a list makes each item its own element.
        /// </summary>
        [XmlElement(ElementName = "Mapping")]
        public List<FieldMap> FieldMaps { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Table")]
        public string Table { get; set; }
    }

    [XmlRoot(ElementName = "OUTPUTMAPPINGS")]
    public class OutputMappings
    {
        [XmlElement(ElementName = "OUTPUTMAPPING")]
        public List<OutputMapping> Mappings { get; set; }
    }
}
