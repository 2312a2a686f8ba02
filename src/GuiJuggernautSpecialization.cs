/*
 * Presents a juggernaut specialization action in the GUI, optionally tied to an existing citadel.
 * The base action supplies the text and costs. This class adds a warning line to retrofit
 * descriptions when a given downloadable content is shared, and adds the ship's retrofit costs to
 * the displayed total. It takes effect descriptors from the attached citadel, or failing that from
 * the citadel definition the action names.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class GuiJuggernautSpecialization : GuiEntityAction, IDescriptorEffectProvider
{
	private static readonly StaticString ReadOnlyTooltipClass = "JuggernautSpecialization";

	/// <summary>
	/// Tooltip class exposed through TooltipClassActive, separate from the one returned by
	/// TooltipClass.
	/// </summary>
	private static readonly StaticString ReadOnlyTooltipClassActive = "JuggernautSpecializationActive";

	public GuiJuggernautSpecialization(SpecializeJuggernautShipActionDefinition definition)
		: base(definition, ActionCategory.CategoryJuggernautSpecialization)
	{
	}

	/// <summary>
	/// Used when the specialization belongs to a citadel; that citadel then drives DefaultClass and
	/// GetDescriptors.
	/// </summary>
	public GuiJuggernautSpecialization(SpecializeJuggernautShipActionDefinition definition, Citadel citadel)
		: base(definition, ActionCategory.CategoryJuggernautSpecialization)
	{
		this.Citadel = citadel;
	}

	public SpecializeJuggernautShipActionDefinition SpecializeJuggernautShipActionDefinition
	{
		get { return this.EntityActionDefinition as SpecializeJuggernautShipActionDefinition; }
	}

	public Citadel Citadel { get; private set; }

	public override string TooltipClass
	{
		get { return GuiJuggernautSpecialization.ReadOnlyTooltipClass; }
	}

	public string TooltipClassActive
	{
		get { return GuiJuggernautSpecialization.ReadOnlyTooltipClassActive; }
	}

	public StaticString DefaultClass
	{
		get
		{
			return this.Citadel != null ? Citadel.DefaultDescriptor : StaticString.Empty;
		}
	}

	public override string Description
	{
		get
		{
			string description = base.Description;
			// Only retrofit specializations get the extra warning line, and only when that content
			// is shared; all others return the base text unchanged.
			if (this.SpecializeJuggernautShipActionDefinition is SpecializeJuggernautRetrofitShipActionDefinition)
			{
				IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
				Gui.AssertNotNull(service);
				if (service.IsShared(DownloadableContent18.ReadOnlyName))
				{
					description = description + "\n" + Gui.Localize("%JuggernautSpecializationInvisibilityWarningDescription");
				}
			}
			return description;
		}
	}

	public override string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		// Non-retrofit definitions fall back to the base cost string.
		SpecializeJuggernautRetrofitShipActionDefinition specializeJuggernautShipActionDefinition = this.EntityActionDefinition as SpecializeJuggernautRetrofitShipActionDefinition;
		if (specializeJuggernautShipActionDefinition == null)
		{
			return base.GetFinalCostsString(costResolutionContext);
		}
		List<ICost> list = new List<ICost>();
		for (int i = 0; i < specializeJuggernautShipActionDefinition.Costs.Length; i++)
		{
			list.Add(specializeJuggernautShipActionDefinition.Costs[i]);
		}
		// The context must be the ship being specialized, since the retrofit costs are computed
		// for that ship and the design the action picks for it.
		Ship ship = costResolutionContext as Ship;
		Gui.AssertNotNull(ship);
		ShipDesign shipDesign = specializeJuggernautShipActionDefinition.GetShipDesign(ship);
		List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(costResolutionContext.Empire, ship, shipDesign);
		for (int j = 0; j < retrofitCosts.Count; j++)
		{
			list.Add(retrofitCosts[j]);
		}
		// Definition costs and retrofit costs share one list, so two fixed costs plus three
		// retrofit costs give five entries, which are merged and formatted with values rounded up.
		return Gui.MergeAndFormatCosts(list, costResolutionContext, null, Gui.Rounding.Ceil, true);
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (this.Citadel != null)
		{
			return this.Citadel.GetSimulationDescriptors();
		}
		// Resolution order is the attached citadel first, then the citadel definition looked up by
		// name; any other definition type, or a failed lookup, yields null.
		CitadelDefinition citadelDefinition;
		SpecializeJuggernautCitadelShipActionDefinition specializeJuggernautCitadelShipActionDefinition = this.SpecializeJuggernautShipActionDefinition as SpecializeJuggernautCitadelShipActionDefinition;
		if (specializeJuggernautCitadelShipActionDefinition != null)
		{
			IDatabase<CitadelDefinition> database = Databases.GetDatabase<CitadelDefinition>(false);
		    Gui.AssertNotNull(database);
			if (database.TryGetValue(specializeJuggernautCitadelShipActionDefinition.CitadelDefinitionName, out citadelDefinition))
			{
				return citadelDefinition.Descriptors;
			}
		}
		return null;
	}
}
