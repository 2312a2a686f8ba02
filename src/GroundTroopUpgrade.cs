/*
 * Drives one upgrade node in a troop type's upgrade row. Bind attaches a
 * ManpowerUpgradeDefinition, builds the header from its costs or its granting technology, and
 * fills the effects panel. RefreshState then maps the definition's computed state for the player
 * empire onto the node's own State, toggle, visibility and tooltip. When a set of temporarily
 * unlocked descriptors is passed, the same set goes to ComputeState, and this upgrade's
 * descriptors are then added or removed according to the toggle, so in a loop each later call sees
 * the selections recorded by earlier ones. State changes raise UpgradeStateChanged. Toggle changes
 * forced by RefreshState go through OnToggledCb, which restarts the header background, raises
 * UpgradeSelectionChanged and plays a sound.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroundTroopUpgrade : GroundTroopParametrer
{
  /// <summary>
  /// Localization keys used by RefreshTooltip to explain why a disabled node cannot be picked.
  /// </summary>
  public static readonly StaticString MissingUpgradePrereq = (StaticString) "%TroopUpgradeLockedUpgradePrereqDescription";
  public static readonly StaticString LockedTroopTypePrereq = (StaticString) "%TroopUpgradeLockedTypeLockedDescription";
  /// <summary>
  /// Shared by all instances; RefreshCostItem registers a value before evaluating a cost and clears
  /// the context afterwards.
  /// </summary>
  private static InterpreterContext interpreterContext = new InterpreterContext();
  private GroundTroopUpgrade.State currentState;
  public AgeTransform HeaderGroup;
  public AgeTransform ContentGroup;
  public AgeTransform UnlockedGroup;
  public AgeTransform RequirementGroup;
  public AgeModifierSet HeaderBackgroundModifier;
  public AgeTransform TechnologyGroup;
  public AgePrimitiveLabel TechnologyName;
  public GameObject ResourceItemPrefab;
  public AgeTransform CostGroup;
  public AgeTransform CostTable;
  public AgeControlToggle Toggle;
  public PanelFeatureEffects Effects;

  public event Action<StaticString, GroundTroopUpgrade.State> UpgradeStateChanged;

  public event Action<StaticString, bool> UpgradeSelectionChanged;

  public GroundTroopUpgrade.State CurrentState
  {
    get
    {
      return this.currentState;
    }
    private set
    {
      // UpgradeStateChanged is raised only on an actual change, so listeners such as links do not
      // refresh on repeated states.
      if (this.currentState == value)
        return;
      this.currentState = value;
      if (this.UpgradeStateChanged == null)
        return;
      this.UpgradeStateChanged(this.UpgradeName, this.currentState);
    }
  }

  public StaticString UpgradeName
  {
    get
    {
      return this.UpgradeDefinition.Name;
    }
  }

  public ManpowerUpgradeDefinition UpgradeDefinition { get; private set; }

  public void Bind(GroundBattleTroopType troopType, ManpowerUpgradeDefinition upgrade)
  {
    this.Bind(troopType);
    this.UpgradeDefinition = upgrade;
    // The toggle starts off on a fresh bind; RefreshState turns it back on only for an
    // auto-unlocked upgrade.
    this.Toggle.State = false;
    this.InitializeHeader();
    this.FillEffects();
    // A null set means no descriptor bookkeeping for this refresh.
    this.RefreshState((HashSet<StaticString>) null);
  }

  public void RefreshState(HashSet<StaticString> tmpUnlockedDescriptors = null)
  {
    // With no player empire or definition, the header is disabled and the content faded.
    if (Gui.PlayerEmpire == null || this.UpgradeDefinition == null)
    {
      this.HeaderGroup.Enable = false;
      this.ContentGroup.Alpha = this.ContentGroup.FadeOnDisableFactor;
    }
    else
    {
      ManpowerUpgradeDefinition.State state = this.UpgradeDefinition.ComputeState(Gui.PlayerEmpire, tmpUnlockedDescriptors);
      this.UnlockedGroup.Visible = ManpowerUpgradeDefinition.State.Unlocked == state;
      this.RequirementGroup.Visible = !this.UnlockedGroup.Visible;
      DepartmentOfDefense agency = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
      // Any state other than Locked enables the header. A Locked node is still enabled when its
      // troop type is unlocked and the technology prerequisite group is shown.
      bool enable = state != ManpowerUpgradeDefinition.State.Locked || agency.HasUnlockedTroopType(this.TroopType, null) && this.TechnologyGroup.Visible;
      this.HeaderGroup.Enable = enable;
      this.ContentGroup.Alpha = enable ? 1f : this.ContentGroup.FadeOnDisableFactor;
      // Kept to detect a toggle change forced by the switch below.
      bool previousToggleState = this.Toggle.State;
      switch (state)
      {
        case ManpowerUpgradeDefinition.State.Locked:
          this.Toggle.State = false;
          this.CurrentState = GroundTroopUpgrade.State.Locked;
          break;
        case ManpowerUpgradeDefinition.State.Available:
          // An available upgrade keeps the player's choice: toggled on counts as TmpUnlocked.
          this.CurrentState = !this.Toggle.State ? GroundTroopUpgrade.State.Available : GroundTroopUpgrade.State.TmpUnlocked;
          break;
        case ManpowerUpgradeDefinition.State.AutoUnlocked:
          this.Toggle.State = true;
          this.CurrentState = GroundTroopUpgrade.State.TmpUnlocked;
          break;
        case ManpowerUpgradeDefinition.State.Unlocked:
          this.CurrentState = GroundTroopUpgrade.State.Unlocked;
          break;
      }
      if (tmpUnlockedDescriptors != null)
      {
        foreach (SimulationDescriptor descriptor in this.UpgradeDefinition.Descriptors)
        {
          StaticString name = descriptor.Name;
          if (this.Toggle.State)
            tmpUnlockedDescriptors.Add(name);
          else
            tmpUnlockedDescriptors.Remove(name);
        }
      }
      this.RefreshTooltip();
      // OnToggledCb runs only when the switch changed the toggle, so listeners and the header
      // background follow the forced change.
      if (previousToggleState == this.Toggle.State)
        return;
      this.OnToggledCb((GameObject) null);
    }
  }

  public void Reset()
  {
    // The toggle is cleared and the background restarted as for an unselected node. If
    // RefreshState then finds the upgrade auto-unlocked, the toggle flips on and OnToggledCb
    // fires.
    this.Toggle.State = false;
    this.HeaderBackgroundModifier.StartModifiers(true);
    this.RefreshState((HashSet<StaticString>) null);
  }

  /// <summary>
  /// Costs take priority. Only without costs is the first TechnologyPrerequisite shown, and with
  /// neither, both groups stay hidden.
  /// </summary>
  private void InitializeHeader()
  {
    this.TechnologyGroup.Visible = false;
    this.TechnologyGroup.AgeTooltip.ReleaseData();
    this.CostGroup.Visible = false;
    if (this.UpgradeDefinition.Costs != null && this.UpgradeDefinition.Costs.Length > 0)
    {
      this.CostGroup.Visible = true;
      this.FillCosts(this.UpgradeDefinition.Costs);
    }
    else
    {
      Prerequisite[] prerequisites = this.UpgradeDefinition.Prerequisites;
      if (prerequisites == null)
        return;
      for (int index = 0; index < prerequisites.Length; ++index)
      {
        TechnologyPrerequisite prerequisite = prerequisites[index] as TechnologyPrerequisite;
        if (prerequisite != null)
        {
          this.TechnologyGroup.Visible = true;
          this.FillTechnologyPrerequisite((StaticString) prerequisite.PrerequisiteContent);
          break;
        }
      }
    }
  }

  private void RefreshTooltip()
  {
    if (!((UnityEngine.Object) this.AgeTransform.AgeTooltip != (UnityEngine.Object) null))
      return;
    AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
    // An enabled node needs no explanation. A disabled one says a prior upgrade is missing if its
    // troop type is unlocked, and otherwise that the troop type itself is locked.
    if (this.AgeTransform.Enable)
    {
      ageTooltip.Content = string.Empty;
    }
    else
    {
      if (Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>().HasUnlockedTroopType(this.TroopType, null))
        ageTooltip.Content = Gui.Localize((string) GroundTroopUpgrade.MissingUpgradePrereq);
      else
        ageTooltip.Content = Gui.Localize((string) GroundTroopUpgrade.LockedTroopTypePrereq);
    }
  }

  private void FillCosts(ICost[] costs)
  {
    // The table is rebuilt only when the count differs. The count is read from CostTable's
    // children, where the items are reserved.
    if (costs.Length != this.CostTable.Children.Count)
    {
      this.CostTable.DestroyAllChildren();
      this.CostTable.ReserveChildren(costs.Length, this.ResourceItemPrefab.transform, "Item");
    }
    this.CostTable.RefreshChildrenArray<ICost>(costs, new AgeTransform.RefreshTableItem<ICost>(this.RefreshCostItem));
  }

  private void RefreshCostItem(AgeTransform item, ICost cost, int index)
  {
    ResourceItem resourceItem = ((Component) item).GetComponent<ResourceItem>();
    if (!((UnityEngine.Object) resourceItem != (UnityEngine.Object) null))
      return;
    // Registers the empire as the stock location so the cost value is evaluated for it; the
    // context is cleared after binding so the next item starts empty.
    GroundTroopUpgrade.interpreterContext.Register((StaticString) "StockLocation", (object) Gui.PlayerEmpire.SimulationObject);
    GuiLocatedResource resource = new GuiLocatedResource(cost.ResourceName, Gui.PlayerEmpire.SimulationObject, Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>());
    resourceItem.Bind(resource, cost.GetValue(GroundTroopUpgrade.interpreterContext), false, true);
    GroundTroopUpgrade.interpreterContext.Clear();
  }

  /// <summary>
  /// Shows the first technology that grants the descriptor and whose prerequisites the player
  /// empire meets, checked with ConstructionFlags.Discard. If none qualifies, an error is logged
  /// and the label is left unchanged.
  /// </summary>
  private void FillTechnologyPrerequisite(StaticString descriptorName)
  {
    GuiTechnology2 grantingTechnology = (GuiTechnology2) null;
    List<StaticString> technologyNamesByDescriptor = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(descriptorName);
    for (int index = 0; index < technologyNamesByDescriptor.Count; ++index)
    {
      GuiTechnology2 guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(technologyNamesByDescriptor[index], false);
      if (guiTechnology != null && PrerequisiteHelper.CheckPrerequisites((SimulationObject) Gui.PlayerEmpire, (IPrerequisiteProvider) guiTechnology.TechnologyDefinition, ConstructionFlags.Discard))
      {
        grantingTechnology = guiTechnology;
        break;
      }
    }
    if (grantingTechnology != null)
    {
      GuiElement guiElement = Gui.GetGuiElement(grantingTechnology.Name);
      Gui.AssertNotNull((object) guiElement);
      this.TechnologyName.Text = Gui.Localize(guiElement.Title);
      this.TechnologyGroup.AgeTooltip.Target = (object) grantingTechnology;
      this.TechnologyGroup.AgeTooltip.Context = (object) Gui.PlayerEmpire;
    }
    else
      Gui.LogError("No technology found for descriptor {0}", new object[1]{ (object) descriptorName });
  }

  private void FillEffects()
  {
    // Unbinding first drops any previous upgrade's data before binding the new one.
    this.Effects.Unbind();
    this.Effects.Bind((string) this.UpgradeName, (object) this.UpgradeDefinition, (object) Gui.PlayerEmpire);
  }

  private void OnToggledCb(GameObject obj = null)
  {
    // The modifiers get the inverse of the toggle, the same argument Reset passes for an
    // unselected node.
    this.HeaderBackgroundModifier.StartModifiers(!this.Toggle.State);
    if (this.UpgradeSelectionChanged != null)
      this.UpgradeSelectionChanged(this.UpgradeName, this.Toggle.State);
    // One sound plays for selecting and another for deselecting.
    if (this.Toggle.State)
      Gui.PlaySound(2730977701U);
    else
      Gui.PlaySound(3379045860U);
  }

  /// <summary>
  /// Order matters: GroundTroopUpgradeLink treats any state greater than Locked as reachable.
  /// </summary>
  public enum State
  {
    Locked,
    Available,
    TmpUnlocked,
    Unlocked,
  }
}
