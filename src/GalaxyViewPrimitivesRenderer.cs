// Stand-in for the galaxy view technique's primitive renderers (lines, curved lines, circles), its colour slots on the graphics card and its camera hook: keeps what it is handed and draws nothing.
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Acts as the line and curved-line services in the given container and as the circle and GPU
/// colour services among the graphics services.
/// </summary>
public class GalaxyViewPrimitivesRenderer : GalaxyViewTechniqueAncillary, ILineRendererService, ICurvedLineRendererService, ICircleRendererService, IGPUColorEvolutionService
{
	// The colour services' context (the one their callers ask for).
	private const int ColorEvolutionContext = 5;

	/// <summary>
	/// Registered materials; an index is a position in this list and stays valid because entries
	/// are never removed.
	/// </summary>
	private readonly List<Material> materials = new List<Material>();

	// The predefined colours hold the first slots.
	private readonly List<Color> colorSlots = new List<Color> { Color.white };

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ILineRendererService>(this);
		serviceContainer.AddService<ICurvedLineRendererService>(this);
		Cyrotor.Unity.Graphics.Services.AddService<ICircleRendererService>(this);
		// The colour service is registered under the context key and must be removed with the same
		// key.
		Cyrotor.Unity.Graphics.Services.AddService<IGPUColorEvolutionService>(this, GalaxyViewPrimitivesRenderer.ColorEvolutionContext);
		ICameraService cameraService = Services.GetService<ICameraService>();
		// The camera hook gets the camera service's camera, or null when there is no camera
		// service, and starts marked as loaded.
		Cyrotor.Unity.Graphics.Services.AddService<CameraPreRenderHookHandler>(new CameraPreRenderHookHandler { WorldCamera = (cameraService != null) ? cameraService.Camera : null, Loaded = true });
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		// Removal runs in the reverse order of BindServices, before the base unbinds.
		Cyrotor.Unity.Graphics.Services.RemoveService<CameraPreRenderHookHandler>();
		Cyrotor.Unity.Graphics.Services.RemoveService<IGPUColorEvolutionService>(GalaxyViewPrimitivesRenderer.ColorEvolutionContext);
		Cyrotor.Unity.Graphics.Services.RemoveService<ICircleRendererService>();
		serviceContainer.RemoveService<ICurvedLineRendererService>();
		serviceContainer.RemoveService<ILineRendererService>();
		base.UnbindServices(serviceContainer);
	}

	// A material is registered at its first use.
	public int GetMaterialIndex(Material material)
	{
		// Registering once and then looking up gives stable indexes: a first material gets 0, a
		// second 1, and the first again returns 0; both calls are linear scans.
		if (!this.materials.Contains(material))
		{
			this.materials.Add(material);
		}
		return this.materials.IndexOf(material);
	}

	public int GetOrAddMaterialType(Material material)
	{
		// Material types are the same indexes that GetMaterialIndex hands out.
		return this.GetMaterialIndex(material);
	}

	public LineToRender CreateLine(Vector3 position0, Vector3 position1, float width, Color color0, Color color1, int materialType)
	{
		return new LineToRender(position0, position1, width, color0, color1, materialType);
	}

	public void ShowLine(LineToRender lineToRender)
	{
		// Show, hide and release only set the visibility flag, and release does the same as hide.
		lineToRender.Visible = true;
	}

	public void HideLine(LineToRender lineToRender)
	{
		lineToRender.Visible = false;
	}

	public void ReleaseLine(LineToRender lineToRender)
	{
		lineToRender.Visible = false;
	}

	public CurvedLineToRender CreateLine(Vector3 position0, Vector3 handle0, Vector3 position1, Vector3 handle1, float width, Color color0, Color color1, int materialType)
	{
		// This shorter overload starts both ends at a cumulative distance of 0.
		return this.CreateLine(position0, 0f, handle0, position1, 0f, handle1, width, color0, color1, materialType);
	}

	public CurvedLineToRender CreateLine(Vector3 position0, float cumulativeDistance0, Vector3 handle0, Vector3 position1, float cumulativeDistance1, Vector3 handle1, float width, Color color0, Color color1, int materialType)
	{
		CurvedLineToRender curvedLineToRender = new CurvedLineToRender();
		curvedLineToRender.Init(position0, cumulativeDistance0, handle0, position1, cumulativeDistance1, handle1, width, color0, color1, materialType);
		return curvedLineToRender;
	}

	public void ShowLine(CurvedLineToRender curvedLineToRender)
	{
		curvedLineToRender.Visible = true;
	}

	public void HideLine(CurvedLineToRender curvedLineToRender)
	{
		curvedLineToRender.Visible = false;
	}

	public void ReleaseLine(CurvedLineToRender curvedLineToRender)
	{
		curvedLineToRender.Visible = false;
	}

	public CircleToRender CreateCircle(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, float radius, float width, Color color, int materialType, PrimitiveLayer.Index layerIndex)
	{
		return new CircleToRender { Position = position, Axis = axis, OrthogonalAxis = orthogonalAxis, Radius = radius, Width = width, Color = color, MaterialType = materialType, LayerIndex = layerIndex };
	}

	public void ShowCircle(CircleToRender circleToRender)
	{
		circleToRender.Visible = true;
	}

	public void HideCircle(CircleToRender circleToRender)
	{
		circleToRender.Visible = false;
	}

	public void ReleaseCircle(CircleToRender circleToRender)
	{
		// Release only hides the circle; nothing is held to free.
		circleToRender.Visible = false;
	}

	public int RegisterColorSlot(Color color)
	{
		// Slot indexes are list positions; slot 0 holds the predefined white, so the first
		// registered colour gets 1 and the next 2.
		this.colorSlots.Add(color);
		return this.colorSlots.Count - 1;
	}

	public void ChangeColorSlot(int slotIndex, Color color, float speed)
	{
		this.ChangeColorSlot(slotIndex, color, 0f, speed);
	}

	public void ChangeColorSlot(int slotIndex, Color color, float delay, float speed)
	{
		// Slot 0 and out-of-range indexes are ignored, which keeps the predefined colour fixed;
		// the colour is set at once, so delay and speed have no effect.
		if (slotIndex > 0 && slotIndex < this.colorSlots.Count)
		{
			this.colorSlots[slotIndex] = color;
		}
	}

	/// <summary>
	/// Slots stay in the list, and RegisterColorSlot always appends a new one.
	/// </summary>
	public void FreeColorSlot(int slotIndex)
	{
	}

	// The predefined slot (white, opaque) is shared.
	public int GetPredefinedColorSlotIndex(PredefinedGPUColor predefinedColor)
	{
		// Whatever colour is asked for, index 0 is returned.
		return 0;
	}
}
