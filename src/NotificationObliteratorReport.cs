/*
 * Damage report specialised for obliterator strikes, choosing its description key from the kind of
 * defence the target had.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class NotificationObliteratorReport : NotificationDamageReport
{
    public NotificationObliteratorReport()
    {
    }

    public ObliteratorReport ObliteratorReport
    {
        get
        {
            return Report as ObliteratorReport;
        }
    }

    public override string GetDescription()
    {
        string key = guiElement.Description;
        // The key suffix follows the defence: Shield appends Defended, SuperShield appends
        // SuperDefended, and any other value keeps the plain key; e.g. base key K with SuperShield
        // becomes KSuperDefended.
        switch (ObliteratorReport.Defense)
        {
            case ObliterationDefense.Shield:
                key = guiElement.Description + "Defended";
                break;
            case ObliterationDefense.SuperShield:
                key = guiElement.Description + "SuperDefended";
                break;
        }
        return Gui.Localize(key, new object[]
        {
            GameNode.LocalizedName
        });
    }
}
