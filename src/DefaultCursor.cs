/*
 * Builds a cursor whose layer mask holds only the layer named by LayerName, with TraverseAll
 * enabled.
 */
using Cyrotor;
using UnityEngine;

public class DefaultCursor : Cyrotor.Unity.View.Cursor
{
    public static StaticString LayerName = (StaticString)"CursorTarget";

    public DefaultCursor()
    {
        this.LayerMask = (1 << LayerMask.NameToLayer(DefaultCursor.LayerName));
        this.TraverseAll = true;
    }
}
