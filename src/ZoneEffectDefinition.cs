/*
 * Base data-table entry for a zone effect: XML lists the allowed target types, and subclasses
 * define how the effect is applied to and removed from a target.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
public abstract class ZoneEffectDefinition : DatatableElement
{
    [XmlIgnore]
    public Cyrotor.StaticString[] AllowedTargetTypes
    {
        get
        {
            // Converted from the XML strings on first read and cached; with no AllowedTarget
            // elements it stays null, which IsValidTarget treats as no allowed types.
            if (this.cachedAllowedTargetTypes == null && this.XmlSerializableTargetTypes != null && this.XmlSerializableTargetTypes.Length > 0)
            {
                this.cachedAllowedTargetTypes = new Cyrotor.StaticString[this.XmlSerializableTargetTypes.Length];
                for (int i = 0; i < this.cachedAllowedTargetTypes.Length; i++)
                {
                    this.cachedAllowedTargetTypes[i] = this.XmlSerializableTargetTypes[i];
                }
            }
            return this.cachedAllowedTargetTypes;
        }
    }
    [XmlElement(ElementName = "AllowedTarget", Type = typeof(string))]
    public string[] XmlSerializableTargetTypes { get; private set; }
    public abstract void ApplyEffect(IEffectZoneTarget target);
    public abstract void UnapplyEffect(IEffectZoneTarget target);
    private Cyrotor.StaticString[] cachedAllowedTargetTypes;
}
