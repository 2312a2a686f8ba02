/*
 * Draws the end-of-game history graphs: one graph per empire over the turns, and a toggle for each
 * statistic the highlighted empire qualifies for. Games of one turn or less show only a
 * not-enough-data label. Otherwise the graphs are built before the figure toggles, because binding
 * each toggle feeds its statistic into every graph and records the combined Y range. SetFigure
 * then applies the chosen toggle's range to the Y axis and switches every graph to that figure.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Framework;

public class VictoryScreenGraphSection : GuiBehaviour
{
	// Members
	[SerializeField]
	public AgeTransform FigureTogglesTable;

	[SerializeField]
	public Transform FigureTogglePrefab;

	[SerializeField]
	public GuiRadioGroup FigureSelector;

	[SerializeField]
	public AgeTransform HistorySection;

	[SerializeField]
	public AgePrimitiveLabel NotEnoughDataLabel;

	[SerializeField]
	public AgeTransform GraphsGroup;

	[SerializeField]
	public Transform GraphsPrefab;

	[SerializeField]
	public GuiGraphAxis XAxis;

	[SerializeField]
	public GuiGraphAxis YAxis;

	// Fields
	private EndGameSummary endGameSummary;
	private VictoryScreenFigureToggle[] toggles;
	/// <summary>
	/// Indexed like endGameSummary.Empires; HighlightEmpire compares these positions against
	/// OfflineEmpire.Index.
	/// </summary>
	private VictoryScreenGraph[] graphsByEmpireIdx;
	private Pair<float, float>[] figureRangeByToggleIdx;
	private Pair<StaticString, Color>[] empireColors;
	private System.Collections.Generic.List<GameStatisticDefinition> filteredGameStatisticDefinitions = new System.Collections.Generic.List<GameStatisticDefinition>();

	// Properties
	private VictoryScreenGuiElement VictoryScreenGuiElement { get; set; }

	// Methods
	public void Bind(EndGameSummary endGameSummary, VictoryScreenGuiElement guiElement)
	{
		this.endGameSummary = endGameSummary;
		this.VictoryScreenGuiElement = guiElement;

		// There is no data to display if the game did not play a little...
		this.NotEnoughDataLabel.Visible = (endGameSummary.TurnNb <= 1);
		this.HistorySection.Visible = !this.NotEnoughDataLabel.Visible;
		this.FigureTogglesTable.Visible = !this.NotEnoughDataLabel.Visible;

		// Bind only of there is something to display
		if (endGameSummary.TurnNb > 1)
		{
			// Pairs
			this.empireColors = new Pair<StaticString, Color>[endGameSummary.Empires.Length];
			for (int empireIdx = 0; empireIdx < endGameSummary.Empires.Length; ++empireIdx)
			{
				OfflineEmpire empire = endGameSummary.Empires[empireIdx];
				this.empireColors[empireIdx] = new Pair<StaticString, Color>(empire.Name, empire.Color);
			}

			// X-axis : the turns
			// Y-axis : various figures
			this.XAxis.Setup(0f, (float)endGameSummary.TurnNb);

			// Graphs must exist before figures are bound, because BindFigure calls AddFigure on
			// every entry of graphsByEmpireIdx.
			this.BindEmpireGraphs();
			this.BindFigures(endGameSummary.PlayerEmpire);

			// Load runs after BindFigures has created the toggles; selecting 0 and calling
			// SetFigure shows the first filtered statistic.
			this.FigureSelector.Load();
			this.FigureSelector.CurrentSelection = 0;
			SetFigure(this.FigureSelector.CurrentSelection);
		}
		else
		{
			this.empireColors = new Pair<StaticString, Color>[0];
			this.graphsByEmpireIdx = new VictoryScreenGraph[0];
		}
	}

	public void Unbind()
	{
		// Entries are unbound and then the arrays are nulled, so a second Unbind skips these
		// loops; the selector and axes are reset every time.
		if (this.graphsByEmpireIdx != null)
		{
			for (int graphIdx = 0; graphIdx < this.graphsByEmpireIdx.Length; ++graphIdx)
			{
				this.graphsByEmpireIdx[graphIdx].Unbind();
			}
			this.graphsByEmpireIdx = null;
		}
		if (this.toggles != null)
		{
			for (int toggleIdx = 0; toggleIdx < this.toggles.Length; ++toggleIdx)
			{
				this.toggles[toggleIdx].Unbind();
			}
			this.toggles = null;
		}

		this.FigureSelector.Unload();
		this.XAxis.Reset();
		this.YAxis.Reset();
	}

	public void HighlightEmpire(OfflineEmpire empire)
	{
		if (this.endGameSummary.TurnNb > 1)
		{
			// Statistics are filtered per empire through CanUseHonor, so the toggle list can
			// change length; graphs are rebound first so that BindFigure adds figures to the
			// graphs bound here.
			this.BindEmpireGraphs();
			this.BindFigures(empire);
			int selection = this.FigureSelector.CurrentSelection;
			this.FigureSelector.Unload();
			this.FigureSelector.Load();
			// The previous selection is kept only if it still names a toggle: selection 5 with 4
			// toggles falls back to 0.
			this.FigureSelector.CurrentSelection = (selection < this.toggles.Length) ? selection : 0;
			this.SetFigure(this.FigureSelector.CurrentSelection);
		}

		for (int empireIdx = 0; empireIdx < this.graphsByEmpireIdx.Length; ++empireIdx)
		{
			VictoryScreenGraph graph = this.graphsByEmpireIdx[empireIdx];
			graph.Highlighted = (empireIdx == empire.Index);
		}
	}

	private void BindEmpireGraphs()
	{
		int graphsCount = endGameSummary.Empires.Length;
		this.graphsByEmpireIdx = new VictoryScreenGraph[graphsCount];
		this.GraphsGroup.ReserveChildren(graphsCount, this.GraphsPrefab, "Item");
		this.GraphsGroup.RefreshChildrenArray<OfflineEmpire>(endGameSummary.Empires, this.BindGraph);
	}

	private void BindGraph(AgeTransform child, OfflineEmpire empire, int index)
	{
		VictoryScreenGraph graph = child.GetComponent<VictoryScreenGraph>();
		graph.Bind(empire, endGameSummary.EndGameSnapshot, endGameSummary.TurnNb);
		this.graphsByEmpireIdx[index] = graph;
	}

	private void BindFigures(OfflineEmpire empire)
	{
		// Each statistic's prerequisites are checked against a temporary empire simulation object,
		// built from the ClassEmpire descriptor with CanUseHonor set to 1 or 0 and then refreshed.
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Gui.AssertNotNull(database);

		SimulationObject simulationObject = new SimulationObject("OfflineEmpire");
		simulationObject.AddDescriptor(database.GetValue("ClassEmpire"));
		simulationObject.SetPropertyBaseValue(SimulationProperties.Empire.CanUseHonor, (empire.CanUseHonor ? 1.0f : 0.0f));
		simulationObject.Refresh();

		this.filteredGameStatisticDefinitions.Clear();
		for (int i = 0; i < VictoryScreenGuiElement.GameStatistics.Length; i++)
		{
			GameStatisticDefinition gameStatisticDefinition = VictoryScreenGuiElement.GameStatistics[i];
			if (PrerequisiteHelper.CheckPrerequisites(simulationObject, gameStatisticDefinition))
			{
				this.filteredGameStatisticDefinitions.Add(gameStatisticDefinition);
			}
		}

		int figuresCount = this.filteredGameStatisticDefinitions.Count;
		this.toggles = new VictoryScreenFigureToggle[figuresCount];
		this.figureRangeByToggleIdx = new Pair<float, float>[figuresCount];

		// The toggle array, the range array and the children all use the filtered count, so index
		// i refers to the same statistic in each.
		this.FigureTogglesTable.ReserveChildren(figuresCount, this.FigureTogglePrefab, "Item");
		this.FigureTogglesTable.RefreshChildrenIList<GameStatisticDefinition>(this.filteredGameStatisticDefinitions, this.BindFigure);
	}

	private void BindFigure(AgeTransform child, GameStatisticDefinition statistics, int index)
	{
		VictoryScreenFigureToggle toggle = child.GetComponent<VictoryScreenFigureToggle>();
		toggle.Bind(statistics.Name);
		this.toggles[index] = toggle;

		// The figure range of a toggle is the min and max of figure ranges of graphs.
		float minimumYRange = 0.0f;
		// The minimum starts at 0, so the Y range always reaches down to at least 0: graph ranges
		// (5, 20) and (3, 40) give (0, 40), while a graph minimum of -2 would give (-2, 40).
		float maximumYRange = float.MinValue;
		for (int graphIdx = 0; graphIdx < endGameSummary.Empires.Length; ++graphIdx)
		{
			float graphMinimumYRange = float.MaxValue;
			float graphMaximumYRange = float.MinValue;
			this.graphsByEmpireIdx[graphIdx].AddFigure(statistics.Name, ref graphMinimumYRange, ref graphMaximumYRange);
			minimumYRange = Mathf.Min(graphMinimumYRange, minimumYRange);
			maximumYRange = Mathf.Max(graphMaximumYRange, maximumYRange);
		}
		this.figureRangeByToggleIdx[index] = new Pair<float, float>(minimumYRange, maximumYRange);
	}

	private void SetFigure(int figureIndex)
	{
		// Select the correct figure for rendering graphs.
		Pair<float, float> yRange = this.figureRangeByToggleIdx[figureIndex];
		// Graphs get the axis's MinValue and MaxValue rather than yRange directly, so they scale
		// to the bounds the axis holds after Setup.
		this.YAxis.Setup(yRange.First, yRange.Second);

		StaticString figureName = toggles[figureIndex].FigureName;
		for (int graphIdx = 0; graphIdx < this.graphsByEmpireIdx.Length; ++graphIdx)
		{
			this.graphsByEmpireIdx[graphIdx].SetCurrentFigure(figureName, this.YAxis.MinValue, this.YAxis.MaxValue);
		}
	}

	private void OnToggleCb(int index)
	{
		// Called by the figure toggles with the clicked index; the sound plays after the graphs
		// have switched.
		SetFigure(index);
		Gui.PlaySound(0x940DFE59);
	}
}
