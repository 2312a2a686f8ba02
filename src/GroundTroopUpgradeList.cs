/*
 * Builds the upgrade row for one troop type. BindEmpire reads the upgrades from
 * DepartmentOfDefense by consecutive index starting at 1 until a lookup fails. It recreates the
 * item and link children only when the count differs, then binds each item to its definition and
 * refreshes every link. Selection events from the items are forwarded as UpgradeSelectionChanged.
 * RefreshUpgrades and Reset do nothing until a first BindEmpire has created items.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroundTroopUpgradeList : GroundTroopParametrer
{
  private List<ManpowerUpgradeDefinition> upgradesCache = new List<ManpowerUpgradeDefinition>();
  public GameObject GroundTroopUpgradePrefab;
  public AgeTransform UpgradeGroup;
  public GameObject LinkPrefab;
  public AgeTransform LinkGroup;
  private GroundTroopUpgrade[] upgradeItems;
  private GroundTroopUpgradeLink[] upgradeLinks;

  public event Action<StaticString, bool> UpgradeSelectionChanged;

  public void BindEmpire(Empire empire)
  {
    this.upgradesCache.Clear();
    DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
    ManpowerUpgradeDefinition result1 = (ManpowerUpgradeDefinition) null;
    // Indexes start at 1 and stop at the first missing index, so a gap ends the list.
    for (int index = 1; agency.TryGetManpowerUpgrade(this.TroopType, index, out result1); ++index)
      this.upgradesCache.Add(result1);
    // Items are kept when the count is unchanged. Otherwise links are unbound before being
    // destroyed, so they drop their handlers on the old items.
    if (this.upgradeItems == null || this.upgradesCache.Count != this.upgradeItems.Length)
    {
      if (this.upgradeLinks != null)
      {
        for (int index = 0; index < this.upgradeLinks.Length; ++index)
          this.upgradeLinks[index].Unbind();
      }
      this.UpgradeGroup.DestroyAllChildren();
      this.UpgradeGroup.ReserveChildren(this.upgradesCache.Count, this.GroundTroopUpgradePrefab.transform, "Item");
      this.upgradeItems = this.GetComponentsInChildren<GroundTroopUpgrade>();
      this.UpgradeGroup.ArrangeChildren(false);
      this.LinkGroup.DestroyAllChildren();
      // Each pair of neighbouring items needs one link; link i joins item i to item i + 1.
      this.LinkGroup.ReserveChildren(this.upgradesCache.Count - 1, this.LinkPrefab.transform, "Item");
      this.upgradeLinks = this.LinkGroup.GetComponentsInChildren<GroundTroopUpgradeLink>();
      for (int index = 0; index < this.upgradeItems.Length; ++index)
      {
        GroundTroopUpgrade groundTroopUpgrade = this.upgradeItems[index];
        // Subscription happens only when items are recreated, so each item forwards its events
        // exactly once.
        groundTroopUpgrade.UpgradeSelectionChanged += new Action<StaticString, bool>(this.Upgrade_OnToggledCb);
        if (index < this.upgradeItems.Length - 1)
          this.upgradeLinks[index].Bind(this.upgradeItems[index], this.upgradeItems[index + 1]);
      }
    }
    for (int index = 0; index < this.upgradeItems.Length; ++index)
      this.upgradeItems[index].Bind(this.TroopType, this.upgradesCache[index]);
    for (int index = 0; index < this.upgradeLinks.Length; ++index)
      this.upgradeLinks[index].Refresh();
    // The cache is only a scratch buffer; the items keep their bound definitions.
    this.upgradesCache.Clear();
  }

  public void RefreshUpgrades(HashSet<StaticString> upgrades = null)
  {
    if (this.upgradeItems == null)
      return;
    for (int index = 0; index < this.upgradeItems.Length; ++index)
      this.upgradeItems[index].RefreshState(upgrades);
  }

  public void Reset()
  {
    if (this.upgradeItems == null)
      return;
    for (int index = 0; index < this.upgradeItems.Length; ++index)
      this.upgradeItems[index].Reset();
  }

  private void Upgrade_OnToggledCb(StaticString upgradeName, bool picked)
  {
    if (this.UpgradeSelectionChanged == null)
      return;
    this.UpgradeSelectionChanged(upgradeName, picked);
  }
}
