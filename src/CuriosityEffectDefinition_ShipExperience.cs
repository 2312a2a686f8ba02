/*
 * Gives experience to every fleet of the applying empire that is docked at the curiosity's node.
 * When no such fleet is there, it tries the fallback effects in declared order and returns the
 * first non-null info any of them produces. Value is read from an XML attribute. Fallbacks are
 * read from three element names, each mapped to its own effect type. After loading, a missing
 * fallback list is only logged, so Apply can return null when no fleet gains experience.
 */
using Cyrotor;
using System.Xml.Serialization;
using UnityEngine;

public class CuriosityEffectDefinition_ShipExperience : CuriosityEffectDefinition
{
    public CuriosityEffectDefinition_ShipExperience()
    {
    }

    [XmlElement(Type = typeof(CuriosityEffectDefinition_Droplist), ElementName = "DroplistEffectFallback")]
    [XmlElement(Type = typeof(CuriosityEffectDefinition_RevealNeighbours), ElementName = "NeighboursRevealEffectFallback")]
    [XmlElement(Type = typeof(CuriosityEffectDefinition_RevealCuriosities), ElementName = "CuriositiesRevealEffectFallback")]
    public CuriosityEffectDefinition[] Fallbacks { get; private set; }

    [XmlAttribute]
    public float Value { get; private set; }

    public override CuriosityEffectInfo Apply(Empire empire, Curiosity curiosity, int applicationSeed, int effectIndex)
    {

        bool hasExperienced = false;
        GameNode node = curiosity.GetNode();
        // Every docked fleet of the empire gains Value, so two matching fleets both get it and the
        // info still reports Value once.
        for (int i = node.DockedEntities.Count - 1; i >= 0; i--)
        {
            Fleet fleet = node.DockedEntities[i];
            // The object casts make this a reference comparison that bypasses any overloaded
            // equality operator.
            if ((object)fleet.Empire == (object)empire)
            {
                fleet.AddExperienceToShips(Value, true);
                hasExperienced = true;
            }
        }

        if (hasExperienced)
        {
            return new CuriosityEffectInfo_ShipExperience(Value);
        }

        // Fallbacks stop at the first one returning info. When Fallbacks is null the loop body
        // never runs and null is returned.
        for (int i = 0; Fallbacks != null && i < Fallbacks.Length; i++)
        {
            CuriosityEffectInfo info = Fallbacks[i].Apply(empire, curiosity, applicationSeed, effectIndex);
            if (info != null)
            {
                return info;
            }
        }

        return null;
    }

    public override void PostDeserialization(StaticString curiosityName)
    {
        base.PostDeserialization(curiosityName);
        if (Fallbacks == null)
        {
            Data.LogError("Curiosity {0} has experience effects without fallbacks.", new object[] { curiosityName });
        }
    }
}
