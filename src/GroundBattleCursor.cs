/*
 * Cursor that hit-tests only the GroundBattleCursorTarget layer, built as a one-bit mask, with
 * TraverseAll set.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;

public class GroundBattleCursor : Cursor
{
	public static StaticString LayerName = new StaticString("GroundBattleCursorTarget");

	public GroundBattleCursor()
	{
		base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(LayerName);
		base.TraverseAll = true;
	}
}
