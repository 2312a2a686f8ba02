/*
 * Rebuilds its list of action items on each Bind and refreshes them whenever the window is marked
 * dirty. A started action feeds back into that cycle, and the close callback hides the window.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// The game's modal window of diplomacy with the pirates: one item for each action the game offers
/// toward them, bound to the player's empire.
/// </summary>
public class PirateDiplomacyModalWindow : GuiModalWindow
{
	public AgeTransform ActionsTable;

	public Transform ActionItemPrefab;

	public PirateEmpire PirateEmpire { get; private set; }

	public void Bind(PirateEmpire pirateEmpire)
	{
		this.PirateEmpire = pirateEmpire;
		// Old items are unbound before they are destroyed, so none of them keeps its previous
		// binding.
		foreach (PirateDiplomacyActionItem existingActionItem in this.ActionsTable.GetChildren<PirateDiplomacyActionItem>())
		{
			existingActionItem.Unbind();
		}
		this.ActionsTable.DestroyAllChildren();
		foreach (EntityActionDefinition definition in Databases.GetDatabase<EntityActionDefinition>(false).GetValues())
		{
			PirateDiplomaticActionDefinition pirateDiplomaticActionDefinition = definition as PirateDiplomaticActionDefinition;
			if (pirateDiplomaticActionDefinition != null)
			{
				// Each item is named after its definition.
				PirateDiplomacyActionItem newActionItem = this.ActionsTable.InstantiateChild<PirateDiplomacyActionItem>(this.ActionItemPrefab, definition.Name);
				newActionItem.Bind(pirateDiplomaticActionDefinition, pirateEmpire, Gui.PlayerEmpire, base.gameObject);
			}
		}
		// Marking the window dirty lets the next refresh fill the new items through
		// RefreshContent.
		this.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		foreach (PirateDiplomacyActionItem actionItem in this.ActionsTable.GetChildren<PirateDiplomacyActionItem>())
		{
			actionItem.RefreshContent();
		}
	}

	private void OnEntityActionStartedCb(PirateDiplomacyActionItem item)
	{
		// A started action only marks the window dirty, so every item refreshes on the next pass.
		this.Dirty = true;
	}

	private void OnCloseCb(GameObject obj = null)
	{
		this.Hide(false);
	}
}
