/*
 * Graphics service that places text in the world as handles. AddText and the timed
 * AddAutoSuicideText each return a TextToRender, which RemoveText later takes back.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public interface ITextRendererService : IGraphicsService, IService
{
	TextToRender AddText(string text, Vector3 position, float size, Vector4 customData, int materialId);

	TextToRender AddAutoSuicideText(string text, Vector3 position, float size, float duration, Vector4 customData, int materialId);

	void RemoveText(TextToRender text);
}
