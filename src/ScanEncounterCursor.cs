/*
 * Encounter cursor that picks only on EncounterCursor's layer, with TraverseAll enabled.
 */
using UnityEngine;

public class ScanEncounterCursor : EncounterCursor
{
    public ScanEncounterCursor()
    {
        this.LayerMask = (1 << LayerMask.NameToLayer(EncounterCursor.LayerName));
        this.TraverseAll = true;
    }
}
