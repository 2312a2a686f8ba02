/*
 * Describes one damage value in an encounter's damage gauge: a damage type, its base and critical
 * values, and a tooltip suffix that selects the localization keys. The encounter constructor
 * records both groups and immediately collects the names of plays whose active status modifiers
 * target any property listed in the damage type's modifiers. The color constructor skips that step
 * and leaves the play list empty. Color prefers an explicit override, then the element's color,
 * then the color of the empire that leads my group.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiDamageData : GuiWrapper, IAffectingPlaysProvider
{
	private DamageDataGuiElement damageDataGuiElement;

	private Color colorOverride;

	/// <summary>
	/// Holds the property names taken from the element's damage modifiers. RefreshAffectingPlays
	/// rebuilds it and matches play modifier targets against it.
	/// </summary>
	private List<StaticString> affectedProperties = new List<StaticString>();

	private List<string> affectingPlayNames = new List<string>();

	public GuiDamageData(StaticString damageType, float value, float criticalValue, EncounterGroup myEncounterGroup, EncounterGroup opponentEncounterGroup, string tooltipSuffix) : base(damageType)
	{
		this.damageDataGuiElement = (this.guiElement as DamageDataGuiElement);
		this.DamageType = damageType;
		this.Value = value;
		this.CriticalValue = criticalValue;
		this.MyEncounterGroup = myEncounterGroup;
		this.OpponentEncounterGroup = opponentEncounterGroup;
		this.TooltipSuffix = tooltipSuffix;
		// Color.clear serves as the "no override" marker that Color checks.
		this.colorOverride = Color.clear;
		this.RefreshAffectingPlays();
	}

	public GuiDamageData(StaticString damageType, float value, float criticalValue, Color color, string tooltipSuffix) : base(damageType)
	{
		this.damageDataGuiElement = (this.guiElement as DamageDataGuiElement);
		this.DamageType = damageType;
		this.Value = value;
		this.CriticalValue = criticalValue;
		this.TooltipSuffix = tooltipSuffix;
		// This constructor sets no encounter groups and does not compute affecting plays.
		this.colorOverride = color;
	}

	public StaticString DamageType { get; private set; }

	public float Value { get; private set; }

	public float CriticalValue { get; private set; }

	public EncounterGroup MyEncounterGroup { get; private set; }

	public EncounterGroup OpponentEncounterGroup { get; private set; }

	public string TooltipSuffix { get; private set; }

	public List<string> AffectingPlayNames
	{
		get
		{
			return this.affectingPlayNames;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "DamageGaugeCell";
		}
	}

	public override string Title
	{
		get
		{
			// A positive critical value switches both keys to their "Critical" variant, for
			// example the element title + "Critical" + suffix. Values are floored before
			// formatting, so 12.7 and 3.2 become "12" and "3".
			if (this.CriticalValue > 0f)
			{
				return Gui.Localize(this.guiElement.Title + "Critical" + this.TooltipSuffix, new object[]
				{
					Mathf.Floor(this.Value).ToString(),
					Mathf.Floor(this.CriticalValue).ToString()
				});
			}
			return Gui.Localize(this.guiElement.Title + this.TooltipSuffix, new object[]
			{
				Mathf.Floor(this.Value).ToString()
			});
		}
	}

	public override string Description
	{
		get
		{
			if (this.CriticalValue > 0f)
			{
				return Gui.Localize(this.guiElement.Description + "Critical" + this.TooltipSuffix, new object[0]);
			}
			return Gui.Localize(this.guiElement.Description + this.TooltipSuffix, new object[0]);
		}
	}

	public override Color Color
	{
		get
		{
			if (this.colorOverride != Color.clear)
			{
				return this.colorOverride;
			}
			if (this.damageDataGuiElement.Color != Color.clear)
			{
				return this.damageDataGuiElement.Color;
			}
			return this.MyEncounterGroup.Leader.Empire.Color;
		}
	}

	private void RefreshAffectingPlays()
	{
		// Both lists are cleared first so a repeated refresh starts from nothing instead of
		// appending.
		this.affectingPlayNames.Clear();
		this.affectedProperties.Clear();
		// Without a damage element, an error is logged and the play list stays empty.
		if (this.damageDataGuiElement == null)
		{
			Gui.LogError("No damage data gui Element for type ", new object[]
			{
				this.DamageType
			});
			return;
		}
		if (this.damageDataGuiElement.DamageModifiers != null)
		{
			for (int i = 0; i < this.damageDataGuiElement.DamageModifiers.Length; i++)
			{
				this.affectedProperties.Add(this.damageDataGuiElement.DamageModifiers[i].PropertyName);
			}
		}
		// My group is checked for SameGroup modifiers and the opponent for OtherGroups modifiers.
		// Both the plays boosting us and the plays aimed at us are gathered.
		this.RefreshAffectingPlayOfGroup(this.MyEncounterGroup, EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup);
		this.RefreshAffectingPlayOfGroup(this.OpponentEncounterGroup, EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups);
	}

	private void RefreshAffectingPlayOfGroup(EncounterGroup encounterGroup, EncounterPlayStatusModifierDefinition.ApplicationScopeTags applicationScope)
	{
		EncounterPlayDefinition playDefinition = encounterGroup.PlayDefinition;
		// Only the modifiers for the play's currently resolved status tags are considered.
		EncounterPlayStatusTags encounterPlayStatusTags = playDefinition.ResolveStatusTags(null);
		// InverseApplicationScope swaps SameGroup and OtherGroups. Any other scope passes through
		// unchanged.
		if (this.damageDataGuiElement.InverseApplicationScope)
		{
			if (applicationScope == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup)
			{
				applicationScope = EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups;
			}
			else if (applicationScope == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups)
			{
				applicationScope = EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup;
			}
		}
		foreach (EncounterPlayStatusModifierDefinition encounterPlayStatusModifierDefinition in playDefinition.GetModifiersByStatus(encounterPlayStatusTags))
		{
			// AllGroups modifiers qualify whatever scope was requested.
			if (encounterPlayStatusModifierDefinition.ScopeTags == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.AllGroups || encounterPlayStatusModifierDefinition.ScopeTags == applicationScope)
			{
				foreach (SimulationDescriptor simulationDescriptor in encounterPlayStatusModifierDefinition.GetDescriptors())
				{
					int modifierIndex = 0;
					while (modifierIndex < simulationDescriptor.SimulationModifierDescriptors.Length)
					{
						// One modifier targeting a tracked property is enough to record the play's
						// name.
						if (this.affectedProperties.Contains(simulationDescriptor.SimulationModifierDescriptors[modifierIndex].TargetPropertyName))
						{
							this.affectingPlayNames.AddOnce(playDefinition.Name);
						}
						modifierIndex++;
					}
				}
			}
		}
	}
}
