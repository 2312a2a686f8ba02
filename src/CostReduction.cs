/*
 * Data element that names, for each reduction type, the property that holds the reduction and its
 * priority, loaded from repeated Reduction elements.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

public class CostReduction : DatatableElement
{
    public enum ReductionType
    {
        Buyout,
        Production,
        Retrofit
    }

    public class ReductionPropertyByReductionType
    {
        [XmlIgnore]
        public Cyrotor.StaticString PropertyName { get; set; }

        [XmlAttribute]
        public ReductionType Type { get; set; }

        /// <summary>
        /// Priority is 0 when the attribute is missing.
        /// </summary>
        [DefaultValue(0), XmlAttribute]
        public int Priority { get; set; }

        [XmlAttribute("PropertyName")]
        public string XmlSerializablePropertyName
        {
            get { return this.PropertyName; }
            set { this.PropertyName = value; }
        }
    }

    /// <summary>
    /// XML ignores this property, so loading the element does not set it.
    /// </summary>
    [XmlIgnore]
    public Cyrotor.StaticString ConstructibleCategory { get; set; }

    [XmlElement(ElementName = "Reduction", Type = typeof(ReductionPropertyByReductionType))]
    public ReductionPropertyByReductionType[] PropertyByType{ get; set; }
}
