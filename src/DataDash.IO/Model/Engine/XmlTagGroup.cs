/*
 * Maps TagGroup.xml, a TAGGROUPS root of TAGGROUP records, for XmlSerializer.
 */
using System.Xml.Serialization;

namespace DataDash.IO.Model.Engine;

[Serializable]
[XmlRoot(ElementName = "TAGGROUP")]
public class XmlTagGroup
{
    [XmlElement(ElementName = "GroupName")]
    public string GroupName { get; set; }

    [XmlElement(ElementName = "GroupSource")]
    public string GroupSource { get; set; }
    
    /// <summary>
    /// Read as a 64-bit integer, so non-numeric text fails the whole file.
    /// </summary>
    [XmlElement(ElementName = "PollFrequency")]
    public long PollFrequency { get; set; }
    
    /// <summary>
    /// The XML element is named Designator, while the property is DesignatorPrefix.
    /// </summary>
    [XmlElement(ElementName = "Designator")]
    public string DesignatorPrefix { get; set; }
}

[XmlRoot(ElementName = "TAGGROUPS")]
public class XmlTagGroups
{
    [XmlElement(ElementName = "TAGGROUP")]
    public List<XmlTagGroup> TagGroup { get; set; }
}
