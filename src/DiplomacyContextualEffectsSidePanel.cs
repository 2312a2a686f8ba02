/*
 * Lists the contextual diplomacy effects active for the inspected empire, one label line per
 * effect, and resizes the panel to fit. Bind stores the empire and its foreign-affairs department.
 * The end-turn service is subscribed only while the panel is shown, and a change to the
 * finished-and-locked or main turn state marks the panel Dirty.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;

public class DiplomacyContextualEffectsSidePanel : SidePanel
{
    #region Unity Fields

    public Transform EffectLinePrefab;

    public AgeTransform EffectsTable;

    #endregion

    #region Properties

    public GuiEmpire InspectedGuiEmpire { get; set; }

    private IEndTurnService privateEndTurnService;

    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }

            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }

    private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;

    /// <summary>
    /// A plain store with no event hookup, so changes to the effect list show up only when
    /// something else marks the panel dirty.
    /// </summary>
    private DepartmentOfForeignAffairs DepartmentOfForeignAffairs
    {
        get
        {
            return this.privateDepartmentOfForeignAffairs;
        }
        set
        {
            this.privateDepartmentOfForeignAffairs = value;
        }
    }

    #endregion

    #region Methods

    public void Bind(GuiEmpire inspectedGuiEmpire)
    {
        this.InspectedGuiEmpire = inspectedGuiEmpire;
        this.DepartmentOfForeignAffairs = InspectedGuiEmpire.DepartmentOfForeignAffairs;
    }

    public void Unbind()
    {
        this.Dirty = false;
        this.InspectedGuiEmpire = null;
        this.DepartmentOfForeignAffairs = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.EndTurnService = Services.GetService<IEndTurnService>();
    }

    protected override void OnEndHide()
    {
        this.EndTurnService = null;
        base.OnEndHide();
    }

    /// <summary>
    /// Warns and stops without an empire. Otherwise it reserves one "ContextualEffectLine" child
    /// per active effect, lets RefreshChildrenIList call RefreshEffectLine for each one, and sizes
    /// the panel to the arranged content.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();
        if (this.InspectedGuiEmpire == null)
        {
            Gui.LogWarning("Trying to refresh DiplomacyContextualEffectsSidePanel without any InspectedGuiEmpire");
            return;
        }

        this.EffectsTable.ReserveChildren(DepartmentOfForeignAffairs.ActiveContextualDiplomacyEffects.Count, this.EffectLinePrefab, "ContextualEffectLine");
        this.EffectsTable.RefreshChildrenIList(DepartmentOfForeignAffairs.ActiveContextualDiplomacyEffects, this.RefreshEffectLine);
        this.EffectsTable.ArrangeChildren(false);

        this.ContentGroup.ArrangeChildren(false);
        this.AgeTransform.Height = this.ContentGroup.Height;
    }
    #endregion
    #region Events

    /// <summary>
    /// Writes the effect's localized text into the line's label; a child without an
    /// AgePrimitiveLabel is left untouched.
    /// </summary>
    private void RefreshEffectLine(AgeTransform tableItem, ActiveContextualDiplomacyEffect effect, int index)
    {
        AgePrimitiveLabel line = tableItem.GetComponent<AgePrimitiveLabel>();
        if (line != null)
        {
            GuiEmpire remoteEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(effect.Empire);
            line.Text = effect.GetLocalizedContent();
        }
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            Dirty = true;
        }
    }

    #endregion
}
