using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The senator of one politics in an empire's senate: a simulation object whose Support property
/// says how much the politics is backed, with the support status the senate last gave it.
/// </summary>
public class Senator : SimulationObjectWrapper
{
	public Senator(PoliticsDefinition politics) : base(new StaticString("Senator#" + politics.Name))
	{
		this.Politics = politics;
	}

	public PoliticsDefinition Politics { get; private set; }

	public PoliticsSupportStatusDefinition CurrentPoliticsSupportStatusDefinition { get; set; }

	public Hero RepresentativeHero { get; set; }

	public float Support
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Senator.Support);
		}

		set
		{
			this.SetPropertyBaseValue(SimulationProperties.Senator.Support, value);
		}
	}
}
