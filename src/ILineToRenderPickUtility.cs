using Cyrotor.Unity.View;

/// <summary>
/// The owner of a rendered line, asked what a pick on the line targets.
/// </summary>
public interface ILineToRenderPickUtility
{
	CursorTarget GetCursorTarget(float lastHighlightLerpFactor);

	bool ValidatePick(LineToRender lineToRender, float distanceOfPick, float lineLength, NodePosition originPosition, NodePosition destinationPosition);
}
