/*
 * Shows the result of an election survey as a pie chart of support per politics, with a matching
 * table of support lines; the chart is hidden when the survey failed. Refresh drops politics whose
 * score is zero and fills parallel lists whose indices line up with availableGuiPolitics, so pie
 * sector i and table row i refer to the same politics. SpecificUpdate polls the chart's hover
 * sector each frame and, when it changes, updates the tooltip and highlights that politics.
 * Hovering a table line also goes through HighlightPolitics, so the chart and the table highlight
 * together.
 */
#region

using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

#endregion

/// <summary>
///   Represents an <see cref="AgeScreen" /> that shows the result of a <see cref="NotificationElectionSurvey" />.
/// </summary>
[OptionalRegisteredGuiElement]
public class ElectionSurveyNotificationWindow : SimpleDescriptionNotificationWindow
{
    #region Fields

    public PieChart PieChart;

    public UnityEngine.Transform PoliticalSupportLinePrefab;

    public AgeTransform PoliticalSupportLinesTable;

    public AgeTooltip PieChartTooltip;

    /// <summary>
    /// availableGuiPolitics and the four pieChart lists are filled in the same loop, so one index
    /// names the same politics in all of them; GetPoliticsPieChartIndex and
    /// OnOverrolledSectorIndexChanged rely on this.
    /// </summary>
    private readonly List<GuiPolitics> availableGuiPolitics = new List<GuiPolitics>();
    private readonly List<string> pieChartKeys = new List<string>();
    private readonly List<float> pieChartValues = new List<float>();
    private readonly List<UnityEngine.Texture2D> pieChartIcons = new List<UnityEngine.Texture2D>();
    private readonly List<UnityEngine.Color> pieChartColors = new List<UnityEngine.Color>();

    /// <summary>
    /// Last hover sector seen by SpecificUpdate; -1 means no sector.
    /// </summary>
    private int currentOverrolledSectorIndex = -1;
    private NotificationElectionSurvey notificationElectionSurvey;
    private AgePrimitiveViewport pieChartViewport;
    /// <summary>
    /// Score for each politics that was kept, read by BindPoliticalSupportLine for each table row.
    /// </summary>
    private Dictionary<GuiPolitics, float> supportByPolitics = new Dictionary<GuiPolitics, float>();

    #endregion

    #region Methods

