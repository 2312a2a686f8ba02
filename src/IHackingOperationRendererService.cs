/*
 * A graphics service for hacking operations. It draws and clears a path preview, and sets,
 * toggles, checks and highlights operations by GameEntityGUID, with OperationVisibilityChanged as
 * its event.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System;

public interface IHackingOperationRendererService : IGraphicsService, IService
{
	event EventHandler OperationVisibilityChanged;

	void RenderPreview(NodePosition[] path, GalaxyPosition target = default(GalaxyPosition), bool freeMoveValid = false);
	void ClearPreview();

	void SetOperationVisible(GameEntityGUID operationGUID, bool visible);
	void ToggleOperationVisibility(GameEntityGUID operationGUID);
	bool CheckOperationVisibility(GameEntityGUID operationGUID);

	void SetOperationHighlighted(GameEntityGUID operationGUID);
}
