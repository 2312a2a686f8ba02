/*
 * Header variant that replaces the text label with a population icon when the column name matches
 * a population definition, and binds a population tooltip to the player empire. Other columns keep
 * the text label, with a tooltip anchored to the header.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class GuiTableHeaderPopulation : GuiTableHeader
{
    #region Fields

    public AgePrimitiveImage HeaderIcon;
    public AgeTransform Corners;
    #endregion

    #region Refresh methods

    public override void Refresh(TableGuiElement.ColumnInfo columnInfo, TableGuiElement tableGuiElement, GuiTable guiTable, int order)
    {
        // Releases the previous tooltip data before base.Refresh writes new content.
        this.Tooltip.ReleaseData();
        base.Refresh(columnInfo, tableGuiElement, guiTable, order);

        IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
        PopulationDefinition populationDefinition;
        if (database.TryGetValue(this.PropertyName, out populationDefinition))
        {
            GuiPopulationDefinition guiPop = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(populationDefinition.Name);
            this.HeaderIcon.Visible = true;
            this.Label.Visible = false;
            this.HeaderIcon.Image = guiPop.GetImage(Gui.ImageSize.Medium);
            this.Tooltip.Class = guiPop.TooltipClass;
            this.Tooltip.Content = guiPop.Title;
            this.Tooltip.Target = guiPop;
            this.Tooltip.Context = Gui.PlayerEmpire;
            this.Tooltip.Anchor = null;
            this.Tooltip.AnchorMode = AgeTooltipAnchorMode.AnchorToMouseIfAvailable;

            if (this.Corners != null)
            {
                // The corners are shown only for super populations.
                this.Corners.Visible = guiPop.Definition.IsSuperPopulation;
            }
        }
        else
        {
            this.HeaderIcon.Visible = false;
            this.Label.Visible = true;
            // Resets the tooltip fields the population branch sets, so a reused header keeps no
            // population tooltip.
            this.Tooltip.Class = string.Empty;
            this.Tooltip.Anchor = base.AgeTransform;
            this.Tooltip.AnchorMode = AgeTooltipAnchorMode.AnchorToLeftTopIfAvailable;
        }
    }
    #endregion
}
