/*
 * Models the data-engine environment XML for XmlSerializer: an ENVIRONMENT root lists
 * ENVIRONMENTITEM entries, each a name, value, display text, data type and location, all held as
 * plain strings. Every element is bound to one fixed XML namespace, so a document whose elements
 * lack that namespace does not match.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataDash.IO.Model.Engine
{
    [XmlRoot(ElementName = "ENVIRONMENTITEM", Namespace = "http://tempuri.org/DataEngineEnvironment.xsd")]
    public class EnvironmentItem
    {
        [XmlElement(ElementName = "Name", Namespace = "http://tempuri.org/DataEngineEnvironment.xsd")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Value", Namespace = "http://tempuri.org/DataEngineEnvironment.xsd")]
        public string Value { get; set; }

        [XmlElement(ElementName = "Display", Namespace = "http://tempuri.org/DataEngineEnvironment.xsd")]
        public string Display { get; set; }

        [XmlElement(ElementName = "DataType", Namespace = "http://tempuri.org/DataEngineEnvironment.xsd")]
        public string DataType { get; set; }

        [XmlElement(ElementName = "Location", Namespace = "http://tempuri.org/DataEngineEnvironment.xsd")]
        public string Location { get; set; }
    }

    /// <summary>
    /// Within this namespace the name Environment refers to this class, so code here that needs
    /// System.Environment must qualify it.
    /// </summary>
    [XmlRoot(ElementName = "ENVIRONMENT", Namespace = "http://tempuri.org/DataEngineEnvironment.xsd")]
    public class Environment
    {
        [XmlElement(ElementName = "ENVIRONMENTITEM", Namespace = "http://tempuri.org/DataEngineEnvironment.xsd")]
        public List<EnvironmentItem> ENVIRONMENTITEM { get; set; }

        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
    }
}
