using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The column of side panels beside a screen. Screens add their panels once, then show and hide
/// them through this window, which keeps the list of visible ones; a panel that says it cannot be
/// shown stays hidden.
/// </summary>
public class SidePanelsWindow : GuiWindow
{
	public AgeTransform SidePanelsContainer;

	private readonly List<SidePanel> sidePanels = new List<SidePanel>();

	private readonly List<SidePanel> visibleSidePanels = new List<SidePanel>();

	public T AddSidePanel<T>(Transform prefab) where T : SidePanel
	{
		AgeTransform container = (this.SidePanelsContainer != null) ? this.SidePanelsContainer : this.AgeTransform;
		T sidePanel = container.InstantiateChild<T>(prefab, typeof(T).Name);
		if (sidePanel == null)
		{
			return null;
		}

		sidePanel.ContainerPanel = this;
		this.sidePanels.Add(sidePanel);
		sidePanel.InternalHide();
		return sidePanel;
	}

	public void RemoveSidePanel(SidePanel sidePanel)
	{
		if (sidePanel == null)
		{
			return;
		}

		this.HideSidePanel(sidePanel);
		this.sidePanels.Remove(sidePanel);
		sidePanel.ContainerPanel = null;
	}

	public void ShowSidePanel(SidePanel sidePanel)
	{
		if (sidePanel == null || !sidePanel.CanBeShown())
		{
			return;
		}

		if (!this.visibleSidePanels.Contains(sidePanel))
		{
			this.visibleSidePanels.Add(sidePanel);
		}

		sidePanel.InternalShow();
		this.Dirty = true;
	}

	public void ShowSidePanels(IEnumerable<SidePanel> sidePanels)
	{
		foreach (SidePanel sidePanel in sidePanels)
		{
			this.ShowSidePanel(sidePanel);
		}
	}

	public void HideSidePanel(SidePanel sidePanel)
	{
		if (sidePanel == null)
		{
			return;
		}

		this.visibleSidePanels.Remove(sidePanel);
		sidePanel.InternalHide();
		this.Dirty = true;
	}

	public void HideSidePanels(IEnumerable<SidePanel> sidePanels)
	{
		foreach (SidePanel sidePanel in sidePanels)
		{
			this.HideSidePanel(sidePanel);
		}
	}

	public void RefreshVisibleSidePanelsNow()
	{
		for (int i = 0; i < this.visibleSidePanels.Count; i++)
		{
			this.visibleSidePanels[i].RefreshNow();
		}
	}

	/// <summary>
	/// Replays the showing animation of the visible panels.
	/// </summary>
	public void ShowTransition()
	{
		for (int i = 0; i < this.visibleSidePanels.Count; i++)
		{
			this.visibleSidePanels[i].AgeTransform.ResetAllModifiers(true, false);
			this.visibleSidePanels[i].AgeTransform.StartAllModifiers(true, false);
		}
	}
}
