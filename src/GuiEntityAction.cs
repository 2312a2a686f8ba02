/*
 * Wraps an entity action definition for the interface, adding the action's category, an optional
 * alternate small icon and a cost string resolved from the action database.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiEntityAction : GuiUnlock, IFinalCostsProvider, IPoliticalImpactProvider
{
	private ActionCategory actionCategory;

	private string description;

	private bool useAltIcon;

	public GuiEntityAction(EntityActionDefinition entityActionDefinition, ActionCategory category) : base(entityActionDefinition)
	{
		this.EntityActionDefinition = entityActionDefinition;
		this.actionCategory = category;
	}

	public GuiEntityAction(EntityActionDefinition entityActionDefinition, ActionCategory category, bool altIcon) : this(entityActionDefinition, category)
	{
		this.useAltIcon = altIcon;
	}

	public override bool EnforceValidGuiElement
	{
		get
		{
			return false;
		}
	}

	public EntityActionDefinition EntityActionDefinition { get; private set; }

	/// <summary>
	/// Null when the wrapped element is not an EntityActionGuiElement; ImpactedPoliticsName reads
	/// through it and so needs that element type.
	/// </summary>
	public EntityActionGuiElement EntityActionGuiElement
	{
		get
		{
			return this.guiElement as EntityActionGuiElement;
		}
	}

	public override string Category
	{
		get
		{
			return this.actionCategory.ToString();
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "EntityAction";
		}
	}

	public StaticString ImpactedPoliticsName
	{
		get
		{
			return this.EntityActionGuiElement.AssociatedPoliticsName;
		}
	}

	public override Texture2D GetImage(StaticString size)
	{
		// The alternate icon only swaps the small size for the extended small image; every other
		// size is passed through.
		if (size == Gui.ImageSize.Small && this.useAltIcon)
		{
			return base.GetImage(Gui.ImageSize.SmallExtended);
		}
		return base.GetImage(size);
	}

	public virtual string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		IDatabase<EntityActionDefinition> database = Databases.GetDatabase<EntityActionDefinition>(false);
		Gui.AssertNotNull(database);
		EntityActionDefinition entityActionDefinition;
		// Looks up the definition by the wrapper's name rather than using the stored one, and
		// returns an empty string when it is absent; costs are formatted at a multiplier of 1 and
		// rounded up.
		if (!database.TryGetValue(this.Name, out entityActionDefinition))
		{
			return string.Empty;
		}
		return Gui.FormatCosts(entityActionDefinition, costResolutionContext, null, null, 1f, null, Gui.Rounding.Ceil);
	}

	public enum ActionCategory
	{
		CategoryFleetAction,
		CategoryEmpireAction,
		CategoryJuggernautSpecialization,
		CategoryStarSystemAction
	}
}
