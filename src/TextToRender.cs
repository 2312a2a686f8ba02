using UnityEngine;

/// <summary>
/// A text drawn in the world by the text renderer; kept by the caller to remove it later. A text
/// with a duration removes itself once the duration has passed.
/// </summary>
public class TextToRender
{
	public TextToRender(string text, Vector3 position, float size, Vector4 customData, int materialId, float duration = 0f)
	{
		this.Text = text;
		this.Position = position;
		this.Size = size;
		this.CustomData = customData;
		this.MaterialId = materialId;
		this.Duration = duration;
	}

	public string Text { get; set; }

	public Vector3 Position { get; set; }

	public float Size { get; set; }

	public Vector4 CustomData { get; set; }

	public int MaterialId { get; private set; }

	/// <summary>
	/// Zero or less: the text stays until removed.
	/// </summary>
	public float Duration { get; private set; }
}
