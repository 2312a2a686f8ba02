using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Victory bookkeeping: the victory conditions of the game's data, the victories raised and the
/// sub-category that marks the victory wonders among the constructibles.
/// </summary>
public class VictoryManager : GameAncillary, IVictoryManagementService
{
	public static readonly StaticString ConstructibleSubCategoryVictoryWonder = "SubCategoryVictoryWonder";

	private readonly List<VictoryConditionDefinition> victoryConditions = new List<VictoryConditionDefinition>();

	public event EventHandler<VictoryConditionRaisedEventArgs> VictoryConditionRaised;

	public event EventHandler<EventArgs> EmpireRanksUpdated;

	public IEnumerable<VictoryConditionDefinition> VictoryConditionsEnabledThisGame
	{
		get
		{
			return this.victoryConditions;
		}
	}

	public IEnumerable<VictoryConditionDefinition> VictoryConditionsFilteredThisGame
	{
		get
		{
			return this.victoryConditions;
		}
	}

	public VictoryConditionDefinition DefaultVictory
	{
		get
		{
			return (this.victoryConditions.Count > 0) ? this.victoryConditions[0] : null;
		}
	}

	public VictoryConditionDefinition AchievedVictory { get; private set; }

	public bool HasAlreadyWon { get; set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IVictoryManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IVictoryManagementService>();
		base.UnbindServices(serviceContainer);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		this.victoryConditions.Clear();
		IDatabase<VictoryConditionDefinition> database = Databases.GetDatabase<VictoryConditionDefinition>(false);
		if (database != null)
		{
			this.victoryConditions.AddRange(database.GetValues());
		}
	}

	// The conditions carry no test of their own here: a victory is raised by ForceRiseVictory.
	public void ServerCheckForVictoryConditions(PlayerController serverPlayerController, int turn, Dictionary<string, List<int>> victoriousEmpiresPerVictoryConditionName)
	{
	}

	public void ClientCheckForAlerts()
	{
	}

	public void ServerDiscardAllVictoryConditionsRaisedThisTurn()
	{
	}

	public void ClientRefreshEmpireRanks()
	{
		if (this.EmpireRanksUpdated != null)
		{
			this.EmpireRanksUpdated(this, EventArgs.Empty);
		}
	}

	public void ClientSetAchievedVictory(StaticString[] achievedVictories)
	{
		this.AchievedVictory = null;
		if (achievedVictories == null)
		{
			return;
		}
		foreach (StaticString name in achievedVictories)
		{
			VictoryConditionDefinition victoryCondition = this.victoryConditions.Find(definition => definition.Name == name);
			if (victoryCondition != null)
			{
				this.AchievedVictory = victoryCondition;
				this.HasAlreadyWon = true;
				return;
			}
		}
	}

	public void ClientBeginTurn()
	{
		this.ClientCheckForAlerts();
	}

	// No victory property is tracked by the conditions of this game.
	public float GetPropertyValue(StaticString propertyName)
	{
		return 0f;
	}

	public void ForceRiseVictory(VictoryConditionDefinition victoryCondition, Empire empire)
	{
		if (this.VictoryConditionRaised != null)
		{
			this.VictoryConditionRaised(this, new VictoryConditionRaisedEventArgs(victoryCondition, empire));
		}
	}
}
