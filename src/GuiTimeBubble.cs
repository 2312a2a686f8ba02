/*
 * Wraps a time bubble for display, built either from a live bubble or from its definition alone.
 * When a live bubble is present it supplies the owner, location and remaining turns; without it
 * those read as null, empty or -1. Duration is scaled by the player empire's game speed,
 * descriptors come from the definition, and equality and hashing follow the live bubble and the
 * definition.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

using UnityEngine;

public class GuiTimeBubble : GuiWrapper, IDescriptorEffectProvider, ILocationProvider, IDurationProvider, IEmpireProvider
{
	private Dictionary<StaticString, float> upkeepValues;

	/// <summary>
	/// Chains to the definition constructor, then records the live bubble.
	/// </summary>
	public GuiTimeBubble(TimeBubble timeBubble) : this(timeBubble.Definition)
	{
		this.TimeBubble = timeBubble;
	}

	public GuiTimeBubble(TimeBubbleDefinition definition) : base(definition.Name)
	{
		Definition = definition;
	}

	public override string TooltipClass
	{
		get { return "TimeBubble"; }
	}

	// Properties

	public TimeBubble TimeBubble
	{
		get;
		private set;
	}

	public TimeBubbleDefinition Definition
	{
		get;
		private set;
	}

	public Empire Empire
	{
		// Null when built from a definition alone, since TimeBubble is then null.
		get { return this.TimeBubble != null ? this.TimeBubble.Empire : null; }
	}

	public bool IsActive
	{
		get { return this.TimeBubble != null; }
	}

	public StaticString DefaultClass
	{
		get { return "ClassStarSystem"; }
	}

	public int RemainingTurns
	{
		get { return this.TimeBubble != null ? this.TimeBubble.TurnRemaining : -1; }
	}

	public int DurationTurns
	{
		get
		{
			float simulationPropertyValue = Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
			// Example: a duration of 5 with a game speed multiplier of 1.2 gives 6 turns after
			// rounding.
			return Mathf.RoundToInt(this.Definition.Duration * simulationPropertyValue);
		}
	}

	public StaticString DurationLocalizationKey
	{
		get { return PanelFeatureDuration.DurationLocalization; }
	}

	public StaticString RemainingTurnsLocalizationKey
	{
		get { return PanelFeatureDuration.RemainingTurnsLocalization; }
	}

	string ILocationProvider.LocalizedName
	{
		get
		{
			if (this.TimeBubble != null)
			{
				return this.TimeBubble.GameNode.LocalizedName;
			}

			return string.Empty;
		}
	}

	// Methods

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// The definition's type descriptor always comes first, then each extra descriptor in
		// order; a null array yields only the type descriptor.
		yield return this.Definition.TypeDescriptor;

		if (this.Definition.Descriptors != null)
		{
			int i = 0;

			while (i < this.Definition.Descriptors.Length)
			{
				yield return this.Definition.Descriptors[i];

				i++;
			}
		}
	}

	public override int GetHashCode()
	{
		// Hashing by the live bubble when there is one keeps equal wrappers, which share the same
		// bubble and definition, hashing alike.
		if (this.TimeBubble != null)
		{
			return this.TimeBubble.GetHashCode();
		}

		return this.Definition.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		GuiTimeBubble guiTimeBubble = obj as GuiTimeBubble;
		if (guiTimeBubble != null)
			return this.TimeBubble == guiTimeBubble.TimeBubble && this.Definition == guiTimeBubble.Definition;

		return false;
	}
}
