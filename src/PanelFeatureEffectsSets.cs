/*
 * Displays groups of effects, one table row for each set the target provides in the chosen
 * EffectSet category. Bind fetches the sets, reserves rows from SetPrefab and binds each row
 * through BindSets to a PanelFeatureEffectsSetsItem. It then arranges the table and sizes the
 * panel to the table plus its margins. Rows can hide themselves while binding, so the visible rows
 * are counted only afterwards.
 */
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureEffectsSets : GuiPanelFeature
{
    public Transform SetPrefab;

    public AgePrimitiveLabel TitleLabel;

    public AgeTransform SetsTable;

    /// <summary>
    /// Passed to GetDescriptorSet to choose which category of sets this panel instance shows.
    /// </summary>
    public PanelFeatureEffectsSets.EffectSet SelectedEffectSet;

    public enum EffectSet
    {
        SkillCurrentLevel,
        SkillNextLevel,
        Hero,
        Planet,
        HonorAction,
        HackingProgram
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }
        IDescriptorEffectSetProvider descriptorEffectSetProvider = this.target as IDescriptorEffectSetProvider;
        if (descriptorEffectSetProvider == null)
        {
            FailAndHide("Target '{0}' is not a IDescriptorEffectProvider.", new object[]
            {
                this.target
            });
            return;
        }
        List<DescriptorEffectSet> descriptorSet = descriptorEffectSetProvider.GetDescriptorSet(this.SelectedEffectSet);
        // A null or empty set list hides the panel without reporting a failure.
        if (descriptorSet == null || descriptorSet.Count == 0)
        {
            base.GetComponent<AgeTransform>().Visible = false;
            return;
        }
        // Set back to true so that a panel hidden by an earlier Bind reappears once it has sets.
        base.GetComponent<AgeTransform>().Visible = true;
        this.SetsTable.StrictVisibility = true;
        this.SetsTable.PixelMarginTop = this.TitleLabel.AgeTransform.Y + this.TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
        // Rows are reserved for descriptorSet.Count before RefreshChildrenArray hands each set and
        // its row to BindSets.
        this.SetsTable.ReserveChildren(descriptorSet.Count, this.SetPrefab, "PlanetEffectSet");
        this.SetsTable.RefreshChildrenArray<DescriptorEffectSet>(descriptorSet.ToArray(), new AgeTransform.RefreshTableItem<DescriptorEffectSet>(this.BindSets));
        this.SetsTable.ArrangeChildren(false);
        // A row hides itself in PanelFeatureEffectsSetsItem.Bind when its effects filter to
        // nothing, so the panel is hidden when no row stays visible.
        if (this.SetsTable.GetVisibleChildrenCount() == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        // The height is the top margin plus the table height plus the bottom margin, e.g. 27 + 120
        // + 5 = 152, then raised to minimumHeight if it is smaller.
        base.AgeTransform.Height = this.SetsTable.PixelMarginTop + this.SetsTable.Height + this.SetsTable.PixelMarginBottom;
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
    }

    /// <summary>
    /// A row without a PanelFeatureEffectsSetsItem component is left unbound.
    /// </summary>
    private void BindSets(AgeTransform tableItem, DescriptorEffectSet effectProvider, int index)
    {
        PanelFeatureEffectsSetsItem component = tableItem.GetComponent<PanelFeatureEffectsSetsItem>();
        if (component != null)
        {
            component.Bind(effectProvider);
        }
    }
}
