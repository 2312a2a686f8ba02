// Stand-in for the framework's GUI manager: a single instance keeping cursor, focus and dynamic textures in memory.
using System.Collections.Generic;
using UnityEngine;

public class AgeManager
{
	private static AgeManager instance;

	private readonly Dictionary<string, Texture2D> dynamicTextures = new Dictionary<string, Texture2D>();

	public static bool AutoInit { get; set; }

	public static AgeManager Instance
	{
		get
		{
			if (AgeManager.instance == null)
			{
				AgeManager.instance = new AgeManager();
			}

			return AgeManager.instance;
		}
	}

	public AgeCursor AgeCursor { get; } = new AgeCursor();

	public Vector2 Cursor
	{
		get
		{
			return this.AgeCursor.ScreenPoint;
		}
	}

	public AgeTransform OverrolledTransform { get; set; }

	public AgeControl FocusedControl { get; set; }

	public AgeControl ActiveControl { get; set; }

	public bool MouseCovered { get; set; }

	public void RegisterDynamicTexture(string path, Texture2D texture)
	{
		this.dynamicTextures[path] = texture;
	}

	public Texture2D FindDynamicTexture(string path, bool checkUnknownTextureName = true, bool asynchronous = false)
	{
		Texture2D texture;
		if (path != null && this.dynamicTextures.TryGetValue(path, out texture))
		{
			return texture;
		}

		return null;
	}
}
