/*
 * Specializes the star system wrapper for special nodes. It passes the node definition's name as
 * the element name and turns off the star-type description, so Description comes from the base
 * wrapper. Title, subcategory and colour follow the empire of the system that influences the node
 * when there is one. The tooltip adds a ghost-empire or normal explanation after the base content.
 * Descriptors combine the node effects from the base class with the definition's own, and special
 * descriptors come from the node's encounter global effects.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class GuiSpecialNode : GuiStarSystem, IDescriptorSpecialEffectProvider
{
	#region Constructors and Finalizer

	public GuiSpecialNode(SpecialNode specialNode, ColonizedStarSystem colonizedStarSystem) : base(specialNode, colonizedStarSystem, specialNode.SpecialNodeDefinition.Name)
	{
		Gui.AssertNotNull(specialNode);
		this.SpecialNode = specialNode;
		// Makes the Description override in GuiStarSystem fall back to the base wrapper's
		// description instead of the star type's.
		useStarTypeDescription = false;
	}

	#endregion

	#region Public Properties

	public SpecialNode SpecialNode { get; private set; }

	public override string TooltipClass
	{
		get
		{
			return "SpecialNode";
		}
	}

	/// <summary>
	/// Separates the base content with a newline only when that content is non-empty; the added
	/// text depends on whether the player empire has ghost systems.
	/// </summary>
	public override string TooltipContent
	{
		get
		{
			string tooltipContent = base.TooltipContent;
			if (string.IsNullOrEmpty(tooltipContent) == false)
			{
				tooltipContent += "\n";
			}
			if (Gui.PlayerEmpire.HasGhostSystems == true)
			{
				tooltipContent += Gui.Localize("%SpecialNodeForGhostEmpireDescription");
			}
			else
			{
				tooltipContent += Gui.Localize("%SpecialNodeDescription");
			}
			return tooltipContent;
		}
	}

	/// <summary>
	/// With an influencing system the title is "name - leader", the leader being that system's
	/// empire; otherwise it is the node's localized name alone.
	/// </summary>
	public override string Title
	{
		get
		{
			if (this.SpecialNode.SystemWhichInfluences != null)
			{
				return string.Format("{0} - {1}", Gui.Localize(this.SpecialNode.LocalizedName), Gui.GuiWrapperProviderService.GetGuiEmpire(this.SpecialNode.SystemWhichInfluences.Empire).GetLeaderName(this.SpecialNode.GUID, Gui.PlayerEmpire, useYou: false, colorized:true, iconPrefix: true, useYouKey: "%EmpireYouTitle"));
			}
			return this.SpecialNode.LocalizedName;
		}
	}

	public override string Category
	{
		get
		{
			return "CategorySpecialNode";
		}
	}

	public override string CategoryTitle
	{
		get
		{
			return Gui.GetLocalizedTitle(this.SpecialNode.SpecialNodeDefinition.Name, false);
		}
	}

	public override string SubCategory
	{
		get
		{
			if (this.SpecialNode.SystemWhichInfluences != null)
			{
				// Empty when no system influences the node.
				return Gui.GuiWrapperProviderService.GetGuiEmpire(this.SpecialNode.SystemWhichInfluences.Empire).GetLeaderName(Gui.PlayerEmpire, useYou:false, colorized:true, iconPrefix:true, centeredIconPrefix: false, useYouKey: "%EmpireYouTitle");
			}
			return string.Empty;
		}
	}

	public override UnityEngine.Color Color
	{
		get
		{
			if (this.SpecialNode.SystemWhichInfluences != null)
			{
				// Takes the influencing empire's colour, otherwise white.
				return this.SpecialNode.SystemWhichInfluences.Empire.Color;
			}
			return UnityEngine.Color.white;
		}
	}

	public override StaticString DefaultClass
	{
		get
		{
			return this.SpecialNode.SpecialNodeDefinition.DefaultClass;
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// The label and word-wrap arguments are ignored, and the plain title is returned.
	/// </summary>
	public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		return this.Title;
	}

	public override UnityEngine.Texture2D GetImage(StaticString size)
	{
		return Gui.GetTexture(this.SpecialNode.SpecialNodeDefinition.Name, size);
	}

	/// <summary>
	/// Lazily yields the base node-effect descriptors first, then the special node definition's
	/// descriptors.
	/// </summary>
	public override IEnumerable<SimulationDescriptor> GetDescriptors()
    {
		foreach (SimulationDescriptor descriptor in base.GetDescriptors())
		{
			yield return descriptor;
		}

		foreach(SimulationDescriptor descriptor in this.SpecialNode.SpecialNodeDefinition.GetDescriptors())
        {
			yield return descriptor;
        }
	}

	/// <summary>
	/// Kept apart from GetDescriptors and taken from the node's encounter global effects.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetSpecialDescriptors()
	{
		return this.SpecialNode.GetEncounterGlobalEffectDescriptors();
	}

	#endregion
}
