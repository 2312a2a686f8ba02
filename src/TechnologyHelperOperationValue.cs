/*
 * Adds up a property over a chosen set of simulation objects and then scales the total. GetValue
 * takes one of the context's object collections according to Source. When Path is set, each object
 * in it is expanded into the objects that Path validates from it. The method then either counts
 * those objects, when PropertyName is empty, or adds their PropertyName values, and finally
 * multiplies the total by Multiplier. The simulationObjects list is per-instance scratch state
 * that is filled and then cleared for each source object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Simulation;

public class TechnologyHelperOperationValue : TechnologyHelperOperationItem
{
    /// <summary>
    /// Scratch list shared by every GetValue call on this instance. It holds the expanded objects
    /// of one source object at a time and is cleared before the next one.
    /// </summary>
    private List<SimulationObject> simulationObjects = new List<SimulationObject>();

    public TechnologyHelperOperationValue()
	{
        // Set here because XmlSerializer does not assign DefaultValue; without this line an
        // omitted Multiplier attribute would leave 0 and every result would be 0.
        this.Multiplier = 1f;
	}

    [XmlAttribute]
    public TechnologyHelperOperationValue.SourceType Source { get; private set; }

    [XmlIgnore]
    public SimulationPath Path { get; private set; }

    /// <summary>
    /// Maps the XML "Path" attribute to Path; the setter parses the attribute text into a
    /// SimulationPath.
    /// </summary>
    [XmlAttribute("Path")]
    [DefaultValue(null)]
    public string XmlSerializableModifierPath
    {
        get
        {
            return this.Path.ToString();
        }
        private set
        {
            this.Path = new SimulationPath(value);
        }
    }

    [DefaultValue(null)]
    [XmlAttribute]
    public string PropertyName { get; private set; }

    [DefaultValue(1f)]
    [XmlAttribute]
    public float Multiplier { get; private set; }

    public override float GetValue(TechnologyHelperOperationContext context)
    {
        ReadOnlyCollection<SimulationObject> source;
        switch (this.Source)
        {
            case TechnologyHelperOperationValue.SourceType.Empire:
                source = context.EmpireSources;
                break;

            case TechnologyHelperOperationValue.SourceType.KnownEmpires:
                source = context.KnownEmpiresSources;
                break;

            case TechnologyHelperOperationValue.SourceType.AllEmpires:
                source = context.AllEmpiresSources;
                break;

            case TechnologyHelperOperationValue.SourceType.VisibleSystems:
                source = context.VisibleSystemsSources;
                break;

            case TechnologyHelperOperationValue.SourceType.NeutralSystems:
                source = context.NeutralSystemsSources;
                break;

            case TechnologyHelperOperationValue.SourceType.OwnedSystems:
                source = context.OwnedSystemsSources;
                break;

            case TechnologyHelperOperationValue.SourceType.AllSystems:
                source = context.AllSystemsSources;
                break;

            default:
                throw new NotImplementedException("SourceType");
        }

        float value = 0f;
        for (int i = 0; i < source.Count; i++)
        {
            // With no Path, the source object itself is the only candidate. Otherwise
            // GetValidatedObjects supplies zero or more objects reached from it.
            if (this.Path == null)
            {
                this.simulationObjects.Add(source[i]);
            }
            else
            {
                this.simulationObjects.AddRange(this.Path.GetValidatedObjects(source[i]));
            }

            for (int j = 0; j < this.simulationObjects.Count; j++)
            {
                // An empty PropertyName means count mode. For example, 3 source objects that each
                // yield 2 validated objects, with Multiplier 0.5, give 6 × 0.5 = 3.
                if (StaticString.IsNullOrEmpty((StaticString)this.PropertyName))
                {
                    value++;
                }
                else
                {
                    value += this.simulationObjects[j].GetPropertyValue((StaticString)this.PropertyName);
                }
            }

            // Clearing here keeps this source object's results from being counted again when the
            // next source object is summed.
            this.simulationObjects.Clear();
        }

        // Multiplier is applied once, to the whole total; an empty source collection returns 0.
        return value * this.Multiplier;
    }

    public enum SourceType
    {
        Empire,
        KnownEmpires,
        AllEmpires,
        VisibleSystems,
        OwnedSystems,
        NeutralSystems,
        AllSystems
    }
}
