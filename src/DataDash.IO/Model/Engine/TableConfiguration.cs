/*
 * Maps Table.xml, whose TABLES root holds repeated Table elements, onto classes for XmlSerializer.
 */
using System.Xml.Serialization;

namespace DataDash.IO.Model.Engine
{
    /// <summary>
    /// Nearly every setting is kept as text. Values such as AutoLoad, UseUTC or
    /// DisableProcessing_Date are never parsed here, so the code that reads them must interpret
    /// them.
    /// </summary>
    [XmlRoot(ElementName = "Table")]
    public class TableConfiguration
    {
        [XmlElement(ElementName = "AppendMethod")]
        public string AppendMethod { get; set; }

        [XmlElement(ElementName = "AutoLoad")]
        public string AutoLoad { get; set; }

        [XmlElement(ElementName = "CodeField")]
        public string CodeField { get; set; }

        [XmlElement(ElementName = "CommandType")]
        public string CommandType { get; set; }

        [XmlElement(ElementName = "ConnectionString")]
        public string ConnectionString { get; set; }

        [XmlElement(ElementName = "DatabaseName")]
        public string DatabaseName { get; set; }

        [XmlElement(ElementName = "DateField")]
        public string DateField { get; set; }

        [XmlElement(ElementName = "DisableProcessing")]
        public string DisableProcessing { get; set; }

        [XmlElement(ElementName = "DisableProcessing_Date")]
        public string DisableProcessing_Date { get; set; }

        [XmlElement(ElementName = "DisableProcessing_User")]
        public string DisableProcessing_User { get; set; }

        [XmlElement(ElementName = "Display")]
        public string Display { get; set; }

        /// <summary>
        /// XmlElement on a list collects every Field child that sits directly under Table, with no
        /// wrapping element.
        /// </summary>
        [XmlElement(ElementName = "Field")]
        public List<FieldConfiguration> Fields { get; set; }

        [XmlElement(ElementName = "IdentityColumn")]
        public string IdentityColumn { get; set; }

        [XmlElement(ElementName = "IsSnifferTable")]
        public string IsSnifferTable { get; set; }

        [XmlElement(ElementName = "KeyField")]
        public KeyField KeyField { get; set; }

        [XmlElement(ElementName = "LoadRange")]
        public string LoadRange { get; set; }

        [XmlElement(ElementName = "LocalCacheFailoverStyle")]
        public string LocalCacheFailoverStyle { get; set; }

        [XmlElement(ElementName = "LocalCacheStyle")]
        public string LocalCacheStyle { get; set; }

        [XmlElement(ElementName = "ModelField")]
        public string ModelField { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "SchemaLocation")]
        public string SchemaLocation { get; set; }

        [XmlElement(ElementName = "SchemaStyle")]
        public string SchemaStyle { get; set; }

        [XmlElement(ElementName = "SerialField")]
        public string SerialField { get; set; }

        /// <summary>
        /// This is the one typed flag. XmlSerializer reads it as an XML boolean and accepts true,
        /// false, 1 or 0. Any other text fails the whole file, which GetFile&lt;T&gt; turns into a
        /// null Tables and Load turns into a null result.
        /// </summary>
        [XmlElement(ElementName = "ShownInOutputView")]
        public bool ShownInOutputView { get; set; }

        [XmlElement(ElementName = "StorageType")]
        public string StorageType { get; set; }

        [XmlElement(ElementName = "TemplateFile")]
        public string TemplateFile { get; set; }

        [XmlElement(ElementName = "UseUTC")]
        public string UseUTC { get; set; }
    }

    [XmlRoot(ElementName = "TABLES")]
    public class Tables
    {
        /// <summary>
        /// Each Table element under the root becomes one entry, in document order.
        /// </summary>
        [XmlElement(ElementName = "Table")]
        public List<TableConfiguration> TableList { get; set; }
    }
}
