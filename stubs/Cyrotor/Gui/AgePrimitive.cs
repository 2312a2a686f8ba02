// Stand-in for the framework's GUI: the base of drawn primitives keeps its colour and material; nothing is drawn.
using UnityEngine;

public class AgePrimitive : MonoBehaviour
{
	private AgeTransform ageTransform;

	public AgeTransform AgeTransform
	{
		get
		{
			if (this.ageTransform == null)
			{
				this.ageTransform = this.GetComponent<AgeTransform>();
			}

			return this.ageTransform;
		}
	}

	public Color TintColor { get; set; } = Color.white;

	public Material Material { get; set; }

	public bool Visible
	{
		get
		{
			return this.AgeTransform != null && this.AgeTransform.Visible;
		}
		set
		{
			if (this.AgeTransform != null)
			{
				this.AgeTransform.Visible = value;
			}
		}
	}

	public bool Enable
	{
		get
		{
			return this.AgeTransform != null && this.AgeTransform.Enable;
		}
		set
		{
			if (this.AgeTransform != null)
			{
				this.AgeTransform.Enable = value;
			}
		}
	}

	public AgeModifierSet AgeModifierSet
	{
		get
		{
			return this.GetComponent<AgeModifierSet>();
		}
	}

	/// <summary>
	/// The texture the primitive draws with; Invalid until one is loaded.
	/// </summary>
	protected AgeAssetDataId textureId = AgeAssetDataId.Invalid;

	/// <summary>
	/// Set when the texture must be drawn again.
	/// </summary>
	protected bool DirtyTexture { get; set; }

	protected virtual void UpdatePositionAndSizeIfNeeded()
	{
	}

	protected virtual void UpdateRenderData()
	{
	}
}
