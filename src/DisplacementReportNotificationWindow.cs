/*
 * Shows a report of what a displacement destroyed, with a table of destroyed improvements and a
 * table of killed populations, each with a localized summary label. A toggle opens and closes the
 * report panel. The constructible repository is taken from its service when a game is created and
 * dropped when the game is released; Refresh needs it to turn improvement names into definitions.
 * Each show marks the window Dirty, and after the first show ends the toggle is revealed.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[OptionalRegisteredGuiElementAttribute]
public class DisplacementReportNotificationWindow : NotificationWindow
{
    public AgeTransform ReportPanel;

    public AgeControlToggle ReportToggle;

    public AgePrimitiveLabel ImprovementsLabel;

    public AgePrimitiveLabel PopulationsLabel;

    public Transform ImprovementItemPrefab;

    public AgeTransform ImprovementsTable;

    public Transform PopulationItemPrefab;

    public AgeTransform PopulationsTable;

    private IConstructibleRepositoryService constructibleRepository;
    
    public NotificationDisplacementReport NotificationDisplacementReport
    {
        get
        {
            return this.GuiNotification as NotificationDisplacementReport;
        }
    }

    protected override System.Collections.IEnumerator Load()
    {
        yield return base.Load();

        // The window loads with the toggle off and the panel's modifiers reset, which matches the
        // closed state that OnReportCb starts from.
        this.ReportToggle.State = false;

        this.ReportPanel.ResetAllModifiers(true, false, true);
    }

    protected override System.Collections.IEnumerator OnGameCreated()
    {
        // Waits until the service is available before assigning the field.
        yield return Gui.WaitForServiceThenAssign<IConstructibleRepositoryService>(service => this.constructibleRepository = service);
    }

    protected override void OnGameReleasing()
    {
        this.constructibleRepository = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // Dirty is set on every show, so a refresh is requested from the current notification each
        // time.
        this.Dirty = true;
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();

        if (this.FirstShow)
        {
            this.ReportToggle.Visible = true;

            this.ReportToggle.AgeTransform.StartAllModifiers(true, false);
        }
    }

    /// <summary>
    /// Improvement rows are keyed by name and resolved through the repository, while population
    /// rows take each dictionary entry. The population label's total is the sum of all values, so
    /// KilledPopulations of {A: 3, B: 2} gives 5.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();
        this.NotificationDescription.Text = this.GuiNotification.GetDescription();

        NotificationDisplacementReport displacementReport = this.NotificationDisplacementReport;

        this.ImprovementsTable.ReserveChildren(displacementReport.DestroyedImprovements.Count, this.ImprovementItemPrefab, "Item");
        this.ImprovementsTable.RefreshChildrenIList<StaticString>(displacementReport.DestroyedImprovements, RefreshImprovementItem);

        this.PopulationsTable.ReserveChildren(displacementReport.KilledPopulations.Count, this.PopulationItemPrefab, "Item");
        this.PopulationsTable.RefreshChildrenIDictionary<StaticString, int>(displacementReport.KilledPopulations, RefreshPopulationItem);

        this.ImprovementsLabel.Text = Gui.Localize("%NotificationObliteratorVictimReportImprovementsDescription", displacementReport.DestroyedImprovements.Count);

        int killedPopulation = 0;

        foreach (KeyValuePair<StaticString, int> killedPopulationEntry in displacementReport.KilledPopulations)
        {
            killedPopulation += killedPopulationEntry.Value;
        }

        this.PopulationsLabel.Text = Gui.Localize("%NotificationObliteratorVictimReportPopulationsDescription", killedPopulation);
    }

    private void RefreshImprovementItem(AgeTransform tableItem, StaticString improvementName, int index)
    {
        ObliteratorImprovementItem improvementItem = tableItem.gameObject.GetComponent<ObliteratorImprovementItem>();

        IConstructible constructible;
        // A row is refreshed only when it has an ObliteratorImprovementItem and the name resolves
        // to a StarSystemImprovementDefinition; any other name leaves the row as it was.
        if (improvementItem != null && constructibleRepository.TryGetValue(improvementName, out constructible) && constructible is StarSystemImprovementDefinition)
        {
            improvementItem.Refresh((StarSystemImprovementDefinition)constructible);
        }
    }

    private void RefreshPopulationItem(AgeTransform tableItem, KeyValuePair<StaticString, int> kvp, int index)
    {
        ObliteratorPopulationItem populationItem = tableItem.gameObject.GetComponent<ObliteratorPopulationItem>();

        if (populationItem != null)
        {
            populationItem.Refresh(kvp.Key, kvp.Value);
        }
    }

    /// <summary>
    /// Starts the panel's modifiers with true when the toggle is on and with false when it is off,
    /// so the same modifiers drive the panel in both directions.
    /// </summary>
    private void OnReportCb(GameObject obj = null)
    {
        if (ReportToggle.State)
        {
            this.ReportPanel.StartAllModifiers(true, false);
        }
        else
        {
            this.ReportPanel.StartAllModifiers(false, false);
        }
    }
}
