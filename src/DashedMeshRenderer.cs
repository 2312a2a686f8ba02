using UnityEngine;

/// <summary>
/// Renders a dashed mesh outline; its glow color is set through its material property block.
/// </summary>
public class DashedMeshRenderer : MonoBehaviour
{
	public static readonly int GlowColorMaterialPropertyId = Shader.PropertyToID("_GlowColor");

	private readonly MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();

	public MaterialPropertyBlock MaterialPropertyBlock
	{
		get
		{
			return this.materialPropertyBlock;
		}
	}
}
