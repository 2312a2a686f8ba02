using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Upgrades a design to the best modules its empire has: each module is replaced by the highest
/// level module of the same family whose prerequisites the empire meets. The new revision keeps
/// the design's model.
/// </summary>
public static class ShipDesignAutoUpgradeExtention
{
	public static bool CanAutoUpgradeShipDesign(ShipDesign shipDesign)
	{
		StaticString[] layout;
		return ShipDesignAutoUpgradeExtention.TryGetUpgradedLayout(shipDesign, out layout);
	}

	public static void AutoUpgradeShipDesign(ShipDesign shipDesign, PlayerController playerController, bool incrementDisplayedRevision)
	{
		StaticString[] layout;
		if (playerController == null || !ShipDesignAutoUpgradeExtention.TryGetUpgradedLayout(shipDesign, out layout))
		{
			return;
		}
		OrderCreateShipDesign order = new OrderCreateShipDesign(shipDesign.Empire.Index, shipDesign.Hull.Name, shipDesign.Role.Name, layout, shipDesign.Model);
		order.DefaultName = shipDesign.DefaultName;
		order.UserName = shipDesign.UserName;
		order.Tags = shipDesign.Tags;
		order.Hidden = shipDesign.Hidden;
		order.Editable = shipDesign.Editable;
		order.IncrementDisplayedRevision = incrementDisplayedRevision;
		playerController.PostOrder(order);
	}

	/// <summary>
	/// The module names of the upgraded layout; false when no slot gets a better module.
	/// </summary>
	private static bool TryGetUpgradedLayout(ShipDesign shipDesign, out StaticString[] layout)
	{
		layout = null;
		if (shipDesign == null || shipDesign.Empire == null || shipDesign.Hull == null || shipDesign.Role == null || shipDesign.Layout == null)
		{
			return false;
		}
		IDatabase<ModuleDefinition> database = Databases.GetDatabase<ModuleDefinition>(false);
		if (database == null)
		{
			return false;
		}
		bool upgraded = false;
		List<Slot> slots = shipDesign.Layout.Slots;
		layout = new StaticString[slots.Count];
		for (int i = 0; i < slots.Count; i++)
		{
			ModuleDefinition module = slots[i].ModuleDefinition;
			if (module == null)
			{
				layout[i] = StaticString.Empty;
				continue;
			}
			ModuleDefinition best = module;
			if (!string.IsNullOrEmpty(module.Family))
			{
				foreach (ModuleDefinition candidate in database.GetValues())
				{
					if (candidate.Family == module.Family && candidate.Level > best.Level && !candidate.IsHidden && ShipDesignAutoUpgradeExtention.MeetsPrerequisites(shipDesign.Empire, candidate))
					{
						best = candidate;
					}
				}
			}
			upgraded |= best != module;
			layout[i] = best.Name;
		}
		return upgraded;
	}

	private static bool MeetsPrerequisites(Empire empire, ModuleDefinition module)
	{
		if (module.Prerequisites == null)
		{
			return true;
		}
		for (int i = 0; i < module.Prerequisites.Length; i++)
		{
			if (!PrerequisiteHelper.CheckPrerequisite(empire.SimulationObject, module.Prerequisites[i]))
			{
				return false;
			}
		}
		return true;
	}
}
