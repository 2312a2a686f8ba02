using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Path = System.IO.Path;

/// <summary>
/// Keeps the game's statistics as snapshots, one per turn, named after TurnSnapshotId and the turn number,
/// and the end-game summaries: each is saved to a file of its own in the user's statistics folder, and the
/// summaries of the games played before are read back from there.
/// </summary>
public class GameStatisticsManager : GameAncillary, IGameStatisticsManagementService
{
	public const string TurnSnapshotId = "Turn{0}";

	private List<EndGameSummary> endGameSummaries = new List<EndGameSummary>();

	public event EventHandler<CollectionChangeEventArgs> EndGameSummariesCollectionChange;

	public event EventHandler FinishedLoadingEndGameSummaries;

	public Snapshot Snapshot { get; private set; } = new Snapshot("Game");

	private static string EndGameSummariesDirectory
	{
		get
		{
			return Path.Combine(GameApplication.UserDirectory, "Statistics");
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IGameStatisticsManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IGameStatisticsManagementService>();
		base.UnbindServices(serviceContainer);
	}

	// The summaries are announced from the next frame, once the caller has subscribed to the events.
	public void LoadEndGameSummaries()
	{
		this.StartCoroutine(this.AnnounceEndGameSummaries());
	}

	public void SaveEndGameSummary(EndGameSummary endGameSummary)
	{
		this.endGameSummaries.Add(endGameSummary);
		Directory.CreateDirectory(GameStatisticsManager.EndGameSummariesDirectory);
		XmlTreeSerializer.Write<EndGameSummary>("EndGameSummary", endGameSummary).Save(Path.Combine(GameStatisticsManager.EndGameSummariesDirectory, endGameSummary.Name + ".xml"));
		if (this.EndGameSummariesCollectionChange != null)
		{
			this.EndGameSummariesCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, endGameSummary));
		}
	}

	// The current turn's snapshot records each major empire's figures as they stand.
	public Snapshot TakeSnapshot(int turn)
	{
		Snapshot turnSnapshot = this.Snapshot.GetOrCreateSnapshot(string.Format(GameStatisticsManager.TurnSnapshotId, turn));
		Game game = this.Game;
		if (game != null && turn == game.Turn)
		{
			foreach (MajorEmpire empire in game.EnumerableMajorEmpires)
			{
				Snapshot empireSnapshot = turnSnapshot.GetOrCreateSnapshot(empire.Name);
				empireSnapshot.Write(GuiEndGameSummary.VictoryScore, empire.GetPropertyValue(SimulationProperties.Empire.EmpireGlobalScore));
				empireSnapshot.Write(SimulationProperties.Empire.KnownSystemCount, empire.GetPropertyValue(SimulationProperties.Empire.KnownSystemCount));
			}
		}
		return turnSnapshot;
	}

	private IEnumerator AnnounceEndGameSummaries()
	{
		yield return null;
		string[] paths = Directory.Exists(GameStatisticsManager.EndGameSummariesDirectory) ? Directory.GetFiles(GameStatisticsManager.EndGameSummariesDirectory, "*.xml") : new string[0];
		Array.Sort(paths);
		foreach (string path in paths)
		{
			if (!this.endGameSummaries.Exists(endGameSummary => endGameSummary.Name + ".xml" == Path.GetFileName(path)))
			{
				this.endGameSummaries.Add(XmlTreeSerializer.Read<EndGameSummary>(XElement.Load(path)));
			}
		}
		foreach (EndGameSummary endGameSummary in this.endGameSummaries)
		{
			if (this.EndGameSummariesCollectionChange != null)
			{
				this.EndGameSummariesCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, endGameSummary));
			}
		}
		if (this.FinishedLoadingEndGameSummaries != null)
		{
			this.FinishedLoadingEndGameSummaries(this, EventArgs.Empty);
		}
	}
}
