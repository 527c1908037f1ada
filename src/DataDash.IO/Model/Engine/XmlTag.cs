/*
 * Maps Tag.xml, a TAGS root of TAG records, for XmlSerializer. The TagType and BitPos elements go
 * into Type and BitPosition.
 */
using System.Xml.Serialization;

namespace DataDash.IO.Model.Engine
{
    [Serializable]
    [XmlRoot(ElementName = "TAG")]
    public class XmlTag
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "GroupName")]
        public string GroupName  { get; set; }

        [XmlElement(ElementName = "Source")]
        public string Source { get; set; }
        
        /// <summary>
        /// Integer fields are parsed on read, so non-numeric text in TagType, BitPos or
        /// InitialValue fails the whole file.
        /// </summary>
        [XmlElement(ElementName = "TagType")]
        public int Type { get; set; }

        [XmlElement(ElementName = "BitPos")]
        public int BitPosition { get; set; }

        [XmlElement(ElementName = "Alias")]
        public string Alias { get; set; }

        [XmlElement(ElementName = "InitialValue")]
        public int InitialValue { get; set; }
    }

    [XmlRoot(ElementName = "TAGS")]
    public class XmlTags
    {
        [XmlElement(ElementName = "TAG")]
        public List<XmlTag> Tag { get; set; }
    }
}
