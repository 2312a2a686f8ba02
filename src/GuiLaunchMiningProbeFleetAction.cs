/*
 * Fleet action GUI for launching a mining probe, extending the shared probe logic with a preview
 * of what the probe would yield on a planet. Refreshing from a fleet reads the probe's movement
 * cost, lifetime and two multipliers from that fleet. Refreshing with a planet also rebuilds two
 * gain lists by scaling planet properties by those multipliers. Read-only views of the lists are
 * created on first access and stay bound to the same lists, so each refresh shows through them
 * without fetching them again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;

public class GuiLaunchMiningProbeFleetAction : GuiProbeBasedFleetAction
{
	/// <summary>
	/// Planet property names read as deposit yields; each is scaled by the fleet's deposit
	/// multiplier.
	/// </summary>
	public static readonly StaticString[] DepositProperties = new StaticString[]
	{
        "Strategic1",
        "Strategic2",
        "Strategic3",
        "Strategic4",
        "Strategic5",
        "Strategic6",
        "Luxury1",
        "Luxury2",
        "Luxury3",
        "Luxury4",
        "Luxury5",
        "Luxury6",
        "Luxury7",
        "Luxury8",
        "Luxury9",
        "Luxury10",
        "Luxury11",
        "Luxury12",
        "Luxury13",
        "Luxury14",
        "Luxury15",
        "Luxury16",
        "Luxury17",
        "Luxury18",
        "Luxury19",
        "Luxury20",
        "Luxury21",
        "Luxury22",
        "Luxury23",
        "Luxury24"
	};

	/// <summary>
	/// Planet raw-yield property names, each scaled by the fleet's planet stats multiplier.
	/// </summary>
	public static readonly StaticString[] FIDSProperties = new StaticString[]
	{
		"PlanetRawFood",
		"PlanetRawIndustry",
		"PlanetRawDust",
		"PlanetRawScience",
		"PlanetRawPrestige"
	};

	/// <summary>
	/// Created once on first access as wrappers over the lists below, which are cleared and
	/// refilled in place rather than replaced.
	/// </summary>
	private ReadOnlyCollection<MiningProbeGain> depositGainsAsReadOnly;

	private ReadOnlyCollection<MiningProbeGain> fidsGainsAsReadOnly;

	private List<MiningProbeGain> depositGains = new List<MiningProbeGain>();

	private List<MiningProbeGain> fidsGains = new List<MiningProbeGain>();

	public GuiLaunchMiningProbeFleetAction(LaunchMiningProbeFleetActionDefinition definition)
		: base(definition)
	{
	}

	public override StaticString MaximumStockPropertyName
	{
		get { return SimulationProperties.Fleet.MaximumShipMiningProbeStock; }
	}

	public override StaticString ResourceName
	{
		get { return DepartmentOfTheTreasury.Resources.ShipMiningProbe; }
	}

	public override string TooltipClass
	{
		get { return "LaunchMiningProbeFleetAction"; }
	}

	public ReadOnlyCollection<MiningProbeGain> DepositGains
	{
		get
		{
			if (this.depositGainsAsReadOnly == null)
			{
				this.depositGainsAsReadOnly = this.depositGains.AsReadOnly();
			}
			return this.depositGainsAsReadOnly;
		}
	}

	public ReadOnlyCollection<MiningProbeGain> FidsiGains
	{
		get
		{
			if (this.fidsGainsAsReadOnly == null)
			{
				this.fidsGainsAsReadOnly = this.fidsGains.AsReadOnly();
			}
			return this.fidsGainsAsReadOnly;
		}
	}

	public int MiningProbeLifetime { get; private set; }

	public float DepositValueMultiplier { get; private set; }

	public float PlanetStatsMultiplier { get; private set; }

	/// <summary>
	/// Runs the single-argument refresh first so the scalar properties are current, then clears
	/// both lists; with a null planet they stay empty.
	/// </summary>
	public void RefreshFromFleet(Fleet fleet, Planet planet)
	{
		this.RefreshFromFleet(fleet);
		this.depositGains.Clear();
		this.fidsGains.Clear();
		if (planet == null)
		{
			return;
		}
		float depositValueMultiplier = fleet.GetPropertyValue(SimulationProperties.Fleet.MiningProbeDepositValueMultiplier);
		if (depositValueMultiplier > 0f)
		{
			for (int i = 0; i < GuiLaunchMiningProbeFleetAction.DepositProperties.Length; i++)
			{
				float depositGain = planet.GetPropertyValue(GuiLaunchMiningProbeFleetAction.DepositProperties[i]) * depositValueMultiplier;
				// Only positive deposit gains are listed: Luxury3 at 2 with a multiplier of 1.5
				// adds a gain of 3, while a property at 0 is skipped.
				if (depositGain > 0f)
				{
					this.depositGains.Add(new GuiLaunchMiningProbeFleetAction.MiningProbeGain(GuiLaunchMiningProbeFleetAction.DepositProperties[i], depositGain));
				}
			}
		}
		float planetStatsMultiplier = fleet.GetPropertyValue(SimulationProperties.Fleet.MiningProbePlanetStatsMultiplier);
		// Unlike deposits, every raw yield is listed when the multiplier is positive, zero values
		// included, so this list holds either all five entries or none.
		if (planetStatsMultiplier > 0f)
		{
			for (int j = 0; j < GuiLaunchMiningProbeFleetAction.FIDSProperties.Length; j++)
			{
				float fidsGain = planet.GetPropertyValue(GuiLaunchMiningProbeFleetAction.FIDSProperties[j]) * planetStatsMultiplier;
				this.fidsGains.Add(new GuiLaunchMiningProbeFleetAction.MiningProbeGain(GuiLaunchMiningProbeFleetAction.FIDSProperties[j], fidsGain));
			}
		}
	}

	public override void RefreshFromFleet(Fleet fleet)
	{
		base.RefreshFromFleet(fleet);
		LaunchMiningProbeFleetActionDefinition launchMiningProbeFleetActionDefinition = this.EntityActionDefinition as LaunchMiningProbeFleetActionDefinition;
		this.MovementPointCost = launchMiningProbeFleetActionDefinition.MovementCost.GetMovementCost(fleet, this.EntityActionDefinition);
		// The cast truncates, so a lifetime of 3.9 becomes 3.
		this.MiningProbeLifetime = (int)fleet.GetPropertyValue(SimulationProperties.Fleet.MiningProbeLifetime);
		this.DepositValueMultiplier = fleet.GetPropertyValue(SimulationProperties.Fleet.MiningProbeDepositValueMultiplier);
		this.PlanetStatsMultiplier = fleet.GetPropertyValue(SimulationProperties.Fleet.MiningProbePlanetStatsMultiplier);
	}

	/// <summary>
	/// Immutable pair of a planet property name and its scaled amount, shown in the preview.
	/// </summary>
	public class MiningProbeGain
	{
		public MiningProbeGain(StaticString resourceName, float amount)
		{
			this.ResourceName = resourceName;
			this.Amount = amount;
		}

		public StaticString ResourceName { get; private set; }

		public float Amount { get; private set; }
	}
}
