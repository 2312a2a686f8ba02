/*
 * Presents a list of garrisons as one GUI fleet group. The empire shown comes from the first
 * garrison: its real empire when the player owns it, its displayed empire otherwise. CategoryTitle
 * and Title both depend on that empire. Title picks a localized count string by ownership and, for
 * other empires, by the player's diplomatic relation with that empire. A count above one takes the
 * plural key.
 */
using Cyrotor.Unity.Gui;
using System.Collections.Generic;

public class GuiFleetGroup : GuiWrapper, IGarrisonsListProvider
{
    public GuiFleetGroup(List<Garrison> garrisons) : base("GuiFleetGroup")
    {
        // The list is held as given, so later changes to it show up in every property.
        Garrisons = garrisons;
    }

    public List<Garrison> Garrisons { get; private set; }

    /// <summary>
    /// Null for a null or empty list, which makes CategoryTitle empty.
    /// </summary>
    public Empire Empire
    {
        get
        {
            if (Garrisons != null && Garrisons.Count > 0)
            {
                // Only the first garrison is looked at, on the assumption that the group shares
                // one empire.
                if (Garrisons[0].Empire == Gui.PlayerEmpire)
                    return Garrisons[0].Empire;
                else
                    return Garrisons[0].DisplayedEmpire;
            }
            return null;
        }
    }

    public override string Category
    {
        get
        {
            return "CategoryFleetGroup";
        }
    }

    public override string CategoryTitle
    {
        get
        {
            if (this.Empire != null)
            {
                GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Empire);
                // base.CategoryTitle is used as a format string whose placeholder 0 gets the
                // leader-and-faction text for the first garrison's GUID.
                return string.Format(base.CategoryTitle, guiEmpire.GetLeaderAndFaction(this.Garrisons[0].GUID, Gui.PlayerEmpire, true, true));
            }
            return string.Empty;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "FleetGroup";
        }
    }

    public override string Title
    {
        get
        {
            // Player-owned groups get the player strings; e.g. one garrison uses the Single key
            // with "1", three use the Plural key with "3".
            if (this.Empire == Gui.PlayerEmpire)
            {
                if (Garrisons.Count > 1)
                {
                    return Gui.Localize("%PanelFeatureFleetCountPlayerPlural", Garrisons.Count.ToString());
                }
                else
                {
                    return Gui.Localize("%PanelFeatureFleetCountPlayerSingle", Garrisons.Count.ToString());
                }
            }
            else
            {
                // For other empires the string follows the player's diplomatic relation with that
                // empire.
                DepartmentOfForeignAffairs departmentOfForeignAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
                DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(this.Empire);
                // States are compared by numeric value: at or below cold war gives the enemy
                // strings.
                if (DiplomaticRelationState.GetDiplomaticRelationStateValue(diplomaticRelation.State.Name) <= DiplomaticRelationState.GetDiplomaticRelationStateValue(DiplomaticRelationState.Names.Major.ColdWar))
                {
                    if (Garrisons.Count > 1)
                    {
                        return Gui.Localize("%PanelFeatureFleetCountEnemyPlural", Garrisons.Count.ToString());
                    }
                    else
                    {
                        return Gui.Localize("%PanelFeatureFleetCountEnemySingle", Garrisons.Count.ToString());
                    }
                }
                else if (DiplomaticRelationState.GetDiplomaticRelationStateValue(diplomaticRelation.State.Name) <= DiplomaticRelationState.GetDiplomaticRelationStateValue(DiplomaticRelationState.Names.Major.Peace))
                {
                    if (Garrisons.Count > 1)
                    {
                        return Gui.Localize("%PanelFeatureFleetCountNeutralPlural", Garrisons.Count.ToString());
                    }
                    else
                    {
                        return Gui.Localize("%PanelFeatureFleetCountNeutralSingle", Garrisons.Count.ToString());
                    }
                }
                else
                {
                    // Anything above peace gives the allied strings.
                    if (Garrisons.Count > 1)
                    {
                        return Gui.Localize("%PanelFeatureFleetCountAlliedPlural", Garrisons.Count.ToString());
                    }
                    else
                    {
                        return Gui.Localize("%PanelFeatureFleetCountAlliedSingle", Garrisons.Count.ToString());
                    }
                }
            }
        }
    }
}
