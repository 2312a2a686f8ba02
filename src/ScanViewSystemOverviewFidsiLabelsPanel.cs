/*
 * Holds six FIDSI labels for the one colonized star system being overviewed: indices 0 to 4 show
 * the net values and index 5 shows the population. Load creates the labels from the prefab and
 * caches their components; BindStarSystem binds each label to the system with its index, and
 * UnbindStarSystem hides and unbinds them. The pole and height factors are scaled by the current
 * upscale factor when the labels read them through the panel interfaces. The renderer service is
 * held by weak reference and fetched again whenever it is missing or dead.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class ScanViewSystemOverviewFidsiLabelsPanel : GuiPanel, ILabelsWithPolePanel, ILabelsPanel
{
	public Transform FidsiLabelPrefab;

	public float LabelHeightFactor;

	public float DockPoleBottomOffsetFactor;

	public float MaximumPoleHeight;

	private Cyrotor.WeakReference<IFIDSIRendererService> fidsiRenderer;

	private ScanViewSystemOverviewFidsiLabel[] labels = new ScanViewSystemOverviewFidsiLabel[6];

	public ColonizedStarSystem ColonizedStarSystem
	{
		get;
		private set;
	}

	float ILabelsPanel.RealLabelHeightFactor
	{
		get
		{
			return this.LabelHeightFactor * AgeUtils.CurrentUpscaleFactor();
		}
	}

	float ILabelsWithPolePanel.RealDockPoleBottomOffsetFactor
	{
		get
		{
			return this.DockPoleBottomOffsetFactor * AgeUtils.CurrentUpscaleFactor();
		}
	}

	float ILabelsWithPolePanel.RealMaximumPoleHeight
	{
		get
		{
			return this.MaximumPoleHeight * AgeUtils.CurrentUpscaleFactor();
		}
	}

	private IFIDSIRendererService FidsiRenderer
	{
		get
		{
			if (this.fidsiRenderer == null || !this.fidsiRenderer.IsAlive)
			{
				this.fidsiRenderer = Services.GetServiceWeakRef<IFIDSIRendererService>();
				Gui.AssertNotNull(this.fidsiRenderer);
				Gui.Assert(this.fidsiRenderer.IsAlive);
			}
			return this.fidsiRenderer.Target;
		}
	}

	public override void Load()
	{
		base.Load();
		// ReserveChildren is given the array length, so the loop below fills one array slot per
		// created child.
		base.AgeTransform.ReserveChildren(this.labels.Length, this.FidsiLabelPrefab, "Item");
		for (int i = 0; i < base.AgeTransform.Children.Count; i++)
		{
			this.labels[i] = base.AgeTransform.Children[i].GetComponent<ScanViewSystemOverviewFidsiLabel>();
		}
	}

	public override void Unload()
	{
		// The array is cleared before the children are destroyed so it holds no references to
		// destroyed labels.
		Array.Clear(this.labels, 0, this.labels.Length);
		base.AgeTransform.DestroyAllChildren();
		base.Unload();
	}

	public void BindStarSystem(ColonizedStarSystem starSystem)
	{
		this.ColonizedStarSystem = starSystem;
		this.ShowAllLabels();
		base.Show();
	}

	public void UnbindStarSystem()
	{
		base.Hide(true);
		this.HideAllLabels();
		this.ColonizedStarSystem = null;
	}

	/// <summary>
	/// Needs Load to have filled the array; every slot is bound, including when the system is null,
	/// in which case each label unbinds itself.
	/// </summary>
	public void ShowAllLabels()
	{
		for (int i = 0; i < this.labels.Length; i++)
		{
			this.labels[i].Bind(this, this.ColonizedStarSystem, i, this.FidsiRenderer);
		}
	}

	/// <summary>
	/// Null and unbound entries are skipped, so this can run before Load or after Unload.
	/// </summary>
	public void HideAllLabels()
	{
		for (int i = 0; i < this.labels.Length; i++)
		{
			ScanViewSystemOverviewFidsiLabel scanViewSystemOverviewFidsiLabel = this.labels[i];
			if (scanViewSystemOverviewFidsiLabel != null && scanViewSystemOverviewFidsiLabel.IsBound)
			{
				this.labels[i].Unbind();
			}
		}
	}

	public void RefreshAllLabelsPositionAndSize()
	{
		for (int i = 0; i < this.labels.Length; i++)
		{
			ScanViewSystemOverviewFidsiLabel scanViewSystemOverviewFidsiLabel = this.labels[i];
			if (scanViewSystemOverviewFidsiLabel != null && scanViewSystemOverviewFidsiLabel.IsBound)
			{
				scanViewSystemOverviewFidsiLabel.RefreshPositionAndSize();
			}
		}
	}
}
