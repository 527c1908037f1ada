/*
 * Holds one configured field as strings: name, data type, default value and display text. The
 * recipe design parser keys fields by Name, so duplicate names make it throw.
 */
using System.Xml.Serialization;

namespace DataDash.IO.Model.Engine
{
    [XmlRoot(ElementName = "Field")]
    public class FieldConfiguration
    {
        [XmlElement(ElementName = "DataType")]
        public string DataType { get; set; }

        [XmlElement(ElementName = "DefaultValue")]
        public string DefaultValue { get; set; }

        [XmlElement(ElementName = "Display")]
        public string Display { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
    }
}
