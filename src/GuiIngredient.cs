/*
 * Wraps a recipe ingredient for display, holding its definition and a GuiResource built from that
 * definition's resource, and passes stock, cost, known-state and descriptor queries to them. Color
 * and image fall back to the shared UnknownIngredient entry when the empire does not know the
 * resource, unless god mode is on. An instance built from a bare name has neither definition nor
 * resource, so its stock and cost queries return 0, IsKnown returns true and GetDescriptors
 * returns null.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Xml;
using Cyrotor.Extensions;
using Cyrotor.Unity.Localization;

public class GuiIngredient : GuiWrapper, IDescriptorEffectProviderExtended, IDescriptorEffectProvider
{
	/// <summary>
	/// Name used for both the color and texture lookups, and as the name of the placeholder built
	/// by GetAdaptedGuiIngredient.
	/// </summary>
	static readonly StaticString UnknownIngredientName = "UnknownIngredient";

	public GuiIngredient(RecipeIngredientDefinition ingredientDefinition)
		: base((string)ingredientDefinition.Name)
	{
		if (ingredientDefinition ==  null)
		{
			throw new ArgumentNullException("ingredientDefinition");
		}

		this.IngredientDefinition = ingredientDefinition;
		this.GuiResource = new GuiResource(ingredientDefinition.Resource);
	}

	/// <summary>
	/// Builds a name-only placeholder; GuiResource and IngredientDefinition stay null.
	/// </summary>
	public GuiIngredient(StaticString ingredientName)
		: base((string)ingredientName)
	{
	}

	public GuiResource GuiResource { get; private set; }

	public RecipeIngredientDefinition IngredientDefinition { get; private set; }

	public StaticString ResourceName
	{
		get { return this.GuiResource.Name; }
	}

	public override string TooltipClass
	{
		get { return "Ingredient"; }
	}

	public Tags IgnoreContextTags
	{
		get { return null; }
	}

	public StaticString DefaultClass
	{
		get { return "ClassColonizedStarSystem"; }
	}

	public float GetStockValue(DepartmentOfTheTreasury departmentOfTheTreasury, SimulationObject location)
	{
		if (this.GuiResource != null)
		{
			return this.GuiResource.GetStockValue(location, departmentOfTheTreasury);
		}

		return 0;
	}

	public float CostInMainResource(ICostResolutionContext context, KeyValuePair<StaticString, object>[] interpreterVariables)
	{
		if (this.IngredientDefinition != null)
		{
			return this.IngredientDefinition.GetCostInMainResource(context, interpreterVariables);
		}

		return 0;
	}

	public Color GetColor(Empire empire)
	{
		// In god mode the real color shows even for a resource the empire does not know.
		if (this.IsKnown(empire) || GodGalaxyCursor.IsGuiInGodMode())
		{
			return Gui.GetColor(this.Name);
		}

		return Gui.GetColor(UnknownIngredientName);
	}

	public Texture2D GetImage(Empire empire, StaticString size)
	{
		if (this.IsKnown(empire) || GodGalaxyCursor.IsGuiInGodMode())
		{
			return base.GetImage(size);
		}

		return Gui.GetTexture(UnknownIngredientName, size);
	}

	public bool Exists(Empire empire)
	{
		return this.GuiResource.Exists(empire);
	}

	/// <summary>
	/// With no resource attached the ingredient counts as known, so name-only placeholders report
	/// themselves as known.
	/// </summary>
	public bool IsKnown(Empire empire)
	{
		if (this.GuiResource != null)
		{
			return this.GuiResource.IsKnown(empire);
		}
	
		return true;
	}

/// <summary>
/// Returns this instance when known, otherwise a fresh UnknownIngredient placeholder that reveals
/// nothing about the hidden resource; unlike GetColor and GetImage, god mode is not checked here.
/// </summary>
public GuiIngredient GetAdaptedGuiIngredient(Empire empire)
{
	if (this.IsKnown(empire))
	{
		return this;
	}
	else
	{
	    return new GuiIngredient(UnknownIngredientName);
	}
}

public IEnumerable<SimulationDescriptor> GetDescriptors()
{
	if (this.IngredientDefinition != null)
	{
		return this.IngredientDefinition.GetDescriptors();
	}
    
	return null;
}
}
