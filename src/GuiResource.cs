using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Wraps a resource definition for the GUI. Luxuries are known to an empire as the galaxy's
/// luxury state says; every other resource always exists and is known.
/// </summary>
public class GuiResource : GuiWrapper
{
	public GuiResource(ResourceDefinition resourceDefinition) : base((string)resourceDefinition.Name)
	{
		this.ResourceDefinition = resourceDefinition;
	}

	public ResourceDefinition ResourceDefinition { get; private set; }

	public StaticString TargetEffect
	{
		get
		{
			ResourceGuiElement resourceGuiElement = this.guiElement as ResourceGuiElement;
			return resourceGuiElement != null ? resourceGuiElement.TargetEffect : StaticString.Empty;
		}
	}

	public ResourceDefinition.Type ResourceType
	{
		get
		{
			return this.ResourceDefinition.ResourceType;
		}
	}

	public Color GetColor(Empire empire)
	{
		return this.Color;
	}

	public float GetStockValue(SimulationObject location, DepartmentOfTheTreasury departmentOfTheTreasury)
	{
		float value;
		if (departmentOfTheTreasury != null && departmentOfTheTreasury.TryGetResourceStockValue(location, this.Name, out value, true))
		{
			return value;
		}

		return 0f;
	}

	// mustBeKnown: the empire must also know the resource, not only have it in its galaxy.
	public bool Exists(Empire empire, bool mustBeKnown = false)
	{
		LuxuryState state = this.GetLuxuryState(empire);
		return mustBeKnown ? state >= LuxuryState.Known : state != LuxuryState.Inexistent;
	}

	public bool IsKnown(Empire empire)
	{
		return this.GetLuxuryState(empire) >= LuxuryState.Known;
	}

	private LuxuryState GetLuxuryState(Empire empire)
	{
		MajorEmpire majorEmpire = empire as MajorEmpire;
		if (this.ResourceType != ResourceDefinition.Type.Luxury || majorEmpire == null)
		{
			return LuxuryState.Known;
		}

		return majorEmpire.GetLuxuryState(this.Name);
	}
}
