/*
 * Draws two turn-by-turn line charts for a colonized system: how many systems the player knows,
 * and this system's 1-based global rank. The data comes from game statistics snapshots for each
 * past turn plus the current live values. Bind first sets up the axes, and this step also fills
 * both histories. It then draws the polylines and writes a label with the current rank and
 * known-system count.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class ScanViewSystemGlobalRankHistogram : GuiBehaviour
{
	public static readonly StaticString GlobalRankLocalization = "%StarSystemOverviewScanViewGlobalSystemRankLegend";

	public AgePrimitivePolyline KnownEmpiresHistogram;
	public AgePrimitivePolyline GlobalRankHistogram;
	public GuiGraphAxis OrdinateAxis;
	public GuiGraphAxis AbscisseAxis;
	public AgePrimitiveLabel GlobalRankLabel;

	/// <summary>
	/// Services are held weakly and resolved again through the getters below whenever the reference
	/// is missing or no longer alive.
	/// </summary>
	private WeakReference<IGameStatisticsManagementService> gameStatsManager;
	private WeakReference<Cyrotor.Unity.Game.IGameService> gameService;
	private List<float> knownSystemsHistory = new List<float>();
	/// <summary>
	/// This is the first turn that has a global rank for the player, or -1 if no such turn exists.
	/// </summary>
	private int systemDiscoveryTurn = -1;
	private List<float> systemRankHistory = new List<float>();

	private IGameStatisticsManagementService GameStatsManager
	{
		get
		{
			if (this.gameStatsManager == null || !this.gameStatsManager.IsAlive)
			{
				this.gameStatsManager = Services.GetServiceWeakRef<IGameStatisticsManagementService>();
				Gui.AssertNotNull(this.gameStatsManager);
				Gui.Assert(this.gameStatsManager.IsAlive);
			}

			return this.gameStatsManager.Target;
		}
	}

	private Game GameService
	{
		get
		{
			if (this.gameService == null || !this.gameService.IsAlive)
			{
				this.gameService = Services.GetServiceWeakRef<Cyrotor.Unity.Game.IGameService>();
				Gui.AssertNotNull(this.gameService);
				Gui.Assert(this.gameService.IsAlive);
				Gui.Assert(this.gameService.Target.Game is Game);
			}

			return this.gameService.Target.Game as Game;
		}
	}

	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		int turn = this.GameService.Turn;
		// Nothing is drawn when the axes cannot be set up.
		this.AgeTransform.Visible = this.SetupAxis(turn, colonizedStarSystem);

		if (this.AgeTransform.Visible)
		{
			this.BuildKnownSystemCount(turn);
			this.BuildGlobalRankHistogram(turn, colonizedStarSystem);
			// The label shows the 1-based current rank and the last entry of knownSystemsHistory,
			// which is the live count appended by UpdateKnownSystemsCountHistory.
			GlobalRankLabel.Text = Gui.Localize(GlobalRankLocalization, colonizedStarSystem.GetScoreRank(Gui.PlayerEmpire.Index) + 1, this.knownSystemsHistory[this.knownSystemsHistory.Count - 1]);
		}
	}

	public void Unbind()
	{
		this.AgeTransform.Visible = false;
		this.OrdinateAxis.Reset();
		this.AbscisseAxis.Reset();
		this.knownSystemsHistory.Clear();
		this.systemRankHistory.Clear();
	}

	private bool SetupAxis(int turnCount, ColonizedStarSystem starSystem)
	{
		this.UpdateKnownSystemsCountHistory(turnCount);
		this.UpdateSystemRankHistory(turnCount, starSystem);

		// The Y range runs from 1 to the largest known-system count. For example, the counts 2, 5
		// and 4 give a range from 1 to 5.
		float minY = 1f;
		float maxY = float.MinValue;
		for (int i = 0; i < this.knownSystemsHistory.Count; i++)
		{
			maxY = Mathf.Max(maxY, this.knownSystemsHistory[i]);
		}

		// Turn 0 or a failed axis setup resets both axes and hides the chart.
		if (turnCount <= 0 || !this.AbscisseAxis.Setup(0f, turnCount) || !this.OrdinateAxis.Setup(minY, maxY))
		{
			this.AbscisseAxis.Reset();
			this.OrdinateAxis.Reset();
			return false;
		}

		return true;
	}

	private void BuildKnownSystemCount(int turn)
	{
		// First all points are laid out flat at y = 1 with x = i / turn. For example, turn 4 gives
		// x values of 0, 0.25, 0.5, 0.75 and 1.
		this.KnownEmpiresHistogram.Resize(turn + 1);
		for (int i = 0; i <= turn; i++)
		{
			this.KnownEmpiresHistogram.Points[i].x = (float)i / (float)turn;
			this.KnownEmpiresHistogram.Points[i].y = 1f;
		}
		this.KnownEmpiresHistogram.ApplyPoints(turn + 1, 0f);

		for (int i = 0; i < this.knownSystemsHistory.Count; i++)
		{
			// Each count is shifted by the axis minimum, divided by OrdinateAxis.Cyrotor, and then
			// flipped by subtracting the result from 1.
			this.KnownEmpiresHistogram.Points[i].y = 1f - ((this.knownSystemsHistory[i] - this.OrdinateAxis.MinValue) / this.OrdinateAxis.Cyrotor);
		}
		this.KnownEmpiresHistogram.ApplyPoints(this.knownSystemsHistory.Count, 0.5f);
	}

	private void BuildGlobalRankHistogram(int turnCount, ColonizedStarSystem starSystem)
	{
		// The rank history is rebuilt here. It starts with a Clear, so calling it again does not
		// duplicate entries.
		this.UpdateSystemRankHistory(turnCount, starSystem);
		// The rank line is only drawn when the discovery turn is known and falls before turnCount
		// - 1.
		this.GlobalRankHistogram.AgeTransform.Visible = this.systemDiscoveryTurn >= 0 && this.systemDiscoveryTurn < (turnCount - 1);

		if (this.GlobalRankHistogram.AgeTransform.Visible)
		{
			float[] values = this.systemRankHistory.ToArray();
			this.GlobalRankHistogram.Resize(values.Length);
			for (int i = 0; i < values.Length; i++)
			{
				// The rank line starts at the discovery turn on the shared turn axis. For example,
				// discovery on turn 2 with turnCount 8 puts the first point at x = 0.25.
				this.GlobalRankHistogram.Points[i].x = (float)(this.systemDiscoveryTurn + i) / (float)turnCount;
				this.GlobalRankHistogram.Points[i].y = 1f;
			}
			this.GlobalRankHistogram.ApplyPoints(values.Length, 0f);

			for (int i = 0; i < values.Length; i++)
			{
				this.GlobalRankHistogram.Points[i].y = 1f - ((values[i] - this.OrdinateAxis.MinValue) / this.OrdinateAxis.Cyrotor);
			}
			this.GlobalRankHistogram.ApplyPoints(values.Length, 0.5f);
		}
	}

	private void UpdateKnownSystemsCountHistory(int turnCount)
	{
		// One entry is added for each past turn that has a player snapshot, and then the live
		// current count is appended. A turn without a snapshot adds no entry.
		for (int i = 0; i < turnCount; i++)
		{
			Snapshot snapshot = this.GameStatsManager.TakeSnapshot(i);
			Snapshot empireSnapshot;
			if (!snapshot.TryGetSnapshot(Gui.PlayerEmpire.Name, out empireSnapshot))
			{
				Gui.LogWarning("No snapshot could be found for empire {0} on turn {1}", Gui.PlayerEmpire.Name, i);
				continue;
			}

			float knownSystemsCountOnTurn = 0f;
			empireSnapshot.TryRead(SimulationProperties.Empire.KnownSystemCount, out knownSystemsCountOnTurn);
			this.knownSystemsHistory.Add(knownSystemsCountOnTurn);
		}

		float knownSystemCount = Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.KnownSystemCount);
		this.knownSystemsHistory.Add(knownSystemCount);
	}

	private void UpdateSystemRankHistory(int turnCount, ColonizedStarSystem starSystem)
	{
		this.systemRankHistory.Clear();
		this.systemDiscoveryTurn = this.FindDiscoveryTurn(turnCount, starSystem);

		// When the discovery turn is -1, the condition i >= 0 skips the loop, so only the live
		// rank is added.
		for (int i = this.systemDiscoveryTurn; i >= 0 && i < turnCount; i++)
		{
			Snapshot snapshot = this.GameStatsManager.TakeSnapshot(i);
			Snapshot starSystemSnapshot;
			if (!snapshot.TryGetSnapshot(starSystem.Name, out starSystemSnapshot))
			{
				Gui.LogWarning("No snapshot could be found for system {0} on turn {1}", starSystem.Name, i);
				continue;
			}

			Snapshot globalRankSnapshot;
			if (!starSystemSnapshot.TryGetSnapshot(ColonizedStarSystem.GlobalRankName, out globalRankSnapshot))
			{
				Gui.LogWarning(" No rank snapshot ({0}) could be found for system {1} on turn {2}", ColonizedStarSystem.GlobalRankName, starSystem.Name, i);
				continue;
			}

			float rank = 0f;
			// Global ranks are keyed by the player empire's index written as a string.
			if (!globalRankSnapshot.TryRead(Gui.PlayerEmpire.Index.ToString(), out rank))
			{
				Gui.LogWarning("No rank registered for System {0} on turn {1}", starSystem.Name, i);
			}

			// Stored ranks are 0-based, and +1 makes them 1-based for display.
			this.systemRankHistory.Add(rank + 1f);
		}

		// The live rank is refreshed before it is read, so the last point reflects the current
		// state.
		starSystem.RefreshScoreRank(Gui.PlayerEmpire.Index);
		this.systemRankHistory.Add(starSystem.GetScoreRank(Gui.PlayerEmpire.Index) + 1f);
	}

	private int FindDiscoveryTurn(int turn, ColonizedStarSystem starSystem)
	{
		// Returns the earliest turn whose snapshot holds a global rank for the player for this
		// system.
		for (int i = 0; i < turn; i++)
		{
			Snapshot snapshot = this.GameStatsManager.TakeSnapshot(i);
			Snapshot starSystemSnapshot;
			if (!snapshot.TryGetSnapshot(starSystem.Name, out starSystemSnapshot))
			{
				continue;
			}

			Snapshot globalRankSnapshot;
			if (!starSystemSnapshot.TryGetSnapshot(ColonizedStarSystem.GlobalRankName, out globalRankSnapshot))
			{
				continue;
			}

			float rank = -1f;
			if (globalRankSnapshot.TryRead(Gui.PlayerEmpire.Index.ToString(), out rank))
			{
				return i;
			}
		}

		return -1;
	}
}
