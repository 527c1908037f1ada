/*
 * Describes the lookup-list XML as classes for XmlSerializer. A ROOT element holds repeated
 * LOOKUPLIST elements, each with an optional UNKNOWNSTATE, SOURCE entries and ITEM entries whose
 * data sits in attributes. Deserializing IdLookupsRootItem fills the whole tree, and
 * LookupItem.From is the only behavior, copying one item into another in place.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataDash.IO.Model.Engine
{
    [XmlRoot(ElementName = "UNKNOWNSTATE")]
    public class UnknownState
    {
        [XmlAttribute(AttributeName = "display")]
        public string Display { get; set; }

        [XmlAttribute(AttributeName = "spanish")]
        public string Spanish { get; set; }

        [XmlAttribute(AttributeName = "forecolor")]
        public int Forecolor { get; set; }

        [XmlAttribute(AttributeName = "backcolor")]
        public int Backcolor { get; set; }
    }

    [XmlRoot(ElementName = "SOURCE")]
    public class Source
    {
        [XmlAttribute(AttributeName = "path")]
        public string Path { get; set; }

        [XmlAttribute(AttributeName = "parameter1")]
        public string Parameter1 { get; set; }

        [XmlAttribute(AttributeName = "parameter2")]
        public string Parameter2 { get; set; }
    }

    [XmlRoot(ElementName = "ITEM")]
    public class LookupItem
    {
        [XmlAttribute(AttributeName = "value")]
        public double Value { get; set; }

        [XmlAttribute(AttributeName = "display")]
        public string Display { get; set; }

        [XmlAttribute(AttributeName = "spanish")]
        public string Spanish { get; set; }

        /// <summary>
        /// The XML forecolor and backcolor attributes map to Color and Background here, while
        /// UnknownState keeps the attribute names as its property names.
        /// </summary>
        [XmlAttribute(AttributeName = "forecolor")]
        public int Color { get; set; }

        [XmlAttribute(AttributeName = "backcolor")]
        public int Background { get; set; }

        /// <summary>
        /// Bool attributes are read as xs:boolean text, so true, false, 1 or 0 parse and any other
        /// text fails deserialization.
        /// </summary>
        [XmlAttribute(AttributeName = "isDefault")]
        public bool IsDefault { get; set; }

        [XmlAttribute(AttributeName = "isSubmitable")]
        public bool IsSubmitable { get; set; }

        /// <summary>
        /// Overwrites all seven properties of this existing item with those of item, so every
        /// reference to this instance sees the new values; a null item throws on the first read.
        /// </summary>
        public void From(LookupItem item)
        {
            Value = item.Value;
            Display = item.Display;
            Spanish = item.Spanish;
            Color = item.Color;
            Background = item.Background;
            IsDefault = item.IsDefault;
            IsSubmitable = item.IsSubmitable;
        }
    }

    [XmlRoot(ElementName = "LOOKUPLIST")]
    public class LookupList
    {
        [XmlElement(ElementName = "UNKNOWNSTATE")]
        public UnknownState UnknownState { get; set; }

        [XmlElement(ElementName = "SOURCE")]
        public List<Source> SourceList { get; set; }

        [XmlElement(ElementName = "ITEM")]
        public List<LookupItem> Items { get; set; }

        [XmlAttribute(AttributeName = "description")]
        public string Description { get; set; }
    }

    [XmlRoot(ElementName = "ROOT")]
    public class IdLookupsRootItem
    {
        [XmlElement(ElementName = "LOOKUPLIST")]
        public List<LookupList> LookupLists { get; set; }
    }
}