    /// <summary>
    /// Sets the chart's hover sector to the politics' index (-1 if no name matches), sends a
    /// simulated mouse enter to the line with that name and a mouse leave to every other line. The
    /// next SpecificUpdate sees the new sector and calls back with the same name; the index is then
    /// unchanged, so the cycle stops. OnMouseLeave and the out-of-range branch pass the default
    /// null to clear the highlight.
    /// </summary>
    public void HighlightPolitics(StaticString politicsName = null)
    {
        this.PieChart.HoverSectorIndex = this.GetPoliticsPieChartIndex(politicsName);

        foreach (PoliticalSupportLine politicalSupportLine in this.PoliticalSupportLinesTable.GetChildren<PoliticalSupportLine>(true))
        {
            if (politicalSupportLine.GuiPolitics.Name == politicsName)
            {
                politicalSupportLine.HoverArea.MouseEnter(AgeManager.Instance.Cursor);
            }
            else
            {
                politicalSupportLine.HoverArea.MouseLeave(AgeManager.Instance.Cursor);
            }
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        this.notificationElectionSurvey = GuiNotification as NotificationElectionSurvey;
        Gui.AssertNotNull(this.notificationElectionSurvey);
        base.OnBeginShow(instant);
    }

    /// <summary>
    /// Caches the chart's viewport and hides it until Refresh has content.
    /// </summary>
    protected override System.Collections.IEnumerator Load()
    {
        yield return base.Load();

        this.pieChartViewport = this.PieChart.GetComponentInChildren<AgePrimitiveViewport>();
        this.pieChartViewport.AgeTransform.Visible = false;
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.pieChartKeys.Clear();
        this.pieChartValues.Clear();
        this.pieChartIcons.Clear();
        this.pieChartColors.Clear();

        // On a failed survey the chart and viewport are hidden, and the method returns before the
        // politics list and the table are rebuilt.
        if (this.notificationElectionSurvey.SurveyFailed)
        {
            this.pieChartViewport.AgeTransform.Visible = false;
            this.PieChart.AgeTransform.Visible = false;

            return;
        }

        this.pieChartViewport.AgeTransform.Visible = true;
        this.PieChart.AgeTransform.Visible = true;

        this.availableGuiPolitics.Clear();
        this.supportByPolitics.Clear();

        foreach (var kvp in this.notificationElectionSurvey.EnumerateScoresPerPolitics())
        {
            // Scores within float.Epsilon of zero are skipped, so a politics with no support gets
            // neither a sector nor a table row.
            if (Math.Abs(kvp.Value) < float.Epsilon)
            {
                continue;
            }

            GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(kvp.Key);

            this.availableGuiPolitics.Add(guiPolitics);
            // Dictionary.Add throws if two keys map to the same GuiPolitics.
            this.supportByPolitics.Add(guiPolitics, kvp.Value);

            this.pieChartKeys.Add(kvp.Key);

            this.pieChartValues.Add(kvp.Value);

            this.pieChartIcons.Add(Gui.GetTexture(kvp.Key, "Small"));

            this.pieChartColors.Add(Gui.GetColor(kvp.Key));
        }

        // Lifts the chart above the description: with a description margin of 10 and a height of
        // 60, the chart's bottom margin becomes 70.
        this.PieChart.AgeTransform.PixelMarginBottom = this.DescriptionGroup.PixelMarginBottom + this.DescriptionGroup.Height;
        this.PieChart.SetContent(this.pieChartValues, this.pieChartKeys, this.pieChartIcons, this.pieChartColors);

        this.PoliticalSupportLinesTable.ReserveChildren(this.availableGuiPolitics.Count, this.PoliticalSupportLinePrefab, "PoliticalSupportLine");
        this.PoliticalSupportLinesTable.RefreshChildrenIList(this.availableGuiPolitics, this.BindPoliticalSupportLine);
        this.PoliticalSupportLinesTable.ArrangeChildren(false);
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();
        if (this.PieChart == null)
        {
            return;
        }

        // Compares against the last seen index, so OnOverrolledSectorIndexChanged runs once per
        // change rather than every frame.
        if (this.currentOverrolledSectorIndex != this.PieChart.HoverSectorIndex)
        {
            this.currentOverrolledSectorIndex = this.PieChart.HoverSectorIndex;
            this.OnOverrolledSectorIndexChanged();
        }
    }

    /// <summary>
    /// Each row gets its politics' score from supportByPolitics; the lookup finds an entry because
    /// the rows come from availableGuiPolitics, which was filled in the same loop.
    /// </summary>
    private void BindPoliticalSupportLine(AgeTransform tableItem, GuiPolitics guiPolitics, int index)
    {
        PoliticalSupportLine policialSupportLine = tableItem.gameObject.GetComponent<PoliticalSupportLine>();

        if (policialSupportLine != null)
        {
            policialSupportLine.BindSupport(guiPolitics, this.supportByPolitics[guiPolitics], this.gameObject);
        }
    }

    private void OnOverrolledSectorIndexChanged()
    {
        // An index inside availableGuiPolitics points the tooltip at that politics and highlights
        // it. Any other index, including -1, clears the highlight and releases the tooltip data.
        if (this.currentOverrolledSectorIndex >= 0 && this.currentOverrolledSectorIndex < this.availableGuiPolitics.Count)
        {
            GuiPolitics guiPolitics = this.availableGuiPolitics[this.currentOverrolledSectorIndex];

            this.PieChartTooltip.Class = guiPolitics.TooltipClass;
            this.PieChartTooltip.Content = guiPolitics.Name;
            this.PieChartTooltip.Target = guiPolitics;
            this.HighlightPolitics(guiPolitics.Name);
        }
        else
        {
            this.HighlightPolitics();
            this.PieChartTooltip.ReleaseData();
        }
    }

    private void OnMouseEnter(PoliticalSupportLine politicalSupportLine)
    {
        this.HighlightPolitics(politicalSupportLine.GuiPolitics.Name);
    }

    private void OnMouseLeave(PoliticalSupportLine politicalSupportLine)
    {
        this.HighlightPolitics();
    }

    /// <summary>
    /// Linear search that returns the first index whose name equals politicsName, or -1 if none
    /// does.
    /// </summary>
    private int GetPoliticsPieChartIndex(StaticString politicsName = null)
    {
        for (int index = 0; index < this.availableGuiPolitics.Count; index++)
        {
            if (this.availableGuiPolitics[index].Name == politicsName)
            {
                return index;
            }
        }

        return -1;
    }

    #endregion
}
