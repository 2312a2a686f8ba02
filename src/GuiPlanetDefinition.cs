/*
 * Wraps a planet type name for tooltips, showing the descriptor of that name and asking the effect
 * parser to ignore its tooltip-hidden flag.
 */
using UnityEngine;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public class GuiPlanetDefinition : GuiWrapper, IDescriptorEffectProviderExtended, IDescriptorEffectProvider
{
	public GuiPlanetDefinition(string planetType) : base(planetType)
	{
	}

	public override string TooltipClass
	{
		get
		{
			return "PlanetDefinition";
		}
	}

    public Cyrotor.StaticString DefaultClass
    {
        get
        {
            return "ClassPlanet";
        }
    }

	private Tags ignoreContextTags = new Tags();

	public Tags IgnoreContextTags
	{
		get
		{
			// Each read clears and refills the same Tags instance with only the ignore-hidden tag.
			this.ignoreContextTags.Clear();
			this.ignoreContextTags.AddTag(SimulationEffectParser.IgnoreTooltipHidden);
			return this.ignoreContextTags;
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Yields the descriptor whose name equals the planet type passed to the constructor, or
		// nothing when the database lacks it.
		IDatabase<SimulationDescriptor> descriptorsDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

		SimulationDescriptor planetDescriptor = null;

		if (descriptorsDatabase.TryGetValue(this.Name, out planetDescriptor))
			yield return planetDescriptor;
	}
}
