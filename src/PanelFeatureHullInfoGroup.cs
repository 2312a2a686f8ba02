/*
 * Shows one section of the hull tooltip: an optional header bound from a GUI element, and rows
 * added to ItemsTable. Each Add method instantiates a new child from one of three prefabs and
 * binds it. Nothing here removes rows; the hull info panel destroys its children, groups included,
 * on Unbind.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHullInfoGroup : GuiBehaviour
{
    public AgeTransform HeaderGroup;

    public ImagedLabel HeaderDesc;

    public GameObject ItemPrefab;

    public GameObject WeaponAvailablePrefab;

    public GameObject HullBonusPrefab;

    public AgeTransform ItemsTable;

    /// <summary>
    /// A null element hides the header group; otherwise the header label is bound and shown.
    /// </summary>
    public void Bind(global::Cyrotor.Unity.Gui.GuiElement guiElmt = null)
    {
        if (guiElmt != null)
        {
            this.HeaderDesc.Bind(guiElmt);
            this.HeaderGroup.Visible = true;
        }
        else
        {
            this.HeaderGroup.Visible = false;
        }
    }

    public void AddItem(global::Cyrotor.Unity.Gui.GuiElement desc, global::Cyrotor.Unity.Gui.GuiElement variable)
    {
        PanelFeatureHullInfoItem panelFeatureHullInfoItem = this.CreateItem<PanelFeatureHullInfoItem>(this.ItemPrefab, "Infos");
        panelFeatureHullInfoItem.Description.Bind(desc);
        panelFeatureHullInfoItem.Variable.Bind(variable);
    }

    /// <summary>
    /// Binds the value from a plain string, for values with no GUI element, such as the command
    /// point count.
    /// </summary>
    public void AddItem(global::Cyrotor.Unity.Gui.GuiElement desc, string variable)
    {
        PanelFeatureHullInfoItem panelFeatureHullInfoItem = this.CreateItem<PanelFeatureHullInfoItem>(this.ItemPrefab, "Infos");
        panelFeatureHullInfoItem.Description.Bind(desc);
        panelFeatureHullInfoItem.Variable.Bind(variable);
    }

    public void AddWeaponAvailability(global::Cyrotor.Unity.Gui.GuiElement weaponElmt)
    {
        ImagedLabel imagedLabel = this.CreateItem<ImagedLabel>(this.WeaponAvailablePrefab, "WeaponAvailability");
        imagedLabel.Bind(weaponElmt);
    }

    /// <summary>
    /// Bonus rows are created as "HullBonuses" children holding plain text.
    /// </summary>
    public void AddBonus(string bonus)
    {
        AgePrimitiveLabel agePrimitiveLabel = this.CreateItem<AgePrimitiveLabel>(this.HullBonusPrefab, "HullBonuses");
        agePrimitiveLabel.Text = bonus;
    }

    /// <summary>
    /// Instantiates the prefab under ItemsTable with the given name and returns its component of
    /// type T. The prefab must carry that component, which is asserted.
    /// </summary>
    private T CreateItem<T>(GameObject prefab, string name)
    {
        AgeTransform ageTransform = this.ItemsTable.InstantiateChild(prefab, name);
        T component = ageTransform.GetComponent<T>();
        Game.AssertNotNull(component);
        return component;
    }
}
