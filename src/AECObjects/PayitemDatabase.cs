using System.Collections.Generic;
using System.Xml.Serialization;

namespace PlaceBlockGroup.AECObjects
{
    /// <summary>
    /// The pay-item database (payitemdb.xml): a tree of categories holding pay items.
    /// </summary>
    public class PayitemDatabase
    {
        [XmlElement("Category")]
        public List<Category> Categories { get; set; } = new List<Category>();
    }

    public class Category
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Category")]
        public List<Category> Categories { get; set; } = new List<Category>();

        [XmlElement("PayItem")]
        public List<PayItem> PayItems { get; set; } = new List<PayItem>();
    }

    public class PayItem
    {
        public PayItemAttributes attributes { get; set; } = new PayItemAttributes();
    }

    /// <summary>
    /// A pay item's number, its cell block, the library drawing that holds the block, and the layer
    /// the block goes on.
    /// </summary>
    public class PayItemAttributes
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Block { get; set; }

        [XmlAttribute]
        public string BlockLibrary { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public string Layer { get; set; }
    }

    /// <summary>
    /// The AEC merge database (AECMERGE.XML), loaded into Program.aecdb.
    /// </summary>
    public class AECMergeDatabase
    {
    }
}
