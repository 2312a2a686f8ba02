/*
 * Shows one row of damaged ships for an empire: an optional empire icon with a localized tooltip,
 * and a table with one DestroyedShipInfoItem per ship. Refresh sizes the row to the taller of the
 * ship table and the icon.
 */
#pragma warning disable 1591

using System.Collections.ObjectModel;
using UnityEngine;

public class DamagedShipLineItem : GuiBehaviour
{
    public AgePrimitiveImage EmpireIcon;
    public Transform DamagedShipInfoItemPrefab;
    public AgeTransform ShipsTable;

    public void Refresh(ReadOnlyCollection<DestroyedShipInfo> shipInfos, int empireIndex, bool showEmpireIcon)
    {
        // A null or empty collection hides the row and skips the table. Visible is not set back to
        // true on other calls.
        if (shipInfos == null || shipInfos.Count == 0)
        {
            AgeTransform.Visible = false;
            return;
        }

        EmpireIcon.Visible = showEmpireIcon;
        if (EmpireIcon.Visible)
        {
            GuiEmpire empire = Gui.GuiWrapperProviderService.GetGuiEmpire(empireIndex);
            EmpireIcon.Image = empire.GetImage(Gui.ImageSize.Medium);
            EmpireIcon.TintColor = empire.Color;
            // The tooltip names the empire's leader, and Gui.PlayerEmpire is passed so the
            // player's own empire can get the "%EmpireYouTitle" wording.
            EmpireIcon.AgeTransform.AgeTooltip.Content = Gui.Localize("%NotificationIonWaveReportEmpireDamagedShipsDescription", empire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"));
        }

        AgeTransform.ArrangeChildren(false);

        ShipsTable.ReserveChildren(shipInfos.Count, DamagedShipInfoItemPrefab, "IonWaveDamagedShipInfo");
        ShipsTable.RefreshChildrenIList(shipInfos, RefreshShipItem);
        ShipsTable.ArrangeChildren(false);
        // Taking the larger height keeps the icon from being clipped when only one ship line is
        // listed.
        AgeTransform.Height = Mathf.Max(ShipsTable.Height, EmpireIcon.AgeTransform.Height);

    }


    private void RefreshShipItem(AgeTransform tableItem, DestroyedShipInfo shipInfo, int index)
    {
        DestroyedShipInfoItem component = tableItem.GetComponent<DestroyedShipInfoItem>();
        if (component != null)
        {
            component.Refresh(shipInfo);
        }
    }

}

#pragma warning restore 1591
