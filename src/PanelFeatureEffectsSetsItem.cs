/*
 * Fills one row of an effect-sets table with a set's title and its effect lines. Bind parses the
 * set's effects, optionally filters them and hides the row when none remain. Otherwise it lays out
 * the title, places the lines below it and sizes the row. The row is made visible at the end, so a
 * row hidden earlier can reappear.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;
using System.Collections.Generic;
using Cyrotor;

public class PanelFeatureEffectsSetsItem : GuiBehaviour
{
    public AgePrimitiveLabel TitleLabel;

    public GuiEffectMapper EffectMapper;

    /// <summary>
    /// When false, inspected-property filtering is skipped; this item never filters through itself
    /// the way the panels do.
    /// </summary>
    public bool FilterOutEffects = true;

    public void Bind(DescriptorEffectSet effectProvider)
    {
        if (effectProvider == null)
        {
            // A null set leaves the row as it was, neither hidden nor refreshed.
            return;
        }
        List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
        simulationEffectParser.ParseDescriptorEffectProvider(effectProvider, ref list, null, true, false);
        if (this.FilterOutEffects)
        {
            PropertyFilteringHelpers.FilterOutEffectDescriptions(Gui.InspectedPropertyFilterProvider, list);
        }
        if(list.Count == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        this.TitleLabel.Text = (string)effectProvider.Title;
        // Extents are recomputed right after the text changes, so the Y and Height read on the
        // next line belong to the new title.
        this.TitleLabel.AgeTransform.ComputeExtents(0f, 0f);
        this.EffectMapper.EffectLinesTable.PixelMarginTop = this.TitleLabel.AgeTransform.Y + this.TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
        this.EffectMapper.LoadEffects(list, true, false, true);
        // A plain row is sized to the lines' top margin plus their height; a row that is itself a
        // table arranges its children instead.
        if (!this.AgeTransform.IsTable)
        {
            this.AgeTransform.Height = this.EffectMapper.EffectLinesTable.PixelMarginTop + this.EffectMapper.EffectLinesTable.Height;
        }
        else
        {
            this.AgeTransform.ArrangeChildren(false);
        }
        this.AgeTransform.Visible = true;
    }
}
