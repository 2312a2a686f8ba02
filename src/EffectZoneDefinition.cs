/*
 * Data-table entry for an effect zone, read from XML; RadiusPropertyName names the provider
 * simulation property that gives the zone radius.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
public class EffectZoneDefinition : DatatableElement
{
    [XmlIgnore]
    public Cyrotor.StaticString RadiusPropertyName { get; private set; }
    [XmlAttribute(AttributeName = "RadiusPropertyName", Type = typeof(string))]
    public string XmlSerializableRadiusPropertyName
    {
        get
        {
            return (string) this.RadiusPropertyName;
        }
        private set
        {
            this.RadiusPropertyName = value;
        }
    }
    private Cyrotor.StaticString cachedRadiusPropertyName;
}
