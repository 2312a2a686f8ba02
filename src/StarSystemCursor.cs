/*
 * Galaxy cursor that picks only on the star system management layer named by LayerName, with
 * TraverseAll enabled.
 */
using Cyrotor;
using UnityEngine;

public class StarSystemCursor : GalaxyCursor
{
    public static StaticString LayerName = (StaticString)"StarSystemManagementCursorTarget";

    public StarSystemCursor()
    {
        this.LayerMask = (1 << LayerMask.NameToLayer(StarSystemCursor.LayerName));
        this.TraverseAll = true;
    }
}
