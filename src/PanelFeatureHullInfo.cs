/*
 * Builds a hull tooltip from child groups instantiated from GroupPrefab. The first group has no
 * header and lists role, size, command points and, when above 1, the slot multiplier. A titled
 * weapon availability group follows. The groups are created during Bind and destroyed by Unbind.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHullInfo : GuiPanelFeature
{
    private static readonly StaticString WeaponAvailability = new StaticString("HullInfoWeaponAvailabilityCategory");

    private static readonly StaticString ShipRoleName = new StaticString("HullInfoShipRole");

    private static readonly StaticString ShipSizeName = new StaticString("HullInfoShipSize");

    private static readonly StaticString HullCommandPointsName = new StaticString("HullInfoHullCommandPoints");

    private static readonly StaticString SlotMultiplierName = new StaticString("HullInfoSlotMultiplier");

    public GameObject GroupPrefab;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null", new object[0]);
        }
        else
        {
            IHullInfoProvider hullInfoProvider = target as IHullInfoProvider;
            if (hullInfoProvider == null)
            {
                this.FailAndHide("Target is not a IHullInfoProvider", new object[0]);
            }
            else
            {
                this.BuildTooltip(hullInfoProvider);
                // Children are arranged only after BuildTooltip has added every group and row.
                base.AgeTransform.ArrangeChildren(true);
            }
        }
    }

    public override void Unbind()
    {
        // The groups created by BuildTooltip are destroyed before the base unbind.
        base.AgeTransform.DestroyAllChildren();
        base.Unbind();
    }

    private void BuildTooltip(IHullInfoProvider hull)
    {
        PanelFeatureHullInfoGroup panelFeatureHullInfoGroup = this.CreateGroup(null);
        panelFeatureHullInfoGroup.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.ShipRoleName), Gui.GetGuiElement(hull.Role));
        panelFeatureHullInfoGroup.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.ShipSizeName), Gui.GetGuiElement(hull.Size));
        panelFeatureHullInfoGroup.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.HullCommandPointsName), hull.CommandPoints.ToString());
        float slotMultiplier = hull.SlotMultiplier;
        // The slot multiplier row appears only above 1. For example, 1.5 adds a row reading "1.5",
        // while 1 adds nothing.
        if (slotMultiplier > 1f)
        {
            panelFeatureHullInfoGroup.AddItem(Gui.GetGuiElement(PanelFeatureHullInfo.SlotMultiplierName), slotMultiplier.ToString());
        }
        PanelFeatureHullInfoGroup panelFeatureHullInfoGroup2 = this.CreateGroup(PanelFeatureHullInfo.WeaponAvailability);
        // The flag stays true when AvailableWeapons is empty. The weapon group is still created,
        // but it is hidden along with its header.
        bool noWeaponAvailable = true;
        foreach (StaticString weaponRequirement in hull.AvailableWeapons)
        {
            panelFeatureHullInfoGroup2.AddWeaponAvailability(Gui.GetGuiElement(weaponRequirement));
            noWeaponAvailable = false;
        }
        if (noWeaponAvailable)
        {
            panelFeatureHullInfoGroup2.AgeTransform.Visible = false;
        }
    }

    private PanelFeatureHullInfoGroup CreateGroup(StaticString groupName = null)
    {
        // Each group is a new child named "Child", built from the group prefab, which must carry a
        // PanelFeatureHullInfoGroup.
        AgeTransform ageTransform = base.AgeTransform.InstantiateChild(this.GroupPrefab, "Child");
        PanelFeatureHullInfoGroup component = ageTransform.GetComponent<PanelFeatureHullInfoGroup>();
        Game.AssertNotNull(component);
        // A null name binds the group with no element, which hides its header.
        if (null != groupName)
        {
            global::Cyrotor.Unity.Gui.GuiElement guiElement = Gui.GetGuiElement(groupName);
            component.Bind(guiElement);
        }
        else
        {
            component.Bind(null);
        }
        return component;
    }
}
