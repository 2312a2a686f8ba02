/*
 * Wraps a faction trait together with the minor empires that grant it, and treats the number of
 * granting empires as the trait's level. GetDescriptors yields the trait's descriptors once per
 * level, so the GUI shows their effect stacked once per provider.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Custom version of the GuiFactionTrait that has some tricks to show the descriptors times the level
/// </summary>
public class GuiAssimilationTrait : GuiFactionTrait, IAssimilationInfoProvider
{

    public GuiAssimilationTrait(FactionTrait trait, IEnumerable<MinorEmpire> providers) : base(trait)
    {
        // ToArray makes a copy at construction, so later changes to the source sequence don't
        // alter Level.
        this.TraitProviders = providers.ToArray<MinorEmpire>();
    }

    public override string TooltipClass
    {
        get
        {
            return "AssimilationTrait";
        }
    }

    public override string Category
    {
        get
        {
            return "CategoryAssimilationTrait";
        }
    }

    public MinorEmpire[] TraitProviders { get; private set; }

    public int Level
    {
        get
        {
            return this.TraitProviders.Length;
        }
    }

    public override IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // With three providers and descriptors A and B, this yields A, B, A, B, A, B; with no
        // providers it yields nothing.
        for (int indexLevel = 0; indexLevel < this.Level; indexLevel++)
        {
            foreach (SimulationDescriptor desc in this.FactionTrait.Descriptors)
            {
                yield return desc;
            }
        }

        yield break;
    }

    public override string ToString()
    {
        return "GuiAssimilationTrait  - " + this.Name;
    }
}
