/*
 * Sets up a cursor limited to the EncounterCursorTarget layer, with TraverseAll enabled.
 */
using Cyrotor.Unity.View;
using UnityEngine;

public class EncounterCursor : Cyrotor.Unity.View.Cursor
{
	public EncounterCursor()
	{
		base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer((string)EncounterCursor.LayerName);
		base.TraverseAll = true;
	}

	public static Cyrotor.StaticString LayerName = new Cyrotor.StaticString("EncounterCursorTarget");
}
