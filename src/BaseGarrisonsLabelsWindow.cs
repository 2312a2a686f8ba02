using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the windows that show one pole label per garrison on the galaxy map (fleets, hangars):
/// labels come from a pool, are bound by the subclass, follow the current layer and are hidden
/// when the game is released.
/// </summary>
public abstract class BaseGarrisonsLabelsWindow<TLabel> : GuiWindow, ILabelsWithPolePanel where TLabel : BaseLabelWithPole
{
	public Transform LabelPrefab;

	public float LabelHeightFactor = 1f;

	public float DockPoleBottomOffsetFactor = 1f;

	public float MaximumPoleHeight = 100f;

	protected readonly List<TLabel> labels = new List<TLabel>();

	private readonly Stack<TLabel> pool = new Stack<TLabel>();

	private ILayerService layerService;

	public StaticString CurrentLayerDescriptor { get; private set; }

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

	private ILayerService LayerService
	{
		get
		{
			return this.layerService;
		}
		set
		{
			if (this.layerService != null)
			{
				this.layerService.LayerDescriptorChanged -= this.LayerService_LayerDescriptorChanged;
			}
			this.layerService = value;
			if (this.layerService != null)
			{
				this.layerService.LayerDescriptorChanged += this.LayerService_LayerDescriptorChanged;
			}
		}
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForServiceThenAssign<ILayerService>(service =>
		{
			this.LayerService = service;
		});
		if (this.LayerService != null)
		{
			this.CurrentLayerDescriptor = this.LayerService.LayerDescriptorCurrent;
		}
		this.ShowAllLabels();
	}

	protected override void OnGameReleasing()
	{
		this.HideAllLabels();
		this.LayerService = null;
		base.OnGameReleasing();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		this.RefreshAllLabelsPositionAndSize();
	}

	protected abstract void ShowAllLabels();

	protected virtual void OnLayerDescriptorChanged()
	{
		for (int i = 0; i < this.labels.Count; i++)
		{
			this.labels[i].OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
		}
	}

	protected virtual void RefreshAllLabelsPositionAndSize()
	{
		for (int i = 0; i < this.labels.Count; i++)
		{
			if (this.labels[i].PositionDirty)
			{
				this.labels[i].RefreshPositionAndSize();
			}
		}
	}

	/// <summary>
	/// Takes a label from the pool (or makes one) and lets bind fill it; the label is shown only
	/// when bind returns true, but it is kept either way.
	/// </summary>
	protected TLabel ShowLabel(Func<TLabel, bool> bind)
	{
		TLabel label = (this.pool.Count > 0) ? this.pool.Pop() : this.AgeTransform.InstantiateChild<TLabel>(this.LabelPrefab, "Label");
		this.labels.Add(label);
		if (bind(label))
		{
			label.OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
			label.Show(false);
		}
		else
		{
			label.Hide(true);
		}
		return label;
	}

	/// <summary>
	/// Hides, unbinds and pools the first label that matches; null when none does.
	/// </summary>
	protected TLabel HideLabel(Func<TLabel, bool> match)
	{
		for (int i = 0; i < this.labels.Count; i++)
		{
			TLabel label = this.labels[i];
			if (match(label))
			{
				this.labels.RemoveAt(i);
				this.ReleaseLabel(label);
				return label;
			}
		}
		return null;
	}

	protected void HideAllLabels()
	{
		for (int i = 0; i < this.labels.Count; i++)
		{
			this.ReleaseLabel(this.labels[i]);
		}
		this.labels.Clear();
	}

	protected void ResetAllLabels()
	{
		this.HideAllLabels();
		this.ShowAllLabels();
	}

	protected void RefreshLabelPositionAndSize(Func<TLabel, bool> match)
	{
		for (int i = 0; i < this.labels.Count; i++)
		{
			if (match(this.labels[i]))
			{
				this.labels[i].RefreshPositionAndSize();
			}
		}
	}

	private void ReleaseLabel(TLabel label)
	{
		label.Hide(true);
		label.Unbind();
		this.pool.Push(label);
	}

	private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		this.CurrentLayerDescriptor = e.TargetLayerDescriptor;
		this.OnLayerDescriptorChanged();
	}
}
