using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A mark a quest step puts on a game entity for the empires taking part, so the target shows
/// on the map.
/// </summary>
public class QuestMarker : IGameEntity
{
	public GameEntityGUID GUID { get; set; }

	public int[] EmpireIndexes { get; set; }

	public ulong QuestInstanceID { get; set; }

	public GameEntityGUID BoundTargetGUID { get; set; }

	public StaticString StepName { get; set; }

	public StaticString MarkerType { get; set; }

	public bool RevealsLocation { get; set; }

	// Set by Load; null while the target cannot be found.
	public IGameEntity BoundTarget { get; private set; }

	// False when the bound target is not (or no longer) in the game.
	public bool Load()
	{
		IGameEntity target = null;
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service != null)
		{
			service.TryGetValue(this.BoundTargetGUID, out target);
		}
		this.BoundTarget = target;
		return target != null;
	}

	// A marker that reveals its location shows the target's node to the empires taking part.
	public void Initialize()
	{
		GameNode gameNode = this.BoundTarget as GameNode;
		if (!this.RevealsLocation || gameNode == null || gameNode.Exploration == null || this.EmpireIndexes == null)
		{
			return;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? gameService.Game as Game : null;
		if (game == null)
		{
			return;
		}
		for (int index = 0; index < this.EmpireIndexes.Length; index++)
		{
			int empireIndex = this.EmpireIndexes[index];
			if (empireIndex >= 0 && empireIndex < game.Empires.Length && gameNode.Exploration.GetState(empireIndex) < EntityExploration.State.Revealed)
			{
				gameNode.Exploration.SetState(game.Empires[empireIndex], EntityExploration.State.Revealed);
			}
		}
	}

	public override string ToString()
	{
		return string.Format("QuestMarker #{0} on #{1} ({2})", this.GUID, this.BoundTargetGUID, this.MarkerType);
	}
}
