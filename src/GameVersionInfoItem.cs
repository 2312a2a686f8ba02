/*
 * Fills a panel with the application version, any active mods and a table of DLC items, then
 * arranges the layout. Refresh rebuilds the DLC list on each call from one of two sources, chosen
 * by whether a game is in progress.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class GameVersionInfoItem : GuiBehaviour
{
	public AgeTransform VersionAndDLCGroup;

	public AgePrimitiveLabel VersionLabel;

	public Transform DLCItemPrefab;

	public AgeTransform DLCItemsTable;

	public AgePrimitiveLabel ModsLabel;

	/// <summary>
	/// Reused between refreshes; it is cleared at the start of each Refresh.
	/// </summary>
	private List<GuiDLC> filteredGuiDLCs = new List<GuiDLC>();

	public void Refresh()
	{
		this.VersionLabel.Text = Cyrotor.Unity.Framework.Application.Version.ToString("V{0}.{1}.{2} S{4} {5}");
		IRuntimeService service = Services.GetService<IRuntimeService>();
		// The mods label is hidden only when exactly one module is configured and it is the
		// vanilla module.
		if (service.Runtime.Configuration.Length == 1 && service.Runtime.Configuration[0].ModuleName == service.VanillaModuleName)
		{
			this.ModsLabel.Visible = false;
		}
		else
		{
			this.ModsLabel.Visible = true;
			this.ModsLabel.Text = Gui.Localize("%MainMenuActiveModsTitle", new object[]
			{
				GuiMod.FormatActiveMods(", ", false)
			});
		}
		this.filteredGuiDLCs.Clear();
		// In a game, only DLCs carrying the Shared accessibility flag are listed. Outside a game,
		// every known GUI DLC of type DLC is listed.
		if (Gui.IsInGame)
		{
			IDownloadableContentService service2 = Services.GetService<IDownloadableContentService>();
			foreach (DownloadableContent downloadableContent in service2.EnumerableDownloadableContents)
			{
				if (downloadableContent.Type == DownloadableContentType.DLC)
				{
					if ((downloadableContent.Accessibility & DownloadableContentAccessibility.Shared) != 0)
					{
						this.filteredGuiDLCs.Add(Gui.GuiWrapperProviderService.GetGuiDLC(downloadableContent.Name));
					}
				}
			}
		}
		else
		{
			foreach (GuiDLC guiDLC in Gui.GuiWrapperProviderService.GuiDLCs)
			{
				if (guiDLC.Type == DownloadableContentType.DLC)
				{
					this.filteredGuiDLCs.Add(guiDLC);
				}
			}
		}
		this.DLCItemsTable.ReserveChildren(this.filteredGuiDLCs.Count, this.DLCItemPrefab, "DLCItemMinimal");
		this.DLCItemsTable.RefreshChildrenIList<GuiDLC>(this.filteredGuiDLCs, new AgeTransform.RefreshTableItem<GuiDLC>(this.RefreshDLCItem));
		// The layout is arranged from the inside out: the DLC table, then the version group, then
		// the whole item, so each parent sees its children's final sizes.
		this.DLCItemsTable.ArrangeChildren(false);
		this.VersionAndDLCGroup.ArrangeChildren(false);
		base.AgeTransform.ArrangeChildren(false);
	}

	private void RefreshDLCItem(AgeTransform tableItem, GuiDLC guiDLC, int index)
	{
		DLCItemMinimal component = tableItem.GetComponent<DLCItemMinimal>();
		if (component != null)
		{
			// Accessibility is only handled by the item outside a game. Tooltips are pinned to
			// this panel with a fixed anchor.
			guiDLC.HandleAccessibility = !Gui.IsInGame;
			component.Refresh(guiDLC);
			component.Tooltip.Anchor = base.AgeTransform;
			component.Tooltip.AnchorMode = AgeTooltipAnchorMode.Fixed;
		}
	}
}
