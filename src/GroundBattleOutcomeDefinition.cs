using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// What the winner of a ground battle may do with the defeated star system (capture, raze, loot...).
/// The lowest Priority among the valid outcomes is the one chosen when nobody picks.
/// </summary>
public abstract class GroundBattleOutcomeDefinition : DatatableElement
{
	/// <summary>
	/// Shared by every outcome's formulas; lock it while its interpreter context is filled and used.
	/// </summary>
	protected static readonly PrerequisiteContext PrerequisiteContext = new PrerequisiteContext();

	[XmlAttribute]
	public int Priority { get; set; }

	/// <summary>
	/// Order of the outcome in the selection window, from left to right.
	/// </summary>
	public virtual int PriorityInGui
	{
		get
		{
			return 0;
		}
	}

	/// <summary>
	/// An outcome applies only to a battle won by the attacker whose star system still exists.
	/// </summary>
	public virtual bool IsValid(GroundBattle groundBattle, List<FailureInfo> failureInfos = null)
	{
		if (groundBattle == null || groundBattle.State != GroundBattleState.AttackerVictory || groundBattle.DefenderColonizedStarSystem == null)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}

		return true;
	}

	public virtual void ServerApplyEffects(GroundBattle groundBattle, PlayerController serverPlayerController)
	{
	}

	public virtual void ClientApplyEffects(GroundBattle groundBattle, ref int finalPopulationLoss, ref int finalImprovementsLoss, List<ResourceStock> finalLoot)
	{
	}

	public virtual string GetDescription(GroundBattle groundBattle)
	{
		return Gui.GetLocalizedDescription(this.Name);
	}

	protected static float ExecuteFormula(object[] formulaTokens, InterpreterContext interpreterContext)
	{
		if (formulaTokens == null)
		{
			return 0f;
		}

		return Interpreter.ToFloat(Interpreter.Execute(formulaTokens, interpreterContext));
	}

	/// <summary>
	/// Registers what the outcome formulas may read about the battle.
	/// </summary>
	protected void BindInterpreterContext(InterpreterContext interpreterContext, GroundBattle groundBattle)
	{
		ColonizedStarSystem defenderColonizedStarSystem = groundBattle.DefenderColonizedStarSystem;
		interpreterContext.Register("DefenderColonizedStarSystem", defenderColonizedStarSystem.SimulationObject);
		interpreterContext.Register("DestructibleImprovementsCount", defenderColonizedStarSystem.GetDestructibleImprovementsCount());
		interpreterContext.Register("PopulationCount", defenderColonizedStarSystem.PopulationCount);
		interpreterContext.Register("MovablePopulationCount", defenderColonizedStarSystem.MovablePopulationCount);
		interpreterContext.Register("AttackerEmpire", groundBattle.AttackerEmpire.SimulationObject);
		interpreterContext.Register("DefenderEmpire", groundBattle.DefenderEmpire.SimulationObject);
	}

	/// <summary>
	/// The attacker's colony that receives captured population: the first plain colony it holds, or
	/// null when it has none.
	/// </summary>
	protected ColonizedStarSystem GetPopulationLootDestination(GroundBattle groundBattle)
	{
		DepartmentOfTheInterior agency = groundBattle.AttackerEmpire.GetAgency<DepartmentOfTheInterior>();
		if (agency == null)
		{
			return null;
		}

		foreach (ColonizedStarSystem colonizedStarSystem in agency.ColonizedStarSystems)
		{
			if (colonizedStarSystem.State == StarSystemState.Colony && colonizedStarSystem != groundBattle.DefenderColonizedStarSystem)
			{
				return colonizedStarSystem;
			}
		}

		return null;
	}

	/// <summary>
	/// The extra lines of the description; the plain outcome adds none.
	/// </summary>
	protected string GetFormattedLosses(GroundBattle groundBattle)
	{
		return string.Empty;
	}

	protected string GetFormattedOwnershipLoss(GroundBattle groundBattle)
	{
		return string.Empty;
	}

	protected string GetFormattedTemporaryEffect(GroundBattle groundBattle)
	{
		return string.Empty;
	}

	protected string GetFormattedMovementLoss(GroundBattle groundBattle)
	{
		return string.Empty;
	}
}
