/*
 * Provides a debug row that shows another empire's name, faction and diplomatic state as seen from
 * a center empire. Its buttons forward requests to a client GameObject by Unity SendMessage. Bind
 * must run before the callbacks are useful, and Unbind clears the references so later callbacks do
 * nothing.
 */
#pragma warning disable 1591

using UnityEngine;

public class DebugEmpireLine : GuiBehaviour
{
    public AgePrimitiveLabel EmpireNameLabel;
    public AgePrimitiveLabel FactionNameLabel;
    public AgePrimitiveLabel RelationStateLabel;
    public AgeControlButton WarButton;
    public AgeControlButton ColdWarButton;
    public AgeControlButton PeaceButton;
    public AgeControlButton AllianceButton;

    public GuiEmpire CenterGuiEmpire { get; private set; }

    public GuiEmpire OtherGuiEmpire { get; private set; }

    private GameObject client = null;

    public void Bind(GuiEmpire centerGuiEmpire, GuiEmpire otherGuiEmpire, GameObject client)
    {
        this.CenterGuiEmpire = centerGuiEmpire;
        this.OtherGuiEmpire = otherGuiEmpire;
        this.client = client;

        // The relation is read from the center empire toward the other empire, so swapping the two
        // arguments can show a different state.
        DiplomaticRelationState relationState = this.CenterGuiEmpire.GetRelationStateWith(this.OtherGuiEmpire);
        bool isPlayerCenter = this.CenterGuiEmpire.Index == Gui.PlayerEmpire.Index;
        bool isRelationAlliance = relationState.Name == DiplomaticRelationState.Names.Major.Alliance;

        this.EmpireNameLabel.Text = Gui.ColorizeText(this.OtherGuiEmpire.LocalizedName, this.OtherGuiEmpire.Color);
        this.FactionNameLabel.Text = Gui.ColorizeText(this.OtherGuiEmpire.GuiFaction.Title, this.OtherGuiEmpire.Color);
        // Drops the first 23 characters of the state name. A name shorter than 23 characters makes
        // Substring throw.
        this.RelationStateLabel.Text = relationState.Name.ToString().Substring(23);

        // The four state buttons share one condition: only the player's own empire can use them,
        // and only while the relation is not an alliance.
        this.WarButton.Enable = isPlayerCenter && !isRelationAlliance;
        this.ColdWarButton.Enable = isPlayerCenter && !isRelationAlliance;
        this.PeaceButton.Enable = isPlayerCenter && !isRelationAlliance;
        this.AllianceButton.Enable = isPlayerCenter && !isRelationAlliance;
    }

    /// <summary>
    /// Clearing client turns every callback into a no-op, because each one checks client for null.
    /// </summary>
    public void Unbind()
    {
        this.CenterGuiEmpire = null;
        this.OtherGuiEmpire = null;
        this.client = null;
    }

    /// <summary>
    /// The optional parameter lets these handlers be called with or without a sender argument.
    /// </summary>
    private void OnSwapCb(Object obj = null)
    {
        if (this.client != null)
        {
            // Swap passes the other empire so the receiver can recenter on it. The state-change
            // callbacks pass this line instead, which gives both empires through its properties.
            this.client.SendMessage("OnSwapCenterEmpire", this.OtherGuiEmpire);
        }
    }

    private void OnWarCb(Object obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnChangeStateToWar", this);
        }
    }

    private void OnColdWarCb(Object obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnChangeStateToColdWar", this);
        }
    }

    private void OnPeaceCb(Object obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnChangeStateToPeace", this);
        }
    }

    private void OnAllianceCb(Object obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnChangeStateToAlliance", this);
        }
    }
}

#pragma warning restore 1591
