/*
 * Base for one galaxy view level: flags for active and focused, a layer name applied to the layer
 * service when focused, and a subscription to the host view's technique-change event. GalaxyView
 * drives it through OnGalaxyViewFocus, ActivateAsync and Focus. Update reapplies the layer
 * whenever a focused level's overridable AssociatedLayerName differs from the one last applied.
 * Unload detaches it from the view and clears both flags.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// One level of the galaxy view (overview, system, ground battle...): it owns a camera placement and
/// the layer shown while it is focused.
/// </summary>
public class GalaxyViewLevel : MonoBehaviour
{
	[SerializeField]
	private string associatedLayerName = string.Empty;

	[SerializeField]
	private float verticalFieldOfView = 40f;

	/// <summary>
	/// Host view set by OnGalaxyViewFocus; the event handler is moved from the previous host to the
	/// new one.
	/// </summary>
	protected GalaxyView galaxyView;

	public virtual ICameraController CameraController
	{
		get
		{
			// Looked up on this level's object on every access.
			return this.GetComponent<ICameraController>();
		}
	}

	public virtual string AssociatedLayerName
	{
		get
		{
			return this.associatedLayerName;
		}
	}

	/// <summary>
	/// The layer name last applied; Update compares it with AssociatedLayerName to spot a change.
	/// </summary>
	public string AppliedLayerName { get; private set; }

	public float VerticalFieldOfView
	{
		get
		{
			return this.verticalFieldOfView;
		}
	}

	public bool IsActive { get; private set; }

	public bool IsFocused { get; private set; }

	public virtual IEnumerator ActivateAsync(bool active, params object[] parameters)
	{
		this.IsActive = active;
		yield break;
	}

	public virtual void Focus(bool focused)
	{
		this.IsFocused = focused;
		// Losing focus leaves the last applied layer in place.
		if (focused)
		{
			this.ApplyLayer();
		}
	}

	public virtual void BeginTransition(GalaxyViewLevel from, GalaxyViewLevel to, float transitionDuration)
	{
	}

	public virtual void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
	{
		position = Vector3.zero;
		rotation = Quaternion.identity;
		fieldOfView = this.verticalFieldOfView;
	}

	public virtual void OnGalaxyViewFocus(GalaxyView view)
	{
		// Unsubscribing first means a refocus on the same view never leaves the handler registered
		// twice.
		if (this.galaxyView != null)
		{
			this.galaxyView.GalaxyViewTechniqueChange -= this.GalaxyView_GalaxyViewTechniqueChange;
		}

		this.galaxyView = view;
		if (this.galaxyView != null)
		{
			this.galaxyView.GalaxyViewTechniqueChange += this.GalaxyView_GalaxyViewTechniqueChange;
		}
	}

	public virtual void Reset()
	{
	}

	public virtual void Unload()
	{
		// Passing null only unsubscribes from the current host.
		this.OnGalaxyViewFocus(null);
		this.IsFocused = false;
		this.IsActive = false;
	}

	// The level's layer, where it names one, becomes the layer service's.
	protected void ApplyLayer()
	{
		this.AppliedLayerName = this.AssociatedLayerName;
		ILayerService layerService = Services.GetService<ILayerService>();
		// An empty name still updates AppliedLayerName, so Update stops retrying, but the layer
		// service is left unchanged.
		if (layerService != null && !string.IsNullOrEmpty(this.AppliedLayerName))
		{
			layerService.ChangeLayerDescriptor(new StaticString(this.AppliedLayerName));
		}
	}

	protected virtual void Awake()
	{
	}

	// A focused level whose layer changes (the overview's zoom step) applies it.
	protected virtual void Update()
	{
		if (this.IsFocused && this.AssociatedLayerName != this.AppliedLayerName)
		{
			this.ApplyLayer();
		}
	}

	protected virtual void GalaxyView_GalaxyViewTechniqueChange(object sender, GalaxyViewTechniqueChangeEventArgs e)
	{
	}
}
