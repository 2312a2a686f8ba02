/*
 * Base galaxy view cursor that gives derived cursors the left button for selection, the cursor
 * service, and lookups returning the first hovered target of a given type or the first one
 * carrying a GalaxyNode.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

/// <summary>
/// Default cursor of the galaxy view; the specialised galaxy cursors derive from it.
/// </summary>
public class GalaxyCursor : Cyrotor.Unity.View.Cursor
{
	public const string ScanLayerName = "Scan";

	protected MouseButton SelectionButton
	{
		get
		{
			return MouseButton.Left;
		}
	}

	protected ICursorService CursorService
	{
		get
		{
			return Services.GetService<ICursorService>();
		}
	}

	protected T GetFirstHoveredCursorTarget<T>(CursorTarget[] cursorTargets) where T : CursorTarget
	{
		if (cursorTargets == null)
		{
			return null;
		}

		for (int index = 0; index < cursorTargets.Length; index++)
		{
			// Targets are checked in array order, so the first match wins; a null array or no
			// match yields null.
			T cursorTarget = cursorTargets[index] as T;
			if (cursorTarget != null)
			{
				return cursorTarget;
			}
		}

		return null;
	}

	protected GalaxyNode GetFirstHoveredGalaxyNode(CursorTarget[] cursorTargets)
	{
		if (cursorTargets == null)
		{
			return null;
		}

		for (int index = 0; index < cursorTargets.Length; index++)
		{
			// Null entries are skipped rather than dereferenced.
			GalaxyNode galaxyNode = cursorTargets[index] != null ? cursorTargets[index].GetComponent<GalaxyNode>() : null;
			if (galaxyNode != null)
			{
				return galaxyNode;
			}
		}

		return null;
	}
}
