/*
 * Side panel that charts how support for each non-neutral politics has changed across recorded
 * turns, relative to the senate's turns between elections. Bind only stores the senate. While the
 * panel is shown it listens to the end-turn service, and every client state change marks it dirty.
 * Refresh normalises each history record over the non-neutral politics and hands one series per
 * politics to a SupportHistoryCurve child. With fewer than two records, it shows an
 * insufficient-data label and image instead.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class SupportHistorySidePanel : SidePanel
{
    #region Constructors

    public SupportHistorySidePanel()
    {
    }

    #endregion

    #region Properties

    public Senate Senate { get; private set; }

    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }

        set
        {
            // The old service is detached before it is replaced; assigning null only detaches.
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }

            this.privateEndTurnService = value;

            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }
        }
    }
    #endregion

    #region Methods

    public void Bind(Senate senate)
    {
        this.Senate = senate;
    }

    public void Unbind()
    {
        // Each curve is unbound before the senate reference is dropped.
        SupportHistoryCurve[] curves = this.SupportHistoryContainer.GetChildren<SupportHistoryCurve>();
        foreach (SupportHistoryCurve curve in curves)
        {
            curve.Unbind();
        }

        this.Senate = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // The panel subscribes only while shown; OnBeginHide assigns null, which detaches the
        // handler.
        this.EndTurnService = Services.GetService<IEndTurnService>();
    }

    protected override void OnBeginHide(bool instant)
    {
        this.EndTurnService = null;

        base.OnBeginHide(instant);
    }

    protected override void Refresh()
    {
        base.Refresh();

        ReadOnlyCollection<PoliticalSupportHistoryRecord> historyRecords = this.Senate.PoliticalSupportHistory.Records;
        // Two records are the fewest that make a series. With zero or one record, the placeholder
        // is shown.
        if (historyRecords.Count > 1)
        {
            this.SupportHistoryContainer.Visible = true;
            this.InsufficientDataLabel.Visible = false;
            this.InsufficientDataImage.Visible = false;

            this.turnsBetweenElections = (int)this.Senate.GetPropertyValue(SimulationProperties.Senate.TurnsBetweenElections);

            // The container width is the fraction of the election interval already recorded: 5
            // records with 10 turns between elections gives PercentRight 50.
            this.SupportHistoryContainer.PercentRight = 100f * ((float)historyRecords.Count / (float)this.turnsBetweenElections);

            // Extents are recomputed after the width change so the curves are laid out at the new
            // size.
            this.SupportHistoryContainer.ComputeExtents();

            this.supportedPolitics.Clear();
            this.supportHistoryByPolitics.Clear();

            // The first pass collects every non-neutral politics found in any record, in
            // first-seen order, each with an empty list. Neutral politics are looked up each time
            // they appear but never added.
            foreach (PoliticalSupportHistoryRecord record in historyRecords)
            {
                foreach (KeyValuePair<StaticString, float> politicSupport in record)
                {
                    if (!this.supportedPolitics.Contains(politicSupport.Key))
                    {
                        GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(politicSupport.Key);
                        if (!guiPolitics.PoliticsDefinition.IsNeutral)
                        {
                            this.supportedPolitics.Add(politicSupport.Key);
                            this.supportHistoryByPolitics.Add(politicSupport.Key, new List<float>());
                        }
                    }
                }
            }

            int historyIndex = 0;
            foreach (PoliticalSupportHistoryRecord record in historyRecords)
            {
                float totalSupport = 0.0f;
                historyIndex++;

                // The second pass appends one value per politics per record, so every list ends up
                // with one entry per record; a politics absent from a record gets 0.
                foreach (StaticString politics in this.supportedPolitics)
                {
                    float politicsSupport = 0.0f;

                    foreach (KeyValuePair<StaticString, float> item in record)
                    {
                        if (item.Key == politics)
                        {
                            politicsSupport = item.Value;
                            break;
                        }
                    }

                    totalSupport += politicsSupport;
                    this.supportHistoryByPolitics[politics].Add(politicsSupport);
                }

                // Normalises so the values in one record sum to 1: supports of 30 and 10 become
                // 0.75 and 0.25. An all-zero record stays at zeros, so nothing is divided by zero.
                if (totalSupport > 0)
                {
                    foreach (StaticString politics in this.supportedPolitics)
                    {
                        // historyIndex - 1 is the position of the value just appended for this
                        // record.
                        this.supportHistoryByPolitics[politics][historyIndex - 1] /= totalSupport;
                    }
                }
            }

            this.SupportHistoryContainer.StrictVisibility = true;

            // One child per politics is reserved from the prefab, then each is bound by
            // RefreshPoliticsSupportHistory.
            this.SupportHistoryContainer.ReserveChildren(this.supportedPolitics.Count, this.SupportHistoryPrefab, "Item");
            this.SupportHistoryContainer.RefreshChildrenIList<StaticString>(this.supportedPolitics, this.RefreshPoliticsSupportHistory);
        }
        else
        {
            this.SupportHistoryContainer.Visible = false;
            this.InsufficientDataLabel.Visible = true;
            this.InsufficientDataImage.Visible = true;

            Gui.ForceRealTextureSize(this.InsufficientDataImage, true);
        }
    }

    private void RefreshPoliticsSupportHistory(AgeTransform item, StaticString politics, int index)
    {
        SupportHistoryCurve curve = item.GetComponent<SupportHistoryCurve>();
        // Each curve gets its politics, a copy of its normalised series, the panel as anchor and
        // the same turnsBetweenElections used to size the container.
        curve.Bind(Gui.GuiWrapperProviderService.GetGuiPolitics(politics), this.supportHistoryByPolitics[politics].ToArray(), this.AgeTransform, this.turnsBetweenElections);
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        this.Dirty = true;
    }

    #endregion

    #region Attributes
    public AgeTransform SupportHistoryContainer;

    public Transform SupportHistoryPrefab;

    public AgePrimitiveLabel InsufficientDataLabel;

    public AgePrimitiveImage InsufficientDataImage;

    #endregion

    #region Fields
    private IEndTurnService privateEndTurnService;
    /// <summary>
    /// Read from the senate in Refresh and reused when binding each curve.
    /// </summary>
    private int turnsBetweenElections;
    private List<StaticString> supportedPolitics = new List<StaticString>();
    /// <summary>
    /// For each politics, one normalised value per history record, rebuilt on every Refresh.
    /// </summary>
    private Dictionary<StaticString, List<float>> supportHistoryByPolitics = new Dictionary<StaticString, List<float>>();
    #endregion
}
