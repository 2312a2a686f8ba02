// The game's card of another empire's leader on the diplomacy screen.
using UnityEngine;

/// <summary>
/// Holds the state behind a leader card. Bind records the watching and inspected empires and the
/// empire sector, and hands the material and reflection material path to the portrait display when
/// one is assigned. Unbind releases the portrait display and clears those three references. The
/// dimming, context menu and tribute methods only set or clear a flag or the shown tribute.
/// </summary>
public class LeaderCard : GuiBehaviour
{
	public HologramPortaitDisplay PortraitDisplay;

	public GuiEmpire WatchingGuiEmpire { get; private set; }

	public GuiEmpire InspectedGuiEmpire { get; private set; }

	public EmpireSector EmpireSector { get; private set; }

	public bool Dimmed { get; private set; }

	public bool ContextMenuShown { get; private set; }

	public void Bind(GuiEmpire watchingGuiEmpire, GuiEmpire inspectedGuiEmpire, EmpireSector empireSector, AgeScreen ageScreen, bool swapMode, Material material, string reflectionMaterialPath, DiplomacyScreen diplomacyScreen, IAnimationDataProvider animationDataProvider)
	{
		this.WatchingGuiEmpire = watchingGuiEmpire;
		this.InspectedGuiEmpire = inspectedGuiEmpire;
		this.EmpireSector = empireSector;
		// With no portrait display assigned, the three references are still stored.
		if (this.PortraitDisplay != null)
		{
			this.PortraitDisplay.ReplaceMaterial(material);
			this.PortraitDisplay.ReplaceReflectionMaterialPath(reflectionMaterialPath);
		}
	}

	public void Unbind()
	{
		if (this.PortraitDisplay != null)
		{
			this.PortraitDisplay.Unbind();
		}
		// Dimmed, ContextMenuShown and ShownTribute are left as they are by Unbind.
		this.WatchingGuiEmpire = null;
		this.InspectedGuiEmpire = null;
		this.EmpireSector = null;
	}

	public void EnableDimming()
	{
		this.Dimmed = true;
	}

	public void DisableDimming()
	{
		this.Dimmed = false;
	}

	public void ShowContextMenu()
	{
		this.ContextMenuShown = true;
	}

	public void HideContextMenu()
	{
		this.ContextMenuShown = false;
	}

	/// <summary>
	/// Null when no tribute is shown; ShowTribute with null has the same effect as HideTribute.
	/// </summary>
	public TributeItem ShownTribute { get; private set; }

	public void ShowTribute(TributeItem tributeItem)
	{
		this.ShownTribute = tributeItem;
	}

	public void HideTribute()
	{
		this.ShownTribute = null;
	}
}
