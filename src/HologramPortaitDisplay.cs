// The game's hologram portrait of an empire leader; it keeps the bound model and the materials set on it.
using UnityEngine;

public class HologramPortaitDisplay : AnimatedPortraitDisplay
{
	public Material Material { get; private set; }

	public string ReflectionMaterialPath { get; private set; }

	public void ReplaceMaterial(Material material)
	{
		this.Material = material;
	}

	public void ReplaceReflectionMaterialPath(string reflectionMaterialPath)
	{
		this.ReflectionMaterialPath = reflectionMaterialPath;
	}

	public void Refresh()
	{
		this.Portrait = this.IsBinded ? new AnimatedPortrait(this.Model) : null;
	}
}
