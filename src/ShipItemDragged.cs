/*
 * Keeps a dragged ship item under the cursor: run as a Unity coroutine, the loop moves the item to
 * the cursor each frame and ends once the item is hidden.
 */
using System.Collections;
using UnityEngine;

public class ShipItemDragged : ShipItem
{
    public IEnumerator RepositionAtEveryFrameWhileVisible()
    {
        while (this.AgeTransform.Visible)
        {
            this.Reposition();
            yield return null;
        }
    }

    private void Reposition()
    {
        Vector3 mousePosition = AgeManager.Instance.Cursor;

        this.AgeTransform.X = mousePosition.x;
        this.AgeTransform.Y = mousePosition.y;
    }
}
