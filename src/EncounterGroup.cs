/*
 * Models one side of an encounter: index 0 is the attacker, index 1 the defender and any other
 * index a spectator. Contenders join through AddContender, and the first owner becomes the Leader.
 * RegisterContenderSetup feeds both the initial and the AI setups. ResetPlayPrerequisiteContext
 * fills the prerequisite context from the leader, rebuilds the list of available plays and picks a
 * default play for the current Setup. SetFinalSetup stores the submitted setup, and ParseSetup
 * turns a setup into flotillas, garrison ships, mode descriptors, a group status and spent play
 * costs. Rewards go to the leader's empire, and Dispose tears all of it down.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class EncounterGroup : EncounterEntity, IEncounterEmpireRewardHolder, IBattleActionProvider
{
	/// <summary>
	/// The role comes only from the index, so index 2 or higher is always a spectator. Encounter
	/// must not be null, because the simulation object name reads Encounter.GUID and the Setup
	/// getter reads Encounter.State. The rewards, plays and efficiencies lists already exist at
	/// this point because they are field initializers.
	/// </summary>
	public EncounterGroup(GameEntityGUID encounterEntityGUID, Encounter encounter, int index, EncounterPlaybookDefinition playbookDefinition) : base(encounterEntityGUID, null)
	{
		this.Index = index;
		if (index == 0)
		{
			this.Role = EncounterGroupRole.Attacker;
		}
		else if (index == 1)
		{
			this.Role = EncounterGroupRole.Defender;
		}
		else
		{
			this.Role = EncounterGroupRole.Spectator;
		}
		this.GroupEncounterGUID = encounterEntityGUID;
		this.Encounter = encounter;
		this.PlayDefinition = null;
		this.PlayStatus = EncounterPlayStatusTags.Undefined;
		this.GroupStatus = EncounterGroupStatus.Undefined;
		this.Contenders = new List<EncounterContender>();
		this.Flotillas = null;
		this.UnassignedShips = null;
		this.initialSetup = new EncounterGroupSetup(this.Role);
		this.aiSetup = new EncounterGroupSetup(this.Role);
		this.PlaybookDefinition = playbookDefinition;
		// The simulation object is built before any property or descriptor work, because the later
		// methods read and write simulation properties on it.
		base.BuildSimulationObject(string.Format("Group#{0} ({1})", this.Index, this.Encounter.GUID));
		// At this point there is no Leader and the play list is empty, so the best play is null
		// and SetSetupPlay returns without touching the setup. The real default play is chosen
		// later by ResetPlayPrerequisiteContext.
		this.ResetSetupDefaultPlay();
		this.AdditionalGroupEntities = new List<EncounterEntity>();
		this.Citadels = new List<EncounterCitadel>();
	}

	/// <summary>
	/// Returns the live list rather than a copy, so changes a caller makes to it are seen by the
	/// apply and clear methods.
	/// </summary>
	public List<EncounterEmpireReward> EmpireRewards
	{
		get
		{
			return this.empireRewards;
		}
	}

	public void AddReward(EncounterEmpireReward reward)
	{
		this.empireRewards.Add(reward);
	}

	/// <summary>
	/// Leader must be set, because Leader.Empire is read before the null test. Rewards are applied
	/// in the order they were added.
	/// </summary>
	public void ClientApplyRewards(Encounter encounter)
	{
		Empire empire = this.Leader.Empire;
		if (empire == null)
		{
			return;
		}
		for (int i = 0; i < this.empireRewards.Count; i++)
		{
			this.empireRewards[i].ClientApplyReward(empire, encounter);
		}
	}

	/// <summary>
	/// Server-side counterpart of ClientApplyRewards, with the same leader precondition and the
	/// same order of application.
	/// </summary>
	public void ServerApplyRewards(Encounter encounter)
	{
		Empire empire = this.Leader.Empire;
		if (empire == null)
		{
			return;
		}
		for (int i = 0; i < this.empireRewards.Count; i++)
		{
			this.empireRewards[i].ServerApplyReward(empire, encounter);
		}
	}

	/// <summary>
	/// Each reward is disposed before the list is emptied. It is called only from Dispose.
	/// </summary>
	private void ClearRewards()
	{
		for (int i = 0; i < this.empireRewards.Count; i++)
		{
			this.empireRewards[i].Dispose();
		}
		this.empireRewards.Clear();
	}

	/// <summary>
	/// Raised after SetInitialSetup or SetFinalSetup replaces a setup. Handlers run synchronously
	/// on the caller's thread.
	/// </summary>
	public event Action OnSetupModified;

	public Encounter Encounter { get; private set; }

	public int Index { get; private set; }

	public EncounterGroupStatus GroupStatus { get; set; }

	public EncounterGroupRole Role { get; private set; }

	public List<EncounterContender> Contenders { get; private set; }

	public List<EncounterEntity> AdditionalGroupEntities { get; private set; }

	public List<EncounterCitadel> Citadels { get; private set; }

	public EncounterFlotilla[] Flotillas { get; private set; }

	public EncounterShipInactive[] UnassignedShips { get; private set; }

	public EncounterShipInactive[] UnassignedReinforcementShips { get; private set; }

	public EncounterContender Leader { get; private set; }

	/// <summary>
	/// In every other case, such as Loading during the initial execution, Setup once a final setup
	/// exists, or any later state, it returns finalSetup, which stays null until SetFinalSetup. For
	/// example, with State Setup and no final setup it returns initialSetup, and after
	/// SetFinalSetup it returns the submitted one. Simple encounters always use initialSetup.
	/// </summary>
	public EncounterGroupSetup Setup
	{
		get
		{
			// Until a setup is submitted (SetFinalSetup), the setup being made is the initial one.
			if (this.Encounter.State == EncounterState.MatchmakingCreation || (!this.Encounter.IsInitialExecution && this.Encounter.State == EncounterState.Loading) || this.Encounter.IsSimpleEncounter || (this.Encounter.State == EncounterState.Setup && this.finalSetup == null))
			{
				return this.initialSetup;
			}
			return this.finalSetup;
		}
	}

	public EncounterGroupSetup InitialSetup
	{
		get
		{
			return this.initialSetup;
		}
	}

	public EncounterGroupSetup FinalSetup
	{
		get
		{
			return this.finalSetup;
		}
	}

	/// <summary>
	/// True once SetFinalSetup has stored a non-null setup. Passing null to SetFinalSetup makes
	/// this false again.
	/// </summary>
	public bool HasSetupBeenValidated
	{
		get
		{
			return this.finalSetup != null;
		}
	}

	public EncounterPlaybookDefinition PlaybookDefinition { get; private set; }

	/// <summary>
	/// AsReadOnly wraps the live list without copying it, so the cached wrapper also shows later
	/// Clear and Add calls made by BuildAvailablePlays.
	/// </summary>
	public ReadOnlyCollection<EncounterPlayDefinition> AvailablePlays
	{
		get
		{
			if (this.cachedAvailablePlays == null)
			{
				this.cachedAvailablePlays = this.availablePlays.AsReadOnly();
			}
			return this.cachedAvailablePlays;
		}
	}

	public EncounterPlayDefinition PlayDefinition { get; private set; }

	public EncounterPlayStatusTags PlayStatus { get; private set; }

	public PrerequisiteContext PlayPrerequisiteContext
	{
		get
		{
			return this.playPrerequisiteContext;
		}
	}

	public bool IsReady { get; private set; }

	public override EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.Group;
		}
	}

	public override EncounterEntityType SubEntityType
	{
		get
		{
			return EncounterEntityType.Flotilla;
		}
	}

	public override IEnumerable<IEncounterEntity> SubEntities
	{
		get
		{
			return this.Flotillas;
		}
	}

	public override StaticString SimulationObjectDefaultDescriptor
	{
		get
		{
			return EncounterGroup.defaultSimulationClass;
		}
	}

	/// <summary>
	/// The simulation property is a float rounded to the nearest int, so for example 2.6 gives 3.
	/// </summary>
	public int VictoryLevel
	{
		get
		{
			int value = Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.EncounterGroup.VictoryLevel));
			return value;
		}
	}

	/// <summary>
	/// Returns the first group in Encounter.Groups, other than this one, whose role is attacker or
	/// defender. For group 0 this is group 1. A spectator gets group 0, because that group comes
	/// first.
	/// </summary>
	public EncounterGroup GetOpponent()
	{
		if (this.Encounter == null)
		{
			return null;
		}
		for (int i = 0; i < this.Encounter.Groups.Length; i++)
		{
			EncounterGroup encounterGroup = this.Encounter.Groups[i];
			if (encounterGroup == this)
			{
				continue;
			}
			if (encounterGroup.Role != EncounterGroupRole.Spectator && encounterGroup.Role != EncounterGroupRole.Undefined)
			{
				return encounterGroup;
			}
		}
		return null;
	}

	/// <summary>
	/// Uses the same scan as GetOpponent but returns that group's Leader, which is null if the
	/// group has no owner contender.
	/// </summary>
	public EncounterContender GetOpponentLeader()
	{
		if (this.Encounter == null)
		{
			return null;
		}
		for (int i = 0; i < this.Encounter.Groups.Length; i++)
		{
			EncounterGroup encounterGroup = this.Encounter.Groups[i];
			if (encounterGroup == this)
			{
				continue;
			}
			if (encounterGroup.Role != EncounterGroupRole.Spectator && encounterGroup.Role != EncounterGroupRole.Undefined)
			{
				return encounterGroup.Leader;
			}
		}
		return null;
	}

	/// <summary>
	/// A contender that is already present is ignored. The first contender with the Owner role
	/// becomes Leader. A later owner is still added to Contenders and gets this group, but it only
	/// logs a warning and does not become leader.
	/// </summary>
	public void AddContender(EncounterContender contender)
	{
		if (!this.Contenders.Contains(contender))
		{
			this.Contenders.Add(contender);
			if (contender.Role == EncounterContenderRole.Owner)
			{
				if (this.Leader != null)
				{
					global::Encounter.LogWarning("A contender associated to the empire #{0} is already defined as leader for the group #{1}. Operation aborted", new object[]
					{
						this.Leader.Empire.Index,
						this.Index
					});
				}
				else
				{
					this.Leader = contender;
				}
			}
			contender.Group = this;
		}
	}

	/// <summary>
	/// Adding the same citadel twice has no effect, so it becomes a child and is registered in the
	/// repository only once.
	/// </summary>
	public void RegisterCitadel(EncounterCitadel citadel, IEncounterEntityRepository repository)
	{
		if (!this.Citadels.Contains(citadel))
		{
			this.Citadels.Add(citadel);
			base.AddChild(citadel);
			repository.Register(citadel);
		}
	}

	/// <summary>
	/// Returns false for a null play or a missing leader. Otherwise cost values are evaluated in
	/// the play prerequisite context, so ResetPlayPrerequisiteContext must have created that
	/// context first.
	/// </summary>
	public bool CanAffordPlay(EncounterPlayDefinition play)
	{
		return play != null && !(this.Leader == null) && DepartmentOfTheTreasury.CanAffordCosts(this.Leader.Empire, play, this.playPrerequisiteContext.InterpreterContext);
	}

	/// <summary>
	/// Checked in this order: any contender in Retreat mode, then a GroupModeRetreat descriptor on
	/// the group, then the ship states. Only ships in flotillas are examined, not unassigned ones.
	/// </summary>
	public bool HasRetreated()
	{
		for (int i = 0; i < this.Contenders.Count; i++)
		{
			if (this.Contenders[i].EncounterMode == EncounterMode.Retreat)
			{
				return true;
			}
		}
		if (base.SimulationObject.GetDescriptorNameFromType(EncounterGroup.modeDescriptorType) == EncounterGroup.modeRetreatDescriptorName)
		{
			return true;
		}
		// The loop stops at the first active ship. Destroyed ships are skipped, and a deactivated
		// ship counts only if it cannot be captured after the encounter. Example: deactivated
		// capturable plus deactivated uncapturable gives true. Deactivated uncapturable followed
		// by an active ship gives false. No ships at all gives false.
		bool hasActiveShip = false;
		bool hasUncapturableShip = false;
		foreach (EncounterShip encounterShip in this.GetEncounterShips())
		{
			if (encounterShip.Status == EncounterEntityStatus.Active)
			{
				hasActiveShip = true;
				hasUncapturableShip = true;
				break;
			}
			if (encounterShip.Status != EncounterEntityStatus.Destroyed)
			{
				if (encounterShip.Status == EncounterEntityStatus.Deactivated)
				{
					if (!encounterShip.Ship.CanBeCapturedAfterEncounter)
					{
						hasUncapturableShip = true;
					}
				}
			}
		}
		// hasActiveShip means an Active ship was found and always forces false. hasUncapturableShip is also set in that
		// case, so it is read only together with !hasActiveShip.
		return hasUncapturableShip && !hasActiveShip;
	}

	/// <summary>
	/// The given object itself is stored. During the Setup state this switches the Setup property
	/// from the initial setup to this one.
	/// </summary>
	public void SetFinalSetup(EncounterGroupSetup setup)
	{
		this.finalSetup = setup;
		if (this.OnSetupModified != null)
		{
			this.OnSetupModified();
		}
	}

	/// <summary>
	/// Replaces the setup that Setup returns during matchmaking, reloads, simple encounters and the
	/// setup phase before a final setup exists.
	/// </summary>
	public void SetInitialSetup(EncounterGroupSetup setup)
	{
		this.initialSetup = setup;
		if (this.OnSetupModified != null)
		{
			this.OnSetupModified();
		}
	}

	/// <summary>
	/// Besides the checked arguments, Leader must be set, because its EncounterMode and Empire are
	/// read further down. Each contender parses its own part first. Then flotillas are built and
	/// their ships handed to garrisons, unassigned ships are added, mode descriptors and counts are
	/// set, and finally the status, costs and distribution method are recorded.
	/// </summary>
	public void ParseSetup(EncounterGroupSetup setup, IEncounterEntityRepository encounterEntityRepository)
	{
		if (setup == null)
		{
			throw new ArgumentNullException("setup");
		}
		if (setup.PlayDefinition == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The setup does not provide a valid play.");
		}
		this.PlayDefinition = setup.PlayDefinition;
		// One array holds both kinds of flotilla: main flotillas take slots 0..n-1 and
		// reinforcements follow. For example, 3 main and 2 reinforcement setups fill slots 0-2 and
		// 3-4. flotillaSlot runs across both loops to keep that layout.
		this.Flotillas = new EncounterFlotilla[setup.FlotillaSetups.Count + setup.ReinforcementFlotillaSetups.Count];
		bool hasMainFlotillaShips = false;
		for (int i = 0; i < this.Contenders.Count; i++)
		{
			// Contender setups are looked up by the contender's empire index, which is the key the
			// setup uses for contender setups.
			EncounterContenderSetup contenderSetupByContenderIndex = setup.GetContenderSetupByContenderIndex(this.Contenders[i].Empire.Index);
			this.Contenders[i].ParseSetup(contenderSetupByContenderIndex);
		}
		int flotillaSlot = 0;
		int theoreticalFlotillasCount = setup.FlotillaSetups.Count;
		int effectiveFlotillasCount = 0;
		for (int j = 0; j < setup.FlotillaSetups.Count; j++)
		{
			// The flotilla Index is j, its position among main flotillas only. Reinforcement
			// flotillas restart at 0, so a main and a reinforcement flotilla can share an Index.
			EncounterFlotilla mainFlotilla = new EncounterFlotilla(encounterEntityRepository.GenerateEncounterEntityGUID(), setup.FlotillaSetups[j].FlotillaDefinition, j, this, false);
			// Registered before ParseSetup runs, so the flotilla already has its repository entry
			// while it builds its ships.
			encounterEntityRepository.Register(mainFlotilla);
			mainFlotilla.ParseSetup(setup.FlotillaSetups[j], encounterEntityRepository);
			this.Flotillas[flotillaSlot] = mainFlotilla;
			base.AddChild(mainFlotilla);
			// Only main flotillas with at least one ship set hasMainFlotillaShips, so a group holding nothing but
			// reinforcement ships ends up Invalid.
			if (mainFlotilla.Ships.Length > 0)
			{
				effectiveFlotillasCount++;
				hasMainFlotillaShips = true;
				for (int k = 0; k < mainFlotilla.Ships.Length; k++)
				{
					this.AddShipInGarrison(mainFlotilla.Ships[k]);
				}
			}
			flotillaSlot++;
		}
		int theoreticalReinforcementFlotillasCount = setup.ReinforcementFlotillaSetups.Count;
		int effectiveReinforcementFlotillasCount = 0;
		for (int l = 0; l < setup.ReinforcementFlotillaSetups.Count; l++)
		{
			// The true flag marks this flotilla as a reinforcement, unlike the false passed for
			// main flotillas.
			EncounterFlotilla reinforcementFlotilla = new EncounterFlotilla(encounterEntityRepository.GenerateEncounterEntityGUID(), setup.ReinforcementFlotillaSetups[l].FlotillaDefinition, l, this, true);
			encounterEntityRepository.Register(reinforcementFlotilla);
			reinforcementFlotilla.ParseSetup(setup.ReinforcementFlotillaSetups[l], encounterEntityRepository);
			// Every reinforcement flotilla gets the play's spawn parameters at the setup's
			// ReinforcementSpawnParametersIndex.
			reinforcementFlotilla.SetSpawnParametersDefinition(setup.PlayDefinition.GetReinforcementSpawnParameters(setup.ReinforcementSpawnParametersIndex));
			this.Flotillas[flotillaSlot] = reinforcementFlotilla;
			base.AddChild(reinforcementFlotilla);
			if (reinforcementFlotilla.Ships.Length > 0)
			{
				effectiveReinforcementFlotillasCount++;
				for (int m = 0; m < reinforcementFlotilla.Ships.Length; m++)
				{
					this.AddShipInGarrison(reinforcementFlotilla.Ships[m]);
				}
			}
			flotillaSlot++;
		}
		// Ships left out of every flotilla are still built as inactive encounter ships and handed
		// to a contender garrison, so they stay part of the group.
		this.UnassignedShips = setup.UnassignedShipList.BuildInactiveEncounterShips();
		for (int n = 0; n < this.UnassignedShips.Length; n++)
		{
			this.AddShipInGarrison(this.UnassignedShips[n]);
		}
		this.UnassignedReinforcementShips = setup.UnassignedReinforcementShipList.BuildInactiveEncounterShips();
		for (int reinforcementShipIndex = 0; reinforcementShipIndex < this.UnassignedReinforcementShips.Length; reinforcementShipIndex++)
		{
			this.AddShipInGarrison(this.UnassignedReinforcementShips[reinforcementShipIndex]);
		}
		StaticString modeDescriptorName = null;
		StaticString opponentModeDescriptorName = null;
		// Modes other than Auto, Manual and Retreat leave both names null, so no mode descriptor
		// is added.
		switch (this.Leader.EncounterMode)
		{
		case EncounterMode.Auto:
			modeDescriptorName = EncounterGroup.modeAutoDescriptorName;
			break;
		case EncounterMode.Manual:
			modeDescriptorName = EncounterGroup.modeManualDescriptorName;
			break;
		case EncounterMode.Retreat:
			modeDescriptorName = EncounterGroup.modeRetreatDescriptorName;
			opponentModeDescriptorName = EncounterGroup.modeRetreatOpponentDescriptorName;
			break;
		}
		// Theoretical counts include empty flotilla setups and effective counts do not. For
		// example, 3 main setups with one empty give 3 and 2.
		this.SetFlotillasCount(theoreticalFlotillasCount, effectiveFlotillasCount, theoreticalReinforcementFlotillasCount, effectiveReinforcementFlotillasCount);
		if (modeDescriptorName != null)
		{
			SimulationDescriptor modeDescriptor = null;
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			global::Encounter.AssertNotNull(database);
			// A descriptor name missing from the database is skipped without error.
			if (database.TryGetValue(modeDescriptorName, out modeDescriptor))
			{
				this.AddDescriptor(modeDescriptor, false);
			}
			if (opponentModeDescriptorName != null)
			{
				SimulationDescriptor opponentModeDescriptor = null;
				if (database.TryGetValue(opponentModeDescriptorName, out opponentModeDescriptor))
				{
					// Retreat also marks the opposing group, which must exist at this point.
					EncounterGroup opponent = this.GetOpponent();
					Game.AssertNotNull<EncounterGroup>(opponent);
					opponent.AddDescriptor(opponentModeDescriptor, false);
				}
			}
		}
		// Refreshed so that the mode descriptors and flotilla counts take effect before the status
		// is set.
		this.Refresh(false);
		if (hasMainFlotillaShips)
		{
			this.GroupStatus = EncounterGroupStatus.Valid;
		}
		else
		{
			this.GroupStatus = EncounterGroupStatus.Invalid;
		}
		// Each play cost is evaluated in the prerequisite context and withdrawn as a negative
		// transfer. For example, a cost of 20 transfers -20 of that resource. The result of each
		// transfer is not checked.
		if (this.PlayDefinition != null && this.PlayDefinition.Costs != null)
		{
			DepartmentOfTheTreasury treasuryDepartment = this.Leader.Empire.GetAgency<DepartmentOfTheTreasury>();
			if (treasuryDepartment != null)
			{
				for (int costIndex = 0; costIndex < this.PlayDefinition.Costs.Length; costIndex++)
				{
					treasuryDepartment.TryTransferResources(this.Leader.Empire, this.PlayDefinition.Costs[costIndex].ResourceName, -this.PlayDefinition.Costs[costIndex].GetValue(this.playPrerequisiteContext.InterpreterContext));
				}
			}
		}
		if (this.Leader != null)
		{
			// Only non-reinforcement garrisons remember the chosen distribution method. The
			// defense department also keeps it as the last selection.
			for (int garrisonIndex = 0; garrisonIndex < this.Leader.Garrisons.Length; garrisonIndex++)
			{
				if (!this.Leader.Garrisons[garrisonIndex].Reinforcement)
				{
					this.Leader.Garrisons[garrisonIndex].Garrison.PreferredEncounterShipsDistributionMethod = setup.CurrentDistributionMethod;
				}
			}
			DepartmentOfDefense defenseDepartment = this.Leader.Empire.GetAgency<DepartmentOfDefense>();
			if (defenseDepartment != null)
			{
				defenseDepartment.LastSelectedEncounterShipDistributionMethod = setup.CurrentDistributionMethod;
			}
		}
	}

	/// <summary>
	/// The list is cleared first. A null empire therefore leaves it empty, without even the
	/// fallback play. Plays are added in this order: filled deck slots, then plays unlocked by hero
	/// ships in the current Setup, then playbook plays that pass their prerequisites, with
	/// duplicates skipped in the last two steps.
	/// </summary>
	public void BuildAvailablePlays(Empire sourceEmpire)
	{
		this.availablePlays.Clear();
		if (sourceEmpire == null)
		{
			return;
		}
		DepartmentOfDefense agency = sourceEmpire.GetAgency<DepartmentOfDefense>();
		if (agency != null)
		{
			EncounterPlayDeck playDeck = agency.PlayDeck;
			if (playDeck != null)
			{
				for (int i = 0; i < playDeck.Slots.Length; i++)
				{
					if (playDeck.Slots[i].State == EncounterPlayDeckSlot.SlotState.Filled)
					{
						this.availablePlays.Add(playDeck.Slots[i].Play);
					}
				}
			}
		}
		// This reads the Setup property, so it uses the initial or final setup depending on the
		// encounter state, and that setup must not be null.
		foreach (EncounterShipSetup encounterShipSetup in this.Setup.GetHeroShipSetups())
		{
			HeroShip heroShip = encounterShipSetup.Ship as HeroShip;
			if (heroShip != null && heroShip.Hero != null)
			{
				for (int j = 0; j < heroShip.Hero.UnlockedEncounterPlayDefinitions.Count; j++)
				{
					if (!this.availablePlays.Contains(heroShip.Hero.UnlockedEncounterPlayDefinitions[j]))
					{
						this.availablePlays.Add(heroShip.Hero.UnlockedEncounterPlayDefinitions[j]);
					}
				}
			}
		}
		if (this.PlaybookDefinition != null && this.PlaybookDefinition.Plays != null)
		{
			for (int k = 0; k < this.PlaybookDefinition.Plays.Length; k++)
			{
				EncounterPlayDefinition playDefinition = this.PlaybookDefinition.Plays[k].GetPlayDefinition();
				// A null prerequisite context lets every playbook play through unchecked.
				if (playDefinition != null && (this.playPrerequisiteContext == null || PrerequisiteHelper.CheckPrerequisites(this.playPrerequisiteContext, playDefinition, EncounterPlayDefinition.Tags.Discard)) && !this.availablePlays.Contains(playDefinition))
				{
					this.availablePlays.Add(playDefinition);
				}
			}
		}
		// Used only when no source gave a play. The registry value names a play in the database,
		// and nothing is added if the database or the name is missing.
		if (this.availablePlays.Count == 0)
		{
			EncounterPlayDefinition encounterPlayDefinition = null;
			string value = (string)Runtime.Registry.GetValue(EncounterGroup.FallbackPlayRegistryKey);
			IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
			if (database != null && database.TryGetValue(value, out encounterPlayDefinition))
			{
				this.availablePlays.Add(encounterPlayDefinition);
			}
		}
	}

	/// <summary>
	/// Picks the affordable play that the leader's defense department reports as most often
	/// selected. Ties keep the earlier play because the comparison is strict. Starting at -1 lets a
	/// play with 0 selections win. Example: counts 3, 5, 5 pick the second play. Without a leader
	/// no play is affordable, so the result is null.
	/// </summary>
	public EncounterPlayDefinition GetBestFullyAvailablePlay()
	{
		int bestPlaySelectionsCount = -1;
		EncounterPlayDefinition result = null;
		for (int i = 0; i < this.availablePlays.Count; i++)
		{
			EncounterPlayDefinition encounterPlayDefinition = this.availablePlays[i];
			if (encounterPlayDefinition != null)
			{
				if (this.CanAffordPlay(encounterPlayDefinition))
				{
					if (this.Leader != null)
					{
						DepartmentOfDefense agency = this.Leader.Empire.GetAgency<DepartmentOfDefense>();
						if (agency != null)
						{
							int playSelectionsCount = agency.GetPlaySelectionsCount(encounterPlayDefinition.Name);
							if (playSelectionsCount > bestPlaySelectionsCount)
							{
								bestPlaySelectionsCount = playSelectionsCount;
								result = encounterPlayDefinition;
							}
						}
					}
					else
					{
						return encounterPlayDefinition;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns one average range efficiency for each available play, in the same order. The
	/// returned list is the shared field, so a later call overwrites it. A simple encounter instead
	/// gets zeros sized to the last computed list. Once the setup is validated the list comes back
	/// empty.
	/// </summary>
	public List<float> GetPlayEfficiencies()
	{
		if (this.Encounter != null && this.Encounter.IsSimpleEncounter)
		{
			return Enumerable.Repeat<float>(0f, this.efficiencies.Count).ToList<float>();
		}
		List<float> result;
		lock (this.efficiencies)
		{
			this.efficiencies.Clear();
			if (this.HasSetupBeenValidated)
			{
				result = this.efficiencies;
			}
			else
			{
				Dictionary<StaticString, float> dictionary = new Dictionary<StaticString, float>();
				for (int i = 0; i < this.availablePlays.Count; i++)
				{
					EncounterPlayDefinition encounterPlayDefinition = this.availablePlays[i];
					float totalRangeEfficiency = 0f;
					float shipCount = 0f;
					// Each play is applied to the scratch AI setup, so the player's initial and
					// final setups are not changed by this calculation.
					this.aiSetup.SetPlay(encounterPlayDefinition, this);
					for (int j = 0; j < this.aiSetup.FlotillaSetups.Count; j++)
					{
						EncounterFlotillaSetup encounterFlotillaSetup = this.aiSetup.FlotillaSetups[j];
						for (int k = 0; k < encounterFlotillaSetup.ShipSetups.Count; k++)
						{
							EncounterShipSetup encounterShipSetup = encounterFlotillaSetup.ShipSetups[k];
							dictionary.Clear();
							encounterShipSetup.Ship.ComputeRangeEfficiencies(dictionary);
							// Each ship is scored at its flotilla's optimal range. For example,
							// ships at 0.8 and 0.4 average to 0.6. A play whose setup has no ships
							// divides 0 by 0, which gives NaN.
							totalRangeEfficiency += dictionary[encounterFlotillaSetup.FlotillaDefinition.OptimalRangeName];
							shipCount += 1f;
						}
					}
					this.efficiencies.Add(totalRangeEfficiency / shipCount);
				}
				result = this.efficiencies;
			}
		}
		return result;
	}

	/// <summary>
	/// Builds a new list on each call, holding main flotilla ships first and reinforcement ships
	/// after them. It is empty before ParseSetup, while Flotillas is still null.
	/// </summary>
	public System.Collections.ObjectModel.ReadOnlyCollection<EncounterShip> GetEncounterShips()
	{
		List<EncounterShip> ships = new List<EncounterShip>();
		int flotillaIndex = 0;
		while (this.Flotillas != null && flotillaIndex < this.Flotillas.Length)
		{
			ships.AddRange(this.Flotillas[flotillaIndex].Ships);
			flotillaIndex++;
		}
		return ships.AsReadOnly();
	}

	/// <summary>
	/// Covers only main flotilla setups in InitialSetup. Reinforcement and unassigned ships are not
	/// included.
	/// </summary>
	public List<Ship> GetInitialSetupShips()
	{
		List<Ship> result = new List<Ship>();
		for (int i = 0; i < this.InitialSetup.FlotillaSetups.Count; i++)
		{
			EncounterFlotillaSetup encounterFlotillaSetup = this.InitialSetup.FlotillaSetups[i];
			for (int j = 0; j < encounterFlotillaSetup.ShipSetups.Count; j++)
			{
				result.Add(encounterFlotillaSetup.ShipSetups[j].Ship);
			}
		}
		return result;
	}

	/// <summary>
	/// Same traversal as GetInitialSetupShips, but it returns the ship setups instead of the ships.
	/// </summary>
	public List<EncounterShipSetup> GetInitialSetupShipSetups()
	{
		List<EncounterShipSetup> result = new List<EncounterShipSetup>();
		for (int i = 0; i < this.InitialSetup.FlotillaSetups.Count; i++)
		{
			EncounterFlotillaSetup encounterFlotillaSetup = this.InitialSetup.FlotillaSetups[i];
			for (int j = 0; j < encounterFlotillaSetup.ShipSetups.Count; j++)
			{
				result.Add(encounterFlotillaSetup.ShipSetups[j]);
			}
		}
		return result;
	}

	/// <summary>
	/// Evaluated lazily, so it reflects Flotillas at the time of enumeration. Ships whose Ship is a
	/// HeroShip are left out.
	/// </summary>
	public IEnumerable<EncounterShip> GetNonHeroEncounterShips()
	{
		int flotillaIndex = 0;
		while (this.Flotillas != null && flotillaIndex < this.Flotillas.Length)
		{
			EncounterFlotilla flotilla = this.Flotillas[flotillaIndex];
			int shipIndex = 0;
			while (shipIndex < flotilla.Ships.Length)
			{
				EncounterShip encounterShip = flotilla.Ships[shipIndex];
				if (!(encounterShip.Ship is HeroShip))
				{
					yield return encounterShip;
				}
				shipIndex++;
			}
			flotillaIndex++;
		}
		yield break;
	}

	/// <summary>
	/// The complement of GetNonHeroEncounterShips: it yields only ships whose Ship is a HeroShip.
	/// </summary>
	public IEnumerable<EncounterShip> GetHeroEncounterShips()
	{
		int flotillaIndex = 0;
		while (this.Flotillas != null && flotillaIndex < this.Flotillas.Length)
		{
			EncounterFlotilla flotilla = this.Flotillas[flotillaIndex];
			int shipIndex = 0;
			while (shipIndex < flotilla.Ships.Length)
			{
				EncounterShip encounterShip = flotilla.Ships[shipIndex];
				if (encounterShip.Ship is HeroShip)
				{
					yield return encounterShip;
				}
				shipIndex++;
			}
			flotillaIndex++;
		}
		yield break;
	}

	/// <summary>
	/// Returns the first contender whose empire has this index, or null if there is none.
	/// </summary>
	public EncounterContender GetContenderByEmpireIndex(int empireIndex)
	{
		for (int i = 0; i < this.Contenders.Count; i++)
		{
			if (this.Contenders[i].Empire.Index == empireIndex)
			{
				return this.Contenders[i];
			}
		}
		return null;
	}

	public EncounterGarrison GetMainGarrison()
	{
		if (this.Leader != null)
		{
			return this.Leader.GetMainGarrison();
		}
		return null;
	}

	/// <summary>
	/// Sums the DPS for each enum value and keeps the highest. The strict comparison against a
	/// start of 0 gives Undefined when no weapon has positive DPS, and ties keep the earlier enum
	/// value. Flotillas must be built first.
	/// </summary>
	public WeaponType GetBestWeaponType(out float bestDPS)
	{
		bestDPS = 0f;
		WeaponType result = WeaponType.Undefined;
		Array values = Enum.GetValues(typeof(WeaponType));
		if (values != null)
		{
			for (int i = 0; i < values.Length; i++)
			{
				float dpsfromWeaponType = this.GetDPSFromWeaponType((WeaponType)values.GetValue(i));
				if (dpsfromWeaponType > bestDPS)
				{
					bestDPS = dpsfromWeaponType;
					result = (WeaponType)values.GetValue(i);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the defense module definition with the highest summed DefenseCore, or null when none
	/// is above 0. Ties are settled by the dictionary's enumeration order.
	/// </summary>
	public ModuleDefinition GetBestDefense()
	{
		float bestScore = 0f;
		ModuleDefinition result = null;
		Dictionary<ModuleDefinition, float> dictionary = this.ComputeDefenseScores();
		foreach (KeyValuePair<ModuleDefinition, float> keyValuePair in dictionary)
		{
			if (keyValuePair.Value > bestScore)
			{
				bestScore = keyValuePair.Value;
				result = keyValuePair.Key;
			}
		}
		return result;
	}

	/// <summary>
	/// Matches the per-kind flotilla Index, so when a main and a reinforcement flotilla share an
	/// index the main one, which comes first, is returned.
	/// </summary>
	public EncounterFlotilla GetFlotillaByIndex(int flotillaIndex)
	{
		for (int i = 0; i < this.Flotillas.Length; i++)
		{
			if (this.Flotillas[i].Index == flotillaIndex)
			{
				return this.Flotillas[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null for a missing play or an out-of-range index. Otherwise it joins the flotilla's
	/// optimal range name with the index, so range name X and index 2 give X2.
	/// </summary>
	public StaticString GetFlotillaSchematicTrajectoryName(EncounterPlayDefinition playDefinition, int flotillaIndex)
	{
		if (playDefinition == null)
		{
			return null;
		}
		if (flotillaIndex < 0 || flotillaIndex >= playDefinition.Flotillas.Length)
		{
			return null;
		}
		EncounterFlotillaDefinition encounterFlotillaDefinition = playDefinition.Flotillas[flotillaIndex];
		string result = string.Format("{0}{1}", encounterFlotillaDefinition.OptimalRangeName, flotillaIndex);
		return result;
	}

	public void SetPlayStatus(EncounterPlayStatusTags playStatus)
	{
		this.PlayStatus = playStatus;
	}

	public void SetIsReady(bool ready)
	{
		this.IsReady = ready;
	}

	/// <summary>
	/// Writes the four base values, then refreshes once so that derived properties see all of them
	/// together.
	/// </summary>
	public void SetFlotillasCount(int theoreticalCount, int effectiveCount, int reinforcementTheoreticalCount, int reinforcementEffectiveCount)
	{
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialFlotillasCount, (float)theoreticalCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialEffectiveFlotillasCount, (float)effectiveCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialReinforcementFlotillasCount, (float)reinforcementTheoreticalCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialEffectiveReinforcementFlotillasCount, (float)reinforcementEffectiveCount);
		base.Refresh(true);
	}

	/// <summary>
	/// Mirrors SetFlotillasCount, but writes the opponent-side properties, for example with figures
	/// taken from the other group.
	/// </summary>
	public void SetOpponentFlotillasCount(int theoreticalCount, int effectiveCount, int reinforcementTheoreticalCount, int reinforcementEffectiveCount)
	{
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialOpponentFlotillasCount, (float)theoreticalCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialOpponentEffectiveFlotillasCount, (float)effectiveCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialOpponentReinforcementFlotillasCount, (float)reinforcementTheoreticalCount);
		this.SetPropertyBaseValue(SimulationProperties.EncounterGroup.InitialOpponentEffectiveReinforcementFlotillasCount, (float)reinforcementEffectiveCount);
		base.Refresh(true);
	}

	/// <summary>
	/// Searches only the current available plays, so a play outside that list gives null.
	/// </summary>
	public EncounterPlayDefinition GetPlayDefinitionFromName(StaticString playName)
	{
		for (int i = 0; i < this.availablePlays.Count; i++)
		{
			if (this.availablePlays[i].Name == playName)
			{
				return this.availablePlays[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Matches by the play reference name in the playbook, without building the play definition.
	/// </summary>
	public EncounterPlayConfigurationDefinition GetPlayConfigurationDefinitionFromName(StaticString playName)
	{
		if (this.PlaybookDefinition == null)
		{
			return null;
		}
		for (int i = 0; i < this.PlaybookDefinition.Plays.Length; i++)
		{
			if (this.PlaybookDefinition.Plays[i].PlayReference.Name == playName)
			{
				return this.PlaybookDefinition.Plays[i];
			}
		}
		return null;
	}

	public void SetSetupPlay(StaticString playName)
	{
		this.SetSetupPlay(this.GetPlayDefinitionFromName(playName));
	}

	/// <summary>
	/// Both a null Setup and a null play leave the setup unchanged. The play is applied to
	/// whichever setup the Setup property currently returns.
	/// </summary>
	public void SetSetupPlay(EncounterPlayDefinition playDefinition)
	{
		if (this.Setup == null)
		{
			return;
		}
		if (playDefinition == null)
		{
			return;
		}
		this.Setup.SetPlay(playDefinition, this);
	}

	/// <summary>
	/// Spectators yield nothing. Every owner contender contributes its department's actions, so an
	/// extra owner that did not become leader also adds its actions. Nothing runs until the result
	/// is enumerated.
	/// </summary>
	public IEnumerable<BattleActionDefinition> GetBattleActions()
	{
		if (this.Role == EncounterGroupRole.Attacker || this.Role == EncounterGroupRole.Defender)
		{
			int i = 0;
			while (i < this.Contenders.Count)
			{
				if (this.Contenders[i].Role == EncounterContenderRole.Owner)
				{
					DepartmentOfDefense departmentOfDefense = this.Contenders[i].Empire.GetAgency<DepartmentOfDefense>();
					if (departmentOfDefense != null)
					{
						foreach (BattleActionDefinition battleActionDefinition in departmentOfDefense.GetBattleActions())
						{
							yield return battleActionDefinition;
						}
					}
				}
				i++;
			}
		}
		yield break;
	}

	/// <summary>
	/// The same contender setup object goes into both the initial and the AI setups, so the
	/// efficiency calculation sees the same contenders. The final setup is not touched.
	/// </summary>
	public void RegisterContenderSetup(EncounterContenderSetup contenderSetupToAdd, bool refreshFlotillas = false)
	{
		this.initialSetup.AddContenderSetup(contenderSetupToAdd, refreshFlotillas);
		this.aiSetup.AddContenderSetup(contenderSetupToAdd, refreshFlotillas);
	}

	/// <summary>
	/// An existing context is reused after its interpreter context and simulation object are
	/// cleared. Without a leader the context stays empty, and the plays and default play are not
	/// rebuilt.
	/// </summary>
	public void ResetPlayPrerequisiteContext()
	{
		if (this.playPrerequisiteContext != null)
		{
			this.playPrerequisiteContext.InterpreterContext.Clear();
			this.playPrerequisiteContext.SimulationObject = null;
		}
		else
		{
			this.playPrerequisiteContext = new PrerequisiteContext();
		}
		if (this.Leader != null)
		{
			Empire empire = this.Leader.Empire;
			this.playPrerequisiteContext.SimulationObject = this.Leader.Empire.SimulationObject;
			this.playPrerequisiteContext.InterpreterContext.Register("Empire", this.Leader.Empire.SimulationObject);
			// Garrison costs and prerequisites come from the leader's first non-reinforcement
			// garrison in the current Setup.
			EncounterContenderSetup contenderSetupByContenderIndex = this.Setup.GetContenderSetupByContenderIndex(this.Leader.Empire.Index);
			Garrison garrison = null;
			if (contenderSetupByContenderIndex != null)
			{
				for (int i = 0; i < contenderSetupByContenderIndex.GarrisonSetups.Count; i++)
				{
					if (!contenderSetupByContenderIndex.GarrisonSetups[i].Reinforcement)
					{
						garrison = contenderSetupByContenderIndex.GarrisonSetups[i].Garrison;
						break;
					}
				}
			}
			if (garrison != null)
			{
				if (garrison.BaseEmpire != null)
				{
					// Plays are built for the garrison's base empire when it has one, and for the
					// leader's empire otherwise.
					empire = garrison.BaseEmpire;
				}
				this.playPrerequisiteContext.InterpreterContext.Register("Garrison", garrison.SimulationObject);
			}
			if (this.Setup != null)
			{
				this.playPrerequisiteContext.InterpreterContext.Register("CommandPoints", this.Setup.OverallCommandPoints);
				this.playPrerequisiteContext.InterpreterContext.Register("ShipsCount", this.Setup.AvailableShipsCount);
			}
			// Available plays are rebuilt after the context is filled, because playbook
			// prerequisites are checked against it. The default play is then picked from the new
			// list.
			this.BuildAvailablePlays(empire);
			this.ResetSetupDefaultPlay();
		}
	}

	/// <summary>
	/// Returns true when there is no encounter. Checks run in order and stop at the first failure:
	/// a missing setup, an attached mothership that cannot detach, a fleet that cannot move, and
	/// then an enemy that prevents retreat. So failureInfos gets at most one of the two flags added
	/// here.
	/// </summary>
	public bool CanRetreat(List<FailureInfo> failureInfos = null)
	{
		if (this.Encounter == null)
		{
			return true;
		}
		// Locks the group and then each flotilla setup while reading ship setups.
		// PreventsEnemyRetreat takes the same locks in the same order.
		lock (this)
		{
			if (this.InitialSetup == null)
			{
				return false;
			}
			List<EncounterFlotillaSetup> flotillaSetups = this.InitialSetup.FlotillaSetups;
			if (flotillaSetups == null)
			{
				return false;
			}
			for (int i = 0; i < flotillaSetups.Count; i++)
			{
				EncounterFlotillaSetup encounterFlotillaSetup = flotillaSetups[i];
				if (encounterFlotillaSetup != null)
				{
					lock (encounterFlotillaSetup)
					{
						List<EncounterShipSetup> shipSetups = encounterFlotillaSetup.ShipSetups;
						if (shipSetups != null)
						{
							for (int j = 0; j < shipSetups.Count; j++)
							{
								Ship ship = shipSetups[j].Ship;
								if (ship != null)
								{
									Mothership mothership = ship as Mothership;
									if (mothership != null)
									{
										if (mothership.IsAttached && !mothership.CanDetach(failureInfos))
										{
											return false;
										}
									}
									Fleet fleet = ship.Garrison as Fleet;
									if (fleet != null && fleet.CannotMove)
									{
										FailureInfo.Add(FailureFlags.FleetCannotMove, failureInfos);
										return false;
									}
								}
							}
						}
					}
				}
			}
		}
		EncounterGroup enemyGroup = this.Encounter.GetEnemyGroup(this.Index);
		if (enemyGroup != null && enemyGroup.PreventsEnemyRetreat())
		{
			FailureInfo.Add(FailureFlags.EnemyPreventsRetreat, failureInfos);
			return false;
		}
		return true;
	}

	/// <summary>
	/// True if any contender's empire or any ship in the initial setup's flotillas prevents enemy
	/// retreat. Without an encounter it returns false.
	/// </summary>
	public bool PreventsEnemyRetreat()
	{
		if (this.Encounter == null)
		{
			return false;
		}
		lock (this)
		{
			if (this.Contenders != null && this.InitialSetup != null)
			{
				for (int i = 0; i < this.Contenders.Count; i++)
				{
					EncounterContender encounterContender = this.Contenders[i];
					if (encounterContender.Empire.PreventsEnemyRetreat)
					{
						return true;
					}
				}
				List<EncounterFlotillaSetup> flotillaSetups = this.InitialSetup.FlotillaSetups;
				if (flotillaSetups == null)
				{
					return false;
				}
				for (int j = 0; j < flotillaSetups.Count; j++)
				{
					EncounterFlotillaSetup encounterFlotillaSetup = flotillaSetups[j];
					if (encounterFlotillaSetup != null)
					{
						lock (encounterFlotillaSetup)
						{
							List<EncounterShipSetup> shipSetups = encounterFlotillaSetup.ShipSetups;
							if (shipSetups != null)
							{
								for (int k = 0; k < shipSetups.Count; k++)
								{
									Ship ship = shipSetups[k].Ship;
									if (ship != null && ship.PreventsEnemyRetreat)
									{
										return true;
									}
								}
							}
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Adds the attacker or defender role descriptor, or removes it when add is false. Spectators
	/// have no role descriptor.
	/// </summary>
	protected override void AddDefaultDescriptor(bool add = true)
	{
		base.AddDefaultDescriptor(true);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		global::Encounter.AssertNotNull(database);
		StaticString determinant = null;
		if (this.Role == EncounterGroupRole.Attacker)
		{
			determinant = EncounterGroup.attackerDescriptorName;
		}
		else if (this.Role == EncounterGroupRole.Defender)
		{
			determinant = EncounterGroup.defenderDescriptorName;
		}
		SimulationDescriptor descriptor = null;
		if (determinant != null && database.TryGetValue(determinant, out descriptor))
		{
			if (add)
			{
				this.AddDescriptor(descriptor, false);
			}
			else
			{
				this.RemoveDescriptor(descriptor);
			}
		}
	}

	/// <summary>
	/// Runs under a lock and is skipped after a completed dispose. Contenders, additional entities,
	/// citadels, flotillas, unassigned ships, all three setups and the rewards are disposed, and
	/// their references are cleared.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		lock (this)
		{
			if (!this.disposed)
			{
				base.Dispose(disposing);
				if (disposing)
				{
					this.Encounter = null;
					if (this.Leader != null)
					{
						this.Leader = null;
					}
					for (int i = 0; i < this.Contenders.Count; i++)
					{
						this.Contenders[i].Dispose();
					}
					this.Contenders.Clear();
					for (int j = 0; j < this.AdditionalGroupEntities.Count; j++)
					{
						this.AdditionalGroupEntities[j].Dispose();
					}
					this.AdditionalGroupEntities.Clear();
					for (int k = 0; k < this.Citadels.Count; k++)
					{
						this.Citadels[k].Dispose();
					}
					this.Citadels.Clear();
					if (this.Flotillas != null)
					{
						for (int l = 0; l < this.Flotillas.Length; l++)
						{
							this.Flotillas[l].Dispose();
						}
						this.Flotillas = null;
					}
					if (this.UnassignedShips != null)
					{
						for (int m = 0; m < this.UnassignedShips.Length; m++)
						{
							this.UnassignedShips[m].Dispose();
						}
						this.UnassignedShips = null;
					}
					if (this.UnassignedReinforcementShips != null)
					{
						for (int n = 0; n < this.UnassignedReinforcementShips.Length; n++)
						{
							this.UnassignedReinforcementShips[n].Dispose();
						}
						this.UnassignedReinforcementShips = null;
					}
					if (this.initialSetup != null)
					{
						this.initialSetup.Dispose();
						this.initialSetup = null;
					}
					if (this.aiSetup != null)
					{
						this.aiSetup.Dispose();
						this.aiSetup = null;
					}
					if (this.finalSetup != null)
					{
						this.finalSetup.Dispose();
						this.finalSetup = null;
					}
					this.ClearRewards();
					this.availablePlays.Clear();
					this.disposed = true;
				}
			}
		}
	}

	/// <summary>
	/// Adds up the DamagePerSecond property of every weapon module of this type across all ships in
	/// all flotillas. Undefined always gives 0.
	/// </summary>
	private float GetDPSFromWeaponType(WeaponType weaponType)
	{
		if (weaponType == WeaponType.Undefined)
		{
			return 0f;
		}
		float totalDamagePerSecond = 0f;
		for (int i = 0; i < this.Flotillas.Length; i++)
		{
			EncounterFlotilla encounterFlotilla = this.Flotillas[i];
			for (int j = 0; j < encounterFlotilla.Ships.Length; j++)
			{
				EncounterShip encounterShip = encounterFlotilla.Ships[j];
				for (int k = 0; k < encounterShip.Sections.Length; k++)
				{
					EncounterShipSection encounterShipSection = encounterShip.Sections[k];
					for (int l = 0; l < encounterShipSection.Modules.Length; l++)
					{
						EncounterModule encounterModule = encounterShipSection.Modules[l];
						WeaponModuleDefinition weaponModuleDefinition = encounterModule.ModuleDefinition as WeaponModuleDefinition;
						if (weaponModuleDefinition != null && weaponModuleDefinition.Type == weaponType)
						{
							totalDamagePerSecond += encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Weapon.DamagePerSecond);
						}
					}
				}
			}
		}
		return totalDamagePerSecond;
	}

	/// <summary>
	/// Sums DefenseCore for each defense module definition across all ships. For example, two
	/// modules of the same definition scoring 10 and 15 give 25.
	/// </summary>
	private Dictionary<ModuleDefinition, float> ComputeDefenseScores()
	{
		Dictionary<ModuleDefinition, float> dictionary = new Dictionary<ModuleDefinition, float>();
		for (int i = 0; i < this.Flotillas.Length; i++)
		{
			EncounterFlotilla encounterFlotilla = this.Flotillas[i];
			for (int j = 0; j < encounterFlotilla.Ships.Length; j++)
			{
				EncounterShip encounterShip = encounterFlotilla.Ships[j];
				for (int k = 0; k < encounterShip.Sections.Length; k++)
				{
					EncounterShipSection encounterShipSection = encounterShip.Sections[k];
					for (int l = 0; l < encounterShipSection.Modules.Length; l++)
					{
						EncounterModule encounterModule = encounterShipSection.Modules[l];
						if (encounterModule.ModuleDefinition.ModuleCategory == ModuleCategory.Defense)
						{
							if (!dictionary.ContainsKey(encounterModule.ModuleDefinition))
							{
								dictionary.Add(encounterModule.ModuleDefinition, encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Defense.DefenseCore));
							}
							else
							{
								dictionary[encounterModule.ModuleDefinition] += encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Defense.DefenseCore);
							}
						}
					}
				}
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Offers the ship to each contender in order and stops at the first one that accepts it. A
	/// ship that no contender accepts is dropped without notice.
	/// </summary>
	private void AddShipInGarrison(IEncounterShipRequestedData encounterShip)
	{
		if (encounterShip == null || this.Contenders == null)
		{
			return;
		}
		for (int i = 0; i < this.Contenders.Count; i++)
		{
			if (this.Contenders[i].AddShipInGarrison(encounterShip))
			{
				break;
			}
		}
	}

	/// <summary>
	/// If no play is affordable the best play is null, and the current setup play is kept.
	/// </summary>
	private void ResetSetupDefaultPlay()
	{
		EncounterPlayDefinition bestFullyAvailablePlay = this.GetBestFullyAvailablePlay();
		this.SetSetupPlay(bestFullyAvailablePlay);
	}

	/// <summary>
	/// Registry entry holding the name of the play used when no other source offers one.
	/// </summary>
	private static readonly string FallbackPlayRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfDefense/FallbackPlayName";

	private static StaticString defaultSimulationClass = new StaticString("ClassGroup");

	private static StaticString attackerDescriptorName = new StaticString("GroupRoleAttacker");

	private static StaticString defenderDescriptorName = new StaticString("GroupRoleDefender");

	/// <summary>
	/// Descriptor type that HasRetreated reads to find the group's current mode descriptor.
	/// </summary>
	private static StaticString modeDescriptorType = new StaticString("GroupMode");

	private static StaticString modeAutoDescriptorName = new StaticString("GroupModeAuto");

	private static StaticString modeManualDescriptorName = new StaticString("GroupModeManual");

	private static StaticString modeRetreatDescriptorName = new StaticString("GroupModeRetreat");

	private static StaticString modeRetreatOpponentDescriptorName = new StaticString("OpponentGroupModeRetreat");

	/// <summary>
	/// Created by ResetPlayPrerequisiteContext. CanAffordPlay, ParseSetup and BuildAvailablePlays
	/// evaluate costs and prerequisites in it.
	/// </summary>
	private PrerequisiteContext playPrerequisiteContext;

	private ReadOnlyCollection<EncounterPlayDefinition> cachedAvailablePlays;

	private EncounterGroupSetup initialSetup;

	/// <summary>
	/// Scratch setup that GetPlayEfficiencies switches between plays, keeping the player's setups
	/// unchanged.
	/// </summary>
	private EncounterGroupSetup aiSetup;

	/// <summary>
	/// Null until SetFinalSetup. Once set, it marks the setup as validated.
	/// </summary>
	private EncounterGroupSetup finalSetup;

	private List<EncounterEmpireReward> empireRewards = new List<EncounterEmpireReward>();

	private List<EncounterPlayDefinition> availablePlays = new List<EncounterPlayDefinition>();

	/// <summary>
	/// Reused and returned by GetPlayEfficiencies, and locked while it is rebuilt.
	/// </summary>
	private List<float> efficiencies = new List<float>();
}
