/*
 * Shows where the empire's best system currently sends its spawned ships, as seen from a ghost
 * system, and offers a button that makes the ghost system that destination. Bind stores both
 * systems and subscribes to the best system's ShipsSpawnPointChanged, so the panel is marked dirty
 * when the spawn point moves; Unbind unsubscribes before clearing. The button callback posts
 * orders that set both the ships and the populations spawn points of the best system to the ghost
 * system.
 */
using Cyrotor.Unity.Game.Orders;
using System;
using UnityEngine;

public class GhostInfoSidePanel : SidePanel
{
	public AgePrimitiveLabel SpawnPointStatusLabel;

	public AgeTransform DestinationButton;

	public ColonizedStarSystem GhostSystem
	{
		get;
		private set;
	}

	public ColonizedStarSystem BestSystem
	{
		get;
		private set;
	}

	/// <summary>
	/// ghostSystem must not be null, since Refresh always reads its name; bestSystem may be null,
	/// and Refresh reports that as having no best system.
	/// </summary>
	public virtual void Bind(ColonizedStarSystem ghostSystem, ColonizedStarSystem bestSystem)
	{
		Gui.AssertNotNull(ghostSystem);
		this.GhostSystem = ghostSystem;
		this.BestSystem = bestSystem;
		if (this.BestSystem != null)
		{
			this.BestSystem.ShipsSpawnPointChanged += this.BestSystem_ShipsSpawnPointChanged;
		}
	}

	public virtual void Unbind()
	{
		this.GhostSystem = null;
		if (this.BestSystem != null)
		{
			this.BestSystem.ShipsSpawnPointChanged -= this.BestSystem_ShipsSpawnPointChanged;
			this.BestSystem = null;
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Four cases, checked in order: no best system, the spawn point already is this ghost
		// system, the spawn point is another system, or no spawn point is set. Each case sets both
		// the label and its tooltip from matching keys.
		if (this.BestSystem == null)
		{
			this.SpawnPointStatusLabel.Text = "%GhostInformationSidePanelNoBestSystemTitle";
			this.SpawnPointStatusLabel.AgeTransform.AgeTooltip.Content = "%GhostInformationSidePanelNoBestSystemDescription";
		}
		else if (this.BestSystem.ShipsSpawnPoint == this.GhostSystem)
		{
			this.SpawnPointStatusLabel.Text = Gui.Localize("%GhostInformationSidePanelSpawnPointIsCurrentSystemFormat", new object[]
			{
				this.BestSystem.LocalizedName,
				this.GhostSystem.LocalizedName
			});
			this.SpawnPointStatusLabel.AgeTransform.AgeTooltip.Content = Gui.Localize("%GhostInformationSidePanelSpawnPointIsCurrentSystemDescription", new object[]
			{
				this.BestSystem.LocalizedName,
				this.GhostSystem.LocalizedName
			});
		}
		else if (this.BestSystem.ShipsSpawnPoint != null)
		{
			this.SpawnPointStatusLabel.Text = Gui.Localize("%GhostInformationSidePanelSpawnPointIsOtherSystemFormat", new object[]
			{
				this.BestSystem.LocalizedName,
				this.BestSystem.ShipsSpawnPoint.LocalizedName
			});
			this.SpawnPointStatusLabel.AgeTransform.AgeTooltip.Content = Gui.Localize("%GhostInformationSidePanelSpawnPointIsOtherSystemDescription", new object[]
			{
				this.BestSystem.LocalizedName,
				this.BestSystem.ShipsSpawnPoint.LocalizedName
			});
		}
		else
		{
			this.SpawnPointStatusLabel.Text = Gui.Localize("%GhostInformationSidePanelSpawnPointIsUnsetFormat", new object[]
			{
				this.BestSystem.LocalizedName
			});
			this.SpawnPointStatusLabel.AgeTransform.AgeTooltip.Content = Gui.Localize("%GhostInformationSidePanelSpawnPointIsUnsetDescription", new object[]
			{
				this.BestSystem.LocalizedName
			});
		}
		// The button appears only when there is a best system whose ships do not already spawn
		// here, including when its spawn point is unset.
		this.DestinationButton.Visible = (this.BestSystem != null && this.BestSystem.ShipsSpawnPoint != this.GhostSystem);
		this.DestinationButton.AgeTooltip.Content = Gui.Localize("%GhostInfoSidePanelSetAsDestinationDescription", new object[]
		{
			Gui.HighlightText(this.GhostSystem.LocalizedName)
		});
		this.ContentGroup.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentGroup.Height;
	}

	private void OnDestinationButtonCb(GameObject obj = null)
	{
		if (this.BestSystem != null && this.GhostSystem != null)
		{
			// Two separate orders go out under the best system's empire index, so that both ships
			// and populations spawn at the ghost system. Setting Dirty marks the panel for refresh
			// at once, apart from the ShipsSpawnPointChanged handler.
			Order order = new OrderSetShipsSpawnPoint(this.BestSystem.Empire.Index, this.BestSystem.GUID, this.GhostSystem.GUID);
			Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
			order = new OrderSetPopulationsSpawnPoint(this.BestSystem.Empire.Index, this.BestSystem.GUID, this.GhostSystem.GUID);
			Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
			this.Dirty = true;
		}
	}

	private void BestSystem_ShipsSpawnPointChanged()
	{
		this.Dirty = true;
	}
}
