using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A slot of a ship layout: the section it belongs to, the module categories it accepts (all when
/// none are listed), its own cost and the multiplier applied to the cost of the module put in it.
/// </summary>
public class SlotDefinition : ConstructibleElement
{
	public SlotDefinition()
	{
		this.ModuleCostMultiplier = 1f;
		this.EffectMultiplier = 1f;
	}

	[XmlAttribute("Large")]
	public bool IsLargeSlot { get; set; }

	[XmlAttribute("ShowPositionMarker")]
	public bool ShowPositionMarker { get; set; }

	[XmlAttribute("PositionMarkerAngle")]
	public float PositionMarkerAngle { get; set; }

	// Multiplier applied to the effects of the module put in the slot.
	[XmlAttribute("EffectMultiplier")]
	public float EffectMultiplier { get; set; }

	[XmlAttribute("SectionIndex")]
	public int SectionIndex { get; set; }

	[XmlAttribute("Hidden")]
	public bool IsHidden { get; set; }

	[XmlAttribute("ModuleCostMultiplier")]
	public float ModuleCostMultiplier { get; set; }

	[XmlElement("RestrictedModuleCategory")]
	public ModuleCategory[] RestrictedModuleCategories { get; set; }

	public bool CanModuleBeBound(ModuleDefinition moduleDefinition, PrerequisiteContext context)
	{
		if (moduleDefinition == null)
		{
			return false;
		}
		if (this.RestrictedModuleCategories != null && this.RestrictedModuleCategories.Length > 0 && Array.IndexOf(this.RestrictedModuleCategories, moduleDefinition.ModuleCategory) < 0)
		{
			return false;
		}
		return context == null || this.Prerequisites == null || this.Prerequisites.Length == 0 || PrerequisiteHelper.CheckPrerequisites(context, this, SlotDefinition.Tags.Discard);
	}

	public static class Tags
	{
		public const string Discard = "Discard";
	}
}
