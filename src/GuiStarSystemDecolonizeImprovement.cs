/*
 * Wraps a decolonization improvement definition for the GUI. Both interface members look up the
 * interior agency of the decolonized system's empire. The ship member reports that a colonization
 * ship is provided only when that empire can neither buy outposts, use roots nor has a super
 * colonizer. The resource member asks the agency to compute the returned amounts and gives null
 * when the empire has no such agency.
 */
using Cyrotor;
using Cyrotor.Collections;


public class GuiStarSystemDecolonizeImprovement : GuiConstructibleElement, IDecolonizationEffectsProvider
{
	#region Constructors and Finalizer

	public GuiStarSystemDecolonizeImprovement(StarSystemDecolonizeImprovementDefinition improvement) : base(improvement)
	{
	}

	#endregion

	#region Public Properties

	public override string TooltipClass
	{
		get
		{
			return "DecolonizationConstructible";
		}
	}

	/// <summary>
	/// Defaults to true when the empire has no interior agency.
	/// </summary>
	bool IDecolonizationEffectsProvider.ProvidesColonizationShip(ColonizedStarSystem colonizedStarSystem)
	{
		var empire = colonizedStarSystem.Empire;
		var interiorMinister = empire.GetAgency<DepartmentOfTheInterior>();
		if (interiorMinister != null)
		{
			return (interiorMinister.CanBuyOutposts == false && interiorMinister.CanUseRoots() == false && interiorMinister.HasSuperColonizer == false);
		}

		return true;
	}
	#endregion

	#region Public Methods

	Pair<StaticString, float>[] IDecolonizationEffectsProvider.GetResources(ColonizedStarSystem colonizedStarSystem)
	{
		var empire = colonizedStarSystem.Empire;
		var interiorMinister = empire.GetAgency<DepartmentOfTheInterior>();
		if (interiorMinister != null)
		{
			// The constructible is cast back to the decolonize definition passed to the
			// constructor before the agency computes amounts for the given system.
			return interiorMinister.ComputeResourceAmounts(this.Constructible as StarSystemDecolonizeImprovementDefinition, colonizedStarSystem);
		}

		return null;
	}

	#endregion
}
