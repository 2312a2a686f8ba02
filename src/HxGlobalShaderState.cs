using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The global shader values set by the game, kept by property id. Nothing here draws, so the
/// global floats and vectors read back as zero.
/// </summary>
public static class HxGlobalShaderState
{
	private static readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

	public static int PropertyToId(string propertyName)
	{
		return Shader.PropertyToID(propertyName);
	}

	public static void SetGlobalTexture(int propertyId, Texture texture)
	{
		HxGlobalShaderState.Textures[propertyId] = texture;
	}

	public static void ResetGlobalTexture(int propertyId)
	{
		HxGlobalShaderState.Textures.Remove(propertyId);
	}

	public static float GetGlobalFloat(int propertyId, bool immediate)
	{
		return 0f;
	}

	public static Vector4 GetGlobalVector(int propertyId, bool immediate)
	{
		return Vector4.zero;
	}
}
