/*
 * Tracks a planet construction that fleets parked at a star system pay for over several turns.
 * Load resolves the planet from the context GUID, hooks the node, system and planet events, and
 * picks a main fleet, restoring it from the saved GUID when one exists. At each client end turn
 * the fleets' net production, with the main fleet counted in full and the others scaled down, is
 * added to ProductionStock until it reaches the definition's cost for Constructible, and then the
 * action terminates. The event handlers cancel the action while its state is at or before Main,
 * and Release removes them. Subclasses supply the net property name and set Constructible.
 */
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public abstract class PlanetConstructionEmpireLocalAction : EmpireLocalAction
{
	/// <summary>
	/// Resolved from the context GUID in Load and cleared in Release; subclasses use it to hook
	/// their own planet events.
	/// </summary>
	protected Planet planet;

	/// <summary>
	/// The persisted identity of MainFleet, used to find the same fleet again among base.Fleets
	/// after a reload.
	/// </summary>
	private GameEntityGUID mainFleetGUID;

	public Fleet MainFleet { get; private set; }

	public float ProductionStock { get; private set; }

	protected abstract StaticString NetPropertyName { get; }

	public IConstructible Constructible { get; protected set; }

	protected PlanetConstructionEmpireLocalActionDefinition PlanetConstructionEmpireLocalActionDefinition { get { return this.Definition as PlanetConstructionEmpireLocalActionDefinition; } }

	public PlanetConstructionEmpireLocalAction(ulong entityActionID, PlanetConstructionEmpireLocalActionDefinition definition, Empire initiator, EntityActionContext_InitiatedPlanetConstructible context) : base(entityActionID, definition, initiator, context) { }

	protected PlanetConstructionEmpireLocalAction() { }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		// Only the accumulated stock and the main fleet GUID are saved; MainFleet itself is
		// rebuilt from the GUID in Load.
		this.ProductionStock = serializer.SerializeAttribute<float>("ProductionStock", this.ProductionStock);
		this.mainFleetGUID = serializer.SerializeAttribute<GameEntityGUID>("MainFleetGUID", this.mainFleetGUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	public float GetProductionCost()
	{
		return this.PlanetConstructionEmpireLocalActionDefinition.GetProductionCost(this.Constructible, this.Empire);
	}

	/// <summary>
	/// Sums the NetPropertyName value of every fleet and scales every fleet except MainFleet by the
	/// multiplier; e.g. a main fleet at 10 and one other fleet at 6 with a multiplier of 0.5 give
	/// 10 + 3 = 13.
	/// </summary>
	public float GetNetProduction()
	{
		float netProduction = 0f;
		foreach (Fleet fleet in base.Fleets)
		{
			if (fleet == this.MainFleet)
			{
				netProduction += fleet.GetPropertyValue(this.NetPropertyName);
			}
			else
			{
				netProduction += fleet.GetPropertyValue(this.NetPropertyName) * this.PlanetConstructionEmpireLocalActionDefinition.SecondaryFleetProductionMultiplier;
			}
		}
		return netProduction;
	}

	/// <summary>
	/// Returns int.MaxValue when nothing is produced, and 1 when one turn covers what is left,
	/// including a stock already past the cost; e.g. cost 100, stock 40 and net 13 leave 60, and
	/// Ceiling(60 / 13 = 4.6) gives 5 turns.
	/// </summary>
	public int GetRemainingTurns()
	{
		float netProduction = this.GetNetProduction();
		if (netProduction <= 0f)
		{
			return int.MaxValue;
		}
		float productionCost = this.GetProductionCost();
		float productionStock = this.ProductionStock;
		float remainingProduction = productionCost - productionStock;
		if (remainingProduction <= netProduction)
		{
			return 1;
		}
		return (int)System.Math.Ceiling((double)(remainingProduction / netProduction));
	}

	public override bool Load()
	{
		if (this.Context_InitiatedAction == null)
		{
			return false;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(service != null);
		if (!service.TryGetValue(this.Context_InitiatedAction.GUID, out this.planet))
		{
			Diagnostics.LogWarning("Could not retrieve entity #{0}", new object[]
			{
				this.Context_InitiatedAction.GUID
			});
			return false;
		}
		// GameNode is set and its events are hooked before base.Load; if base.Load then fails,
		// Release still removes these handlers because GameNode is already set.
		base.GameNode = this.planet.StarSystemNode;
		base.GameNode.SystemWhichInfluencesChanged += this.GameNode_SystemWhichInfluencesChanged;
		base.StarSystemNode.PlanetsChanged += this.StarSystemNode_PlanetsChanged;
		if (!base.Load())
		{
			return false;
		}
		this.planet.OnColonizedPlanetChanged += this.Planet_OnColonizedPlanetChanged;
		// An invalid GUID means no main fleet was saved, so the first fleet becomes main; if a
		// saved GUID matches no current fleet, MainFleet stays null and Load returns false.
		if (!this.mainFleetGUID.IsValid)
		{
			foreach (Fleet fleet in base.Fleets)
			{
				this.MainFleet = fleet;
				this.mainFleetGUID = fleet.GUID;
				break;
			}
		}
		else
		{
			foreach (Fleet fleet in base.Fleets)
			{
				if (fleet.GUID == this.mainFleetGUID)
				{
					this.MainFleet = fleet;
					break;
				}
			}
		}
		return this.MainFleet != null;
	}

	public override void Release()
	{
		if (base.GameNode != null)
		{
			base.GameNode.SystemWhichInfluencesChanged -= new System.EventHandler<SystemWhichInfluencesChangeEventArgs>(this.GameNode_SystemWhichInfluencesChanged);
			base.StarSystemNode.PlanetsChanged -= new System.EventHandler<CollectionChangeEventArgs>(this.StarSystemNode_PlanetsChanged);
		}
		if (this.planet != null)
		{
			this.planet.OnColonizedPlanetChanged -= new System.EventHandler<ColonizedPlanetChangedArgs>(this.Planet_OnColonizedPlanetChanged);
			this.planet = null;
		}
		this.Constructible = null;
		base.Release();
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		// Production accrues only while the action is in Main state and its node is not locked;
		// other turns add nothing.
		if (this.State != EntityActionState.Main || base.GameNode.IsLocked)
		{
			return;
		}
		// Termination fires on the turn the stock reaches or passes the cost, so any excess is not
		// carried anywhere.
		this.ProductionStock += this.GetNetProduction();
		if (this.ProductionStock >= this.GetProductionCost())
		{
			this.TerminateAction();
		}
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		EntityActionContext_InitiatedPlanetConstructible entityActionContext_InitiatedPlanetConstructible = this.Context as EntityActionContext_InitiatedPlanetConstructible;
		Diagnostics.Assert(entityActionContext_InitiatedPlanetConstructible != null);
		Diagnostics.Assert(entityActionContext_InitiatedPlanetConstructible.InitiatorFleet != null);
		this.MainFleet = entityActionContext_InitiatedPlanetConstructible.InitiatorFleet;
		this.mainFleetGUID = this.MainFleet.GUID;
	}

	protected override void ClientCancel()
	{
		base.ClientCancel();
		foreach (Fleet fleet in base.Fleets)
		{
			foreach (Ship ship in fleet.ShipsIncludingHero)
			{
				// Every ship, hero included, gets float.MaxValue spent movement, and each fleet is
				// refreshed afterwards so the new base value takes effect.
				ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, float.MaxValue);
			}
			fleet.Refresh(false);
		}
	}

	protected override void OnFleetLeft(Fleet fleet)
	{
		base.OnFleetLeft(fleet);
		// The first remaining fleet is promoted to main; if none remain, MainFleet and its GUID
		// still refer to the fleet that left.
		if (fleet != this.MainFleet)
		{
			return;
		}
		foreach (Fleet remainingFleet in base.Fleets)
		{
			this.MainFleet = remainingFleet;
			this.mainFleetGUID = remainingFleet.GUID;
			return;
		}
	}

	private void GameNode_SystemWhichInfluencesChanged(object sender, SystemWhichInfluencesChangeEventArgs e)
	{
		// State ordering matters here: states at or before Main are cancelled and later states are
		// left alone, as in the two handlers below.
		if (this.State <= EntityActionState.Main && !base.HasValidFleets)
		{
			this.CancelAction(false);
		}
	}

	private void Planet_OnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
	{
		if (this.State <= EntityActionState.Main && e.NewColonizedPlanet != null)
		{
			this.CancelAction(false);
		}
	}

	private void StarSystemNode_PlanetsChanged(object sender, CollectionChangeEventArgs e)
	{
		// Only the removal of this action's own planet from the system counts; other planet
		// changes are ignored.
		if (e.Action == CollectionChangeAction.Remove && e.Element == this.planet && this.State <= EntityActionState.Main)
		{
			this.CancelAction(false);
		}
	}
}
