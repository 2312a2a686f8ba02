using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Where a battle takes place: the orbit it is fought at, its arena definition (obstacles and spots)
/// and the extra entities, such as effect areas, placed on those spots.
/// </summary>
public class EncounterArena : EncounterEntity, IBattleActionProvider
{
	private List<EncounterEntity> additionalEntities = new List<EncounterEntity>();

	public EncounterArena(GameEntityGUID encounterEntityGUID, EncounterArenaDefinition arenaDefinition, GameNode orbit)
		: base(encounterEntityGUID, null)
	{
		this.ArenaDefinition = arenaDefinition;
		this.Orbit = orbit;
		this.AdditionalEntities = this.additionalEntities.AsReadOnly();
		this.BuildSimulationObject(string.Format("Arena#{0}", (ulong)encounterEntityGUID));
	}

	public ReadOnlyCollection<EncounterEntity> AdditionalEntities { get; private set; }

	public EncounterArenaDefinition ArenaDefinition { get; private set; }

	public GameNode Orbit { get; private set; }

	public void AddAdditionalEntity(EncounterEntity entity)
	{
		if (entity != null && !this.additionalEntities.Contains(entity))
		{
			this.additionalEntities.Add(entity);
			this.AddChild(entity);
		}
	}

	/// <summary>
	/// The arena's own actions are those of what stands at the orbit.
	/// </summary>
	public IEnumerable<BattleActionDefinition> GetBattleActions()
	{
		IBattleActionProvider provider = this.Orbit as IBattleActionProvider;
		if (provider == null)
		{
			yield break;
		}

		foreach (BattleActionDefinition battleAction in provider.GetBattleActions())
		{
			yield return battleAction;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		base.Dispose(disposing);
		if (disposing)
		{
			this.additionalEntities.Clear();
			this.Orbit = null;
		}
	}
}
