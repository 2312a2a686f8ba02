/*
 * Keeps a besieged colonized star system's OrbitingSiegePower equal to the summed SiegePower of
 * the contender fleets its definition finds. Load subscribes to docking, influence, diplomatic
 * ability, system state, invasion turn and visibility events. Most of these only set Dirty, and
 * the next ClientUpdate then either cancels when no contender remains or recomputes the power.
 * Begin and end of turn recompute too, and end of turn also checks for contenders. Initialize tags
 * the system with the besieged descriptor and raises EventSystemBesieged, finalize clears the
 * power and tag unless the system is destroyed, and Release unsubscribes everything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

public class SiegeStarSystemAction : StarSystemAction, ISerializable
{
	public static readonly StaticString ActionDefinitionReference = "SiegeStarSystemAction";

	private GameNode node;

	private DepartmentOfForeignAffairs departmentOfForeignAffairs;

	/// <summary>
	/// Set by event handlers and consumed by ClientUpdate, so several events arriving between
	/// updates lead to a single contender check and recompute.
	/// </summary>
	private bool dirty;

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public SiegeStarSystemActionDefinition SiegeStarSystemActionDefinition
	{
		get
		{
			return base.Definition as SiegeStarSystemActionDefinition;
		}
	}

	private bool Dirty
	{
		get
		{
			return this.dirty;
		}
		set
		{
			this.dirty = value;
		}
	}

	public SiegeStarSystemAction(ulong entityActionID, SiegeStarSystemActionDefinition definition, ColonizedStarSystem initiator)
		: base(entityActionID, definition, initiator, null)
	{
	}

	public SiegeStarSystemAction()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Passes over any NodePosition element in the stream; this class stores no node position
		// and takes its node from the colonized system in Load.
		serializer.Skip("NodePosition");
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// The node is cached so Release can unsubscribe from the same instance it subscribed to.
		this.node = base.ColonizedStarSystem.Node;
		this.node.OnDockedEntitiesCollectionChanged += Node_OnDockedEntitiesCollectionChanged;
		this.node.SystemWhichInfluencesChanged += Node_SystemWhichInfluencesChanged;
		this.node.DockedFleetsModified += Node_DockedFleetsModified;
		this.departmentOfForeignAffairs = base.ColonizedStarSystem.Empire.GetAgency<DepartmentOfForeignAffairs>();
		if (this.departmentOfForeignAffairs != null)
		{
			this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged += DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
		}
		// Sets the starting siege power before the system's own events are hooked, so the system
		// holds a current value as soon as loading ends.
		RefreshEffects();
		base.ColonizedStarSystem.OnStarSystemStateChanged += ColonizedStarSystem_OnStarSystemStateChanged;
		base.ColonizedStarSystem.OnLastInvasionTurnChanged += ColonizedStarSystem_OnLastInvasionTurnChanged;
		base.ColonizedStarSystem.OnVisibilityLayerChanged += ColonizedStarSystem_OnVisibilityLayerChanged;
		return true;
	}

	public override void Release()
	{
		if (this.departmentOfForeignAffairs != null)
		{
			this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged -= DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
			this.departmentOfForeignAffairs = null;
		}
		// Read before base.Release so the system is still available for unsubscribing and for the
		// notification sent after the base has released.
		ColonizedStarSystem colonizedStarSystem = base.ColonizedStarSystem;
		if (this.node != null)
		{
			this.node.DockedFleetsModified -= Node_DockedFleetsModified;
			this.node.OnDockedEntitiesCollectionChanged -= Node_OnDockedEntitiesCollectionChanged;
			this.node.SystemWhichInfluencesChanged -= Node_SystemWhichInfluencesChanged;
			this.node = null;
		}
		if (colonizedStarSystem != null)
		{
			colonizedStarSystem.OnStarSystemStateChanged -= ColonizedStarSystem_OnStarSystemStateChanged;
			colonizedStarSystem.OnLastInvasionTurnChanged -= ColonizedStarSystem_OnLastInvasionTurnChanged;
			colonizedStarSystem.OnVisibilityLayerChanged -= ColonizedStarSystem_OnVisibilityLayerChanged;
		}
		base.Release();
		// A destroyed system gets no siege state notification.
		if (colonizedStarSystem != null && !colonizedStarSystem.Destroyed)
		{
			colonizedStarSystem.NotifyStarSystemSiegeStateChanged();
		}
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		// The descriptor is looked up by BesiegedSystemTag and removed by that same name in
		// ClientFinalize.
		base.ColonizedStarSystem.AddDescriptor(Databases.GetDatabase<SimulationDescriptor>(false).GetValue(SiegeStarSystemActionDefinition.BesiegedSystemTag), false);
		base.ColonizedStarSystem.NotifyStarSystemSiegeStateChanged();
		IEventService service = Services.GetService<IEventService>();
		service.Notify(new EventSystemBesieged(base.ColonizedStarSystem.Empire, base.Initiator.GetEmpire(), base.ColonizedStarSystem));
	}

	protected override void ClientFinalize()
	{
		if (!base.ColonizedStarSystem.Destroyed)
		{
			base.ColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.OrbitingSiegePower, 0f);
			base.ColonizedStarSystem.RemoveDescriptorByName(SiegeStarSystemActionDefinition.BesiegedSystemTag);
			base.ColonizedStarSystem.Refresh(false);
		}
		base.ClientFinalize();
	}

	protected override void ClientUpdate()
	{
		base.ClientUpdate();
		if (this.Dirty)
		{
			this.Dirty = false;
			// Every dirty trigger re-runs the contender check, so a siege that lost all its fleets
			// ends on the next update rather than at end of turn.
			if (!SiegeStarSystemActionDefinition.CanFindAnyContender(base.ColonizedStarSystem))
			{
				CancelAction();
			}
			else
			{
				RefreshEffects();
			}
		}
	}

	public override void ClientBeginTurn()
	{
		base.ClientBeginTurn();
		RefreshEffects();
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		if (!SiegeStarSystemActionDefinition.CanFindAnyContender(base.ColonizedStarSystem))
		{
			CancelAction();
		}
		else
		{
			RefreshEffects();
		}
	}

	private void RefreshEffects()
	{
		float totalSiegePower = 0f;
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		// A system invaded during the current turn gets zero siege power. Otherwise, for example,
		// two contenders with SiegePower 10 and 15 give 25. Either way the value replaces the base
		// value rather than adding to it.
		if (base.ColonizedStarSystem.GetLastInvasionTurn() != game.Turn)
		{
			IEnumerable<Fleet> contenders = SiegeStarSystemActionDefinition.GetContenders(base.ColonizedStarSystem);
			foreach (Fleet contenderFleet in contenders)
			{
				totalSiegePower += contenderFleet.GetPropertyValue(SimulationProperties.Fleet.SiegePower);
			}
		}
		base.ColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.OrbitingSiegePower, totalSiegePower);
		// Refreshes the system so values derived from the new base value update before listeners
		// are told the siege state changed.
		base.ColonizedStarSystem.Refresh(false);
		base.ColonizedStarSystem.NotifyStarSystemSiegeStateChanged();
	}

	private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
	{
		// The double negations make this true exactly when the changed ability is
		// AttackInfluencedSystems or AttackOwnedSystems; any other ability change is ignored.
		if (!(e.DiplomaticAbilityDefinition.Name != DiplomaticAbilityDefinition.Names.AttackInfluencedSystems) || !(e.DiplomaticAbilityDefinition.Name != DiplomaticAbilityDefinition.Names.AttackOwnedSystems))
		{
			this.Dirty = true;
		}
	}

	private void Node_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void Node_DockedFleetsModified(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void Node_SystemWhichInfluencesChanged(object sender, SystemWhichInfluencesChangeEventArgs eventArgs)
	{
		this.Dirty = true;
	}

	private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
	{
		// A lost system ends the siege immediately instead of waiting for the next dirty update.
		if (base.ColonizedStarSystem.State == StarSystemState.Lost)
		{
			CancelAction();
		}
	}

	private void ColonizedStarSystem_OnLastInvasionTurnChanged(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void ColonizedStarSystem_OnVisibilityLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		this.Dirty = true;
	}
}
