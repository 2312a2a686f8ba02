/*
 * Builds a tooltip window by stacking panel features under PanelFeaturesTable as a tooltip
 * description lists them, then sizes the window to the stacked height. Bind stores the tooltip,
 * description and client, places the pointing anchor and calls DoBind, which sends every shown
 * feature back to its per-prefab pool and rebuilds the list through AddPanelFeatures, recursing
 * into sub-features. In "Progressive" detail mode the window first binds compact, and a coroutine
 * rebinds in full after a delay. CheckTooltipHeight forces compact mode when the result is taller
 * than the screen. Hiding stops that coroutine, and the end of hiding unbinds, so pooled features
 * are reused by later tooltips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuiTooltipWindow : GuiWindow, global::Cyrotor.Unity.Gui.IGuiTooltipWindow
{
	public AgeTooltip AgeTooltip;

	public AgeTransform TopAnchor;

	public AgeTransform BottomAnchor;

	public AgeTransform LeftAnchor;

	public AgeTransform RightAnchor;

	public AgeTransform PanelFeaturesTable;

	private IGuiOptionsService guiOptionsService;

	/// <summary>
	/// Per-binding compact flag. It is true while a progressive tooltip waits for its full detail,
	/// or after CheckTooltipHeight found the window too tall.
	/// </summary>
	private bool temporaryCompactMode;

	/// <summary>
	/// Handle of the pending progressive-detail coroutine, or null when none is pending, so only a
	/// live one gets stopped.
	/// </summary>
	private UnityEngine.Coroutine defferedDetailCoroutine;

	/// <summary>
	/// Features now shown, in display order. DoBind uses each one's list index as its sibling
	/// index.
	/// </summary>
	private List<GuiPanelFeature> visiblePanelFeatures = new List<GuiPanelFeature>();

	/// <summary>
	/// Hidden features, keyed by the prefab path they were made from. GetPanelFeatureFromPool
	/// creates a path's stack on first request, and RemovePanelFeature pushes into the stack for
	/// the feature's PrefabPath.
	/// </summary>
	private Dictionary<string, Stack<GuiPanelFeature>> panelFeaturePoolsByPrefabPaths = new Dictionary<string, Stack<GuiPanelFeature>>();

	private global::Cyrotor.Unity.Gui.GuiTooltipDescription TooltipDescription
	{
		get;
		set;
	}

	/// <summary>
	/// The global "Compact" option wins; otherwise the per-binding flag decides.
	/// </summary>
	private bool IsInCompactMode
	{
		get
		{
			if (this.guiOptionsService.TooltipDetail == "Compact")
			{
				return true;
			}
			return this.temporaryCompactMode;
		}
	}

	private GameObject Client
	{
		get;
		set;
	}

	/// <summary>
	/// Shows at most one of the four anchors, chosen by which group of modes anchorMode falls in,
	/// and pins it along the tooltip edge. The bottom anchor serves the Bottom modes and Right, and
	/// the top anchor serves the Top modes and Left. The right anchor serves the Left modes and the
	/// left anchor serves the Right modes. With showAnchors false, every anchor is hidden and none
	/// is moved.
	/// </summary>
	public static void ShowAndPlaceAnchor(AgeTransform topAnchor, AgeTransform bottomAnchor, AgeTransform leftAnchor, AgeTransform rightAnchor, AgeTooltipAnchorMode anchorMode, bool showAnchors = true)
	{
		bottomAnchor.Visible = (showAnchors && (anchorMode == AgeTooltipAnchorMode.BottomLeft || anchorMode == AgeTooltipAnchorMode.BottomMiddle || anchorMode == AgeTooltipAnchorMode.BottomRight || anchorMode == AgeTooltipAnchorMode.Right));
		topAnchor.Visible = (showAnchors && (anchorMode == AgeTooltipAnchorMode.TopLeft || anchorMode == AgeTooltipAnchorMode.TopMiddle || anchorMode == AgeTooltipAnchorMode.TopRight || anchorMode == AgeTooltipAnchorMode.Left));
		rightAnchor.Visible = (showAnchors && (anchorMode == AgeTooltipAnchorMode.LeftCenter || anchorMode == AgeTooltipAnchorMode.LeftMiddle || anchorMode == AgeTooltipAnchorMode.LeftTop || anchorMode == AgeTooltipAnchorMode.LeftBottom));
		leftAnchor.Visible = (showAnchors && (anchorMode == AgeTooltipAnchorMode.RightCenter || anchorMode == AgeTooltipAnchorMode.RightMiddle || anchorMode == AgeTooltipAnchorMode.RightTop || anchorMode == AgeTooltipAnchorMode.RightBottom));
		// The four groups above don't overlap, so only one branch can apply. A mode outside all of
		// them leaves every anchor hidden.
		if (bottomAnchor.Visible)
		{
			if (anchorMode == AgeTooltipAnchorMode.BottomLeft || anchorMode == AgeTooltipAnchorMode.BottomMiddle)
			{
				bottomAnchor.AttachLeft = true;
				bottomAnchor.AttachRight = false;
				bottomAnchor.PercentLeft = 50f;
				// Centres the anchor. For a width of 24, it starts at 50% with an offset of -12,
				// so its middle sits at the middle of the edge.
				bottomAnchor.PixelOffsetLeft = -0.5f * bottomAnchor.Width;
			}
			else if (anchorMode == AgeTooltipAnchorMode.BottomRight)
			{
				bottomAnchor.AttachLeft = true;
				bottomAnchor.AttachRight = false;
				bottomAnchor.PercentLeft = 0f;
				bottomAnchor.PixelOffsetLeft = 0f;
			}
			else if (anchorMode == AgeTooltipAnchorMode.Right)
			{
				bottomAnchor.AttachLeft = false;
				bottomAnchor.AttachRight = true;
				bottomAnchor.PercentRight = 100f;
				bottomAnchor.PixelOffsetRight = 0f;
			}
		}
		else if (topAnchor.Visible)
		{
			if (anchorMode == AgeTooltipAnchorMode.TopLeft || anchorMode == AgeTooltipAnchorMode.TopMiddle)
			{
				topAnchor.AttachLeft = true;
				topAnchor.AttachRight = false;
				topAnchor.PercentLeft = 50f;
				topAnchor.PixelOffsetLeft = -0.5f * topAnchor.Width;
			}
			else if (anchorMode == AgeTooltipAnchorMode.TopRight)
			{
				topAnchor.AttachLeft = true;
				topAnchor.AttachRight = false;
				topAnchor.PercentLeft = 0f;
				topAnchor.PixelOffsetLeft = 0f;
			}
			else if (anchorMode == AgeTooltipAnchorMode.Left)
			{
				topAnchor.AttachLeft = false;
				topAnchor.AttachRight = true;
				topAnchor.PercentRight = 100f;
				topAnchor.PixelOffsetRight = 0f;
			}
		}
		else if (rightAnchor.Visible)
		{
			if (anchorMode == AgeTooltipAnchorMode.LeftCenter || anchorMode == AgeTooltipAnchorMode.LeftMiddle)
			{
				rightAnchor.AttachTop = true;
				rightAnchor.AttachBottom = false;
				rightAnchor.PercentTop = 50f;
				rightAnchor.PixelOffsetTop = -0.5f * rightAnchor.Height;
			}
			else if (anchorMode == AgeTooltipAnchorMode.LeftTop)
			{
				rightAnchor.AttachTop = true;
				rightAnchor.AttachBottom = false;
				rightAnchor.PercentTop = 0f;
				rightAnchor.PixelOffsetTop = 0f;
			}
			else if (anchorMode == AgeTooltipAnchorMode.LeftBottom)
			{
				rightAnchor.AttachTop = false;
				rightAnchor.AttachBottom = true;
				rightAnchor.PercentBottom = 100f;
				rightAnchor.PixelOffsetBottom = 0f;
			}
		}
		else if (leftAnchor.Visible)
		{
			if (anchorMode == AgeTooltipAnchorMode.RightCenter || anchorMode == AgeTooltipAnchorMode.RightMiddle)
			{
				leftAnchor.AttachTop = true;
				leftAnchor.AttachBottom = false;
				leftAnchor.PercentTop = 50f;
				leftAnchor.PixelOffsetTop = -0.5f * leftAnchor.Height;
			}
			else if (anchorMode == AgeTooltipAnchorMode.RightTop)
			{
				leftAnchor.AttachTop = true;
				leftAnchor.AttachBottom = false;
				leftAnchor.PercentTop = 0f;
				leftAnchor.PixelOffsetTop = 0f;
			}
			else if (anchorMode == AgeTooltipAnchorMode.RightBottom)
			{
				leftAnchor.AttachTop = false;
				leftAnchor.AttachBottom = true;
				leftAnchor.PercentBottom = 100f;
				leftAnchor.PixelOffsetBottom = 0f;
			}
		}
	}

	/// <summary>
	/// Needs Load to have finished, since guiOptionsService is read here. AgeTooltip and
	/// TooltipDescription must be set before the anchor placement and DoBind, which read them.
	/// </summary>
	public void Bind(AgeTooltip tooltip, global::Cyrotor.Unity.Gui.GuiTooltipDescription tooltipDescription, GameObject client)
	{
		Gui.AssertNotNull(tooltip);
		Gui.AssertNotNull(tooltipDescription);
		this.Client = client;
		this.AgeTooltip = tooltip;
		this.TooltipDescription = tooltipDescription;
		// Progressive mode binds compact first and schedules the full version. The coroutine
		// handle is kept so that hiding or an oversized result can cancel it.
		this.temporaryCompactMode = (this.guiOptionsService.TooltipDetail == "Progressive");
		if (this.temporaryCompactMode)
		{
			this.defferedDetailCoroutine = base.StartCoroutine(this.DefferedDetailedTooltip());
		}
		GuiTooltipWindow.ShowAndPlaceAnchor(this.TopAnchor, this.BottomAnchor, this.LeftAnchor, this.RightAnchor, this.AgeTooltip.AnchorMode, this.TooltipDescription.ShowAnchors);
		this.DoBind();
		// Runs after DoBind because it reads the height DoBind has just set.
		this.CheckTooltipHeight();
	}

	/// <summary>
	/// Returns every shown feature to its pool and drops the references. OnEndHide calls this.
	/// </summary>
	public void Unbind()
	{
		this.RemovePanelFeatures();
		this.Client = null;
		this.AgeTooltip = null;
		this.TooltipDescription = null;
	}

	/// <summary>
	/// Width of the shown side anchor: positive for the left anchor, negative for the right one,
	/// and 0 when neither shows. For example, a left anchor 16 wide gives 16.
	/// </summary>
	public float ComputeHorizontalOffset()
	{
		if (this.LeftAnchor.Visible)
		{
			return this.LeftAnchor.Width;
		}
		if (this.RightAnchor.Visible)
		{
			return -this.RightAnchor.Width;
		}
		return 0f;
	}

	/// <summary>
	/// Same rule vertically: the top anchor's height is positive, the bottom anchor's height is
	/// negative, and the result is 0 when neither shows.
	/// </summary>
	public float ComputeVerticalOffset()
	{
		if (this.TopAnchor.Visible)
		{
			return this.TopAnchor.Height;
		}
		if (this.BottomAnchor.Visible)
		{
			return -this.BottomAnchor.Height;
		}
		return 0f;
	}

	public void OnPositionChanged()
	{
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// The service is fetched only after the base load, so Bind and IsInCompactMode must not
		// run before this.
		this.guiOptionsService = global::Cyrotor.Unity.Framework.Services.GetService<IGuiOptionsService>();
		yield break;
	}

	protected override void Unload()
	{
		this.guiOptionsService = null;
		base.Unload();
	}

	protected override void OnBeginHide(bool instant)
	{
		// Keeps a pending detail pass from rebinding a window that is being hidden.
		if (this.defferedDetailCoroutine != null)
		{
			base.StopCoroutine(this.defferedDetailCoroutine);
		}
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		this.Unbind();
		base.OnEndHide();
	}

	/// <summary>
	/// After ProgressiveTooltipDelay seconds, this leaves compact mode and rebinds in full. It then
	/// rechecks the height, which can switch back to compact, and sends OnTooltipWindowModifier to
	/// the client.
	/// </summary>
	private IEnumerator DefferedDetailedTooltip()
	{
		yield return new WaitForSeconds(this.guiOptionsService.ProgressiveTooltipDelay);
		// Cleared first so that CheckTooltipHeight does not try to stop this same coroutine while
		// it is running.
		this.defferedDetailCoroutine = null;
		this.temporaryCompactMode = false;
		this.DoBind();
		this.CheckTooltipHeight();
		this.Client.SendMessage("OnTooltipWindowModifier");
		yield break;
	}

	/// <summary>
	/// Rebuilds the content from scratch every time, so it is safe to call repeatedly: by Bind, by
	/// the delayed detail pass and by CheckTooltipHeight.
	/// </summary>
	private void DoBind()
	{
		this.RemovePanelFeatures();
		this.AddPanelFeatures(this.TooltipDescription, this.AgeTooltip.Content, this.AgeTooltip.Target, this.AgeTooltip.Context);
		for (int i = 0; i < this.visiblePanelFeatures.Count; i++)
		{
			this.visiblePanelFeatures[i].transform.SetSiblingIndex(i);
		}
		int index = this.visiblePanelFeatures.Count;
		// A trailing separator is dropped. It was already given a sibling index above, but it is
		// now hidden and pooled.
		if (index > 0 && this.visiblePanelFeatures[index - 1].IsSeparator)
		{
			this.RemovePanelFeature(this.visiblePanelFeatures[index - 1]);
			this.visiblePanelFeatures.RemoveAt(index - 1);
		}
		this.PanelFeaturesTable.Sort();
		// Example: with a table height of 200, a TrailingMargin of 8 and an upscale factor of 1.5,
		// a window with two or more features gets 200 + 12 = 212.
		base.AgeTransform.Height = this.PanelFeaturesTable.Height;
		if (this.visiblePanelFeatures.Count > 1)
		{
			AgeTransform ageTransform = base.AgeTransform;
			ageTransform.Height += this.TooltipDescription.TrailingMargin * AgeUtils.CurrentUpscaleFactor();
		}
	}

	/// <summary>
	/// Skips descriptions marked HideInCompactMode while compact. After each add, it collapses two
	/// adjacent separators, or two adjacent spacings, by pooling the newer one. So separator,
	/// separator leaves a single separator.
	/// </summary>
	private void AddPanelFeatures(global::Cyrotor.Unity.Gui.GuiTooltipDescription tooltipDescription, string content, object target, object context)
	{
		for (int i = 0; i < tooltipDescription.PanelFeaturesDescriptions.Length; i++)
		{
			if (!this.IsInCompactMode || !tooltipDescription.PanelFeaturesDescriptions[i].HideInCompactMode)
			{
				this.AddPanelFeature(tooltipDescription.PanelFeaturesDescriptions[i], content, target, context);
				// The last entries can be sub-features, because AddPanelFeature recurses before
				// this check runs.
				int panelsCount = this.visiblePanelFeatures.Count;
				if (panelsCount > 1 && this.visiblePanelFeatures[panelsCount - 1].IsSeparator && this.visiblePanelFeatures[panelsCount - 2].IsSeparator)
				{
					this.RemovePanelFeature(this.visiblePanelFeatures[panelsCount - 1]);
					this.visiblePanelFeatures.RemoveAt(panelsCount - 1);
				}
				panelsCount = this.visiblePanelFeatures.Count;
				if (panelsCount > 1 && this.visiblePanelFeatures[panelsCount - 1].IsSpacing && this.visiblePanelFeatures[panelsCount - 2].IsSpacing)
				{
					this.RemovePanelFeature(this.visiblePanelFeatures[panelsCount - 1]);
					this.visiblePanelFeatures.RemoveAt(panelsCount - 1);
				}
			}
		}
	}

	/// <summary>
	/// Takes a feature from the pool and only instantiates one when the pool is empty. If the
	/// prefab cannot be loaded, nothing is added.
	/// </summary>
	private void AddPanelFeature(global::Cyrotor.Unity.Gui.GuiPanelFeatureDescription panelFeatureDescription, string content, object target, object contenxt)
	{
		string prefabPath = panelFeatureDescription.Prefab;
		GuiPanelFeature panelFeature = this.GetPanelFeatureFromPool(prefabPath);
		if (panelFeature == null)
		{
			panelFeature = this.InstantiatePanelFeature(prefabPath);
		}
		if (panelFeature != null)
		{
			panelFeature.IsInCompactMode = this.IsInCompactMode;
			panelFeature.DoNotHandleCompactMode = panelFeatureDescription.DoNotHandleCompactMode;
			panelFeature.ShowImage = panelFeatureDescription.ShowImage;
			panelFeature.AgeTransform.Visible = true;
			// Each feature is given the window's width before binding, so its layout fits the
			// table.
			panelFeature.AgeTransform.Width = base.AgeTransform.Width;
			// Property filters are assigned only when the description has some, as a fresh array
			// of their property names.
			if (panelFeatureDescription.PropertyFilters != null)
			{
				panelFeature.PropertyFilters = new global::Cyrotor.StaticString[panelFeatureDescription.PropertyFilters.Length];
				for (int i = 0; i < panelFeatureDescription.PropertyFilters.Length; i++)
				{
					panelFeature.PropertyFilters[i] = panelFeatureDescription.PropertyFilters[i].PropertyName;
				}
			}
			panelFeature.TooltipDescription = this.TooltipDescription;
			panelFeature.Bind(content, target, contenxt);
			// Bind decides visibility. A feature that hid itself goes straight back to the pool.
			if (panelFeature.AgeTransform.Visible)
			{
				this.visiblePanelFeatures.Add(panelFeature);
			}
			else
			{
				this.RemovePanelFeature(panelFeature);
			}
			// Sub-features are added after their parent, recursively, even when the parent hid
			// itself.
			using (IEnumerator<GuiPanelFeature.SubPanelFeatureInfo> enumerator = panelFeature.GetSubPanelFeaturesParams().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GuiPanelFeature.SubPanelFeatureInfo subPanelFeature = enumerator.Current;
					this.AddPanelFeatures(subPanelFeature.TooltipDescription, subPanelFeature.Content, subPanelFeature.Target, subPanelFeature.Context);
				}
			}
		}
	}

	/// <summary>
	/// Pools every listed feature, then hides any other table child that is still visible, so no
	/// stale child stays on screen.
	/// </summary>
	private void RemovePanelFeatures()
	{
		for (int i = 0; i < this.visiblePanelFeatures.Count; i++)
		{
			this.RemovePanelFeature(this.visiblePanelFeatures[i]);
		}
		this.visiblePanelFeatures.Clear();
		for (int j = 0; j < this.PanelFeaturesTable.Children.Count; j++)
		{
			if (this.PanelFeaturesTable.Children[j].Visible)
			{
				this.PanelFeaturesTable.Children[j].Visible = false;
			}
		}
	}

	/// <summary>
	/// The pool for PrefabPath already exists, because AddPanelFeature always queries
	/// GetPanelFeatureFromPool before it instantiates.
	/// </summary>
	private void RemovePanelFeature(GuiPanelFeature panelFeature)
	{
		panelFeature.Unbind();
		panelFeature.AgeTransform.Visible = false;
		this.panelFeaturePoolsByPrefabPaths[panelFeature.PrefabPath].Push(panelFeature);
	}

	/// <summary>
	/// Returns null when the stack for this path is empty. The empty stack is created on first use.
	/// </summary>
	private GuiPanelFeature GetPanelFeatureFromPool(string prefabPath)
	{
		if (!this.panelFeaturePoolsByPrefabPaths.ContainsKey(prefabPath))
		{
			this.panelFeaturePoolsByPrefabPaths.Add(prefabPath, new Stack<GuiPanelFeature>());
		}
		Stack<GuiPanelFeature> panelFeaturePool = this.panelFeaturePoolsByPrefabPaths[prefabPath];
		if (panelFeaturePool.Count > 0)
		{
			return panelFeaturePool.Pop();
		}
		return null;
	}

	/// <summary>
	/// Returns null after logging when Resources.Load finds no GameObject. PrefabPath is recorded
	/// so RemovePanelFeature can find the matching pool.
	/// </summary>
	private GuiPanelFeature InstantiatePanelFeature(string prefabPath)
	{
		GameObject panelFeaturePrefab = Resources.Load(prefabPath) as GameObject;
		if (panelFeaturePrefab == null)
		{
			Gui.LogError("Could not find GuiPanelFeature prefab at '{0}'.", new object[]
			{
				prefabPath
			});
			return null;
		}
		GuiPanelFeature guiPanelFeature = this.PanelFeaturesTable.InstantiateChild<GuiPanelFeature>(panelFeaturePrefab.transform, panelFeaturePrefab.name);
		guiPanelFeature.PrefabPath = prefabPath;
		return guiPanelFeature;
	}

	/// <summary>
	/// Example: a height of 700 with a margin of 10 against a root of 710 gives 720 &gt; 710, so
	/// the window switches to compact and rebinds once. The compact result is not checked again.
	/// </summary>
	private void CheckTooltipHeight()
	{
		if (base.AgeTransform.Height + this.TooltipDescription.TrailingMargin * 2f > base.AgeTransform.Screen.Root.Height)
		{
			this.temporaryCompactMode = true;
			if (this.defferedDetailCoroutine != null)
			{
				base.StopCoroutine(this.defferedDetailCoroutine);
				this.defferedDetailCoroutine = null;
			}
			this.DoBind();
		}
	}
}
