/*
 * Maps a KeyField XML element that holds only a field name.
 */
using System.Xml.Serialization;

namespace DataDash.IO.Model.Engine
{
    [XmlRoot(ElementName = "KeyField")]
    public class KeyField
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
    }
}
