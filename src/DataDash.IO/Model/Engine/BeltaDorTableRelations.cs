/*
 * Models the table-relation XML for XmlSerializer: the root holds repeated TableRelation elements,
 * each linking a parent table to a child table through one parent and child field pair.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataDash.IO.Model.Engine
{
    [XmlRoot(ElementName = "Field")]
    public class TableField
    {
        [XmlElement(ElementName = "ParentField")]
        public string ParentField { get; set; }

        [XmlElement(ElementName = "ChildField")]
        public string ChildField { get; set; }
    }

    [XmlRoot(ElementName = "TableRelation")]
    public class TableRelation
    {
        [XmlElement(ElementName = "ParentTable")]
        public string ParentTable { get; set; }

        [XmlElement(ElementName = "ChildTable")]
        public string ChildTable { get; set; }

        /// <summary>
        /// Holds a single Field element, so a relation joins the two tables on one parent column
        /// and one child column.
        /// </summary>
        [XmlElement(ElementName = "Field")]
        public TableField Field { get; set; }
    }

    [XmlRoot(ElementName = "BeltaDorTableRelations")]
    public class TableRelations
    {
        [XmlElement(ElementName = "TableRelation")]
        public List<TableRelation> TableRelation { get; set; }
    }
}
