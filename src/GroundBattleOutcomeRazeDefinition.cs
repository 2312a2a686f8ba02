/*
 * Resolves a ground battle outcome that razes a defending colony. It is valid only when the system
 * is in the Colony state. On the client it can eliminate a minor-empire defender, applies the base
 * effects, decays the defender's own space roots and razes the system through the defender's
 * interior department. If the system still exists afterwards, it receives the lost-system
 * descriptors. It also records whether a capture outcome was available instead. The server side
 * does nothing, and GetDescription combines the base-class loss lines with a minor-empire note.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class GroundBattleOutcomeRazeDefinition : GroundBattleOutcomeDefinition
{
	/// <summary>
	/// Every lost-system descriptor is asserted to have this type before it is added.
	/// </summary>
	public static readonly StaticString LostSystemEffectsDescriptorType = "LostSystemEffect";

	public static readonly StaticString MinorRazeEffectsDescription = "%GroundBattleOutcomeMinorRazeDescription";

	/// <summary>
	/// Cache passed by ref to the resolver that turns the XML references into descriptors.
	/// </summary>
	private SimulationDescriptor[] lostSystemDescriptors;

	[XmlIgnore]
	public SimulationDescriptor[] LostSystemDescriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableLostSystemSimulationDescriptorReferences, ref this.lostSystemDescriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "LostSystemSimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableLostSystemSimulationDescriptorReferences { get; protected set; }

	public override int PriorityInGui
	{
		get
		{
			return 2;
		}
	}

	/// <summary>
	/// Defaults to true. Subclasses can override it to keep a minor-empire defender alive.
	/// </summary>
	protected virtual bool EliminateMinorEmpire
	{
		get
		{
			return true;
		}
	}

	public override bool IsValid(GroundBattle groundBattle, List<FailureInfo> failureInfos = null)
	{
		if (!base.IsValid(groundBattle, failureInfos))
		{
			return false;
		}
		// A system in any state other than Colony is rejected with the Discard flag.
		if (groundBattle.DefenderColonizedStarSystem.State != StarSystemState.Colony)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		return true;
	}

	/// <summary>
	/// All razing effects run in ClientApplyEffects.
	/// </summary>
	public override void ServerApplyEffects(GroundBattle groundBattle, PlayerController serverPlayerController)
	{
	}

	public override void ClientApplyEffects(GroundBattle groundBattle, ref int finalPopulationLoss, ref int finalImprovementsLoss, List<ResourceStock> finalLoot)
	{
		ColonizedStarSystem defenderColonizedStarSystem = groundBattle.DefenderColonizedStarSystem;
		Game.AssertNotNull(defenderColonizedStarSystem);
		if (this.EliminateMinorEmpire)
		{
			MinorEmpire minorEmpire = defenderColonizedStarSystem.Empire as MinorEmpire;
			if (minorEmpire != null)
			{
				Game.Assert(groundBattle.AttackerEmpire is MajorEmpire);
				minorEmpire.Eliminate(groundBattle.AttackerEmpire as MajorEmpire);
			}
		}
		// This becomes true only when the attacker has neither motherships nor ghost systems and
		// some capture outcome in the database is valid for this battle. The check runs before any
		// effect of this method is applied.
		bool wasPurposelyRazed = false;
		if (!groundBattle.AttackerEmpire.HasMotherships && !groundBattle.AttackerEmpire.HasGhostSystems)
		{
			IDatabase<GroundBattleOutcomeDefinition> database = Databases.GetDatabase<GroundBattleOutcomeDefinition>(false);
			Game.AssertNotNull(database);
			foreach (GroundBattleOutcomeDefinition groundBattleOutcomeDefinition in database)
			{
				GroundBattleOutcomeCaptureDefinition groundBattleOutcomeCaptureDefinition = groundBattleOutcomeDefinition as GroundBattleOutcomeCaptureDefinition;
				if (groundBattleOutcomeCaptureDefinition != null && groundBattleOutcomeCaptureDefinition.IsValid(groundBattle, null))
				{
					wasPurposelyRazed = true;
					break;
				}
			}
		}
		base.ClientApplyEffects(groundBattle, ref finalPopulationLoss, ref finalImprovementsLoss, finalLoot);
		// Roots owned by the defender empire are set to a 0.99 rooting value, and the decay is
		// attributed to the attacker.
		if (defenderColonizedStarSystem.Empire.CanRootSystems && defenderColonizedStarSystem.Node.Roots.Owner == defenderColonizedStarSystem.Empire)
		{
			SpaceRoots roots = defenderColonizedStarSystem.Node.Roots;
			roots.SetRootingValue(0.99f);
			roots.EmpireWhoCausedDecay = groundBattle.AttackerEmpire;
		}
		DepartmentOfTheInterior agency = groundBattle.DefenderEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency);
		agency.RazeColonizedStarSystem(defenderColonizedStarSystem, groundBattle.AttackerEmpire, groundBattle.DisplayedAttackerEmpire);
		// Descriptors are added only when the raze left the system in place. The refresh runs
		// once, after all of them are added.
		if (!defenderColonizedStarSystem.Destroyed && this.LostSystemDescriptors != null)
		{
			for (int i = 0; i < this.LostSystemDescriptors.Length; i++)
			{
				Game.Assert(this.LostSystemDescriptors[i].Type == GroundBattleOutcomeRazeDefinition.LostSystemEffectsDescriptorType, "{0} should be of type {1}", new object[]
				{
					this.LostSystemDescriptors[i].Name,
					GroundBattleOutcomeRazeDefinition.LostSystemEffectsDescriptorType
				});
				defenderColonizedStarSystem.AddDescriptor(this.LostSystemDescriptors[i], false);
			}
			defenderColonizedStarSystem.Refresh(false);
		}
		// The flag is stored last, whatever branch was taken above.
		defenderColonizedStarSystem.WasPurposelyRazed = wasPurposelyRazed;
	}

	public override string GetDescription(GroundBattle groundBattle)
	{
		string outcomeDescription = Gui.GetLocalizedDescription(this.Name);
		string formattedLosses = this.GetFormattedLosses(groundBattle);
		if (!string.IsNullOrEmpty(formattedLosses))
		{
			outcomeDescription = outcomeDescription + "\n" + formattedLosses;
		}
		string formattedOwnershipLoss = this.GetFormattedOwnershipLoss(groundBattle);
		if (!string.IsNullOrEmpty(formattedOwnershipLoss))
		{
			outcomeDescription = outcomeDescription + "\n" + formattedOwnershipLoss;
		}
		string formattedTemporaryEffect = this.GetFormattedTemporaryEffect(groundBattle);
		if (!string.IsNullOrEmpty(formattedTemporaryEffect))
		{
			outcomeDescription = outcomeDescription + "\n" + formattedTemporaryEffect;
		}
		string formattedMovementLoss = this.GetFormattedMovementLoss(groundBattle);
		if (!string.IsNullOrEmpty(formattedMovementLoss))
		{
			outcomeDescription = outcomeDescription + "\n" + formattedMovementLoss;
		}
		Empire defenderEmpire = groundBattle.DefenderEmpire;
		// This checks the battle's DefenderEmpire, while ClientApplyEffects checks the system's
		// current Empire.
		if (defenderEmpire is MinorEmpire)
		{
			outcomeDescription = outcomeDescription + "\n" + Gui.Localize(GroundBattleOutcomeRazeDefinition.MinorRazeEffectsDescription);
		}
		return outcomeDescription;
	}
}
