using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Rewrites wars when alliances change: allies end up in one war against their common enemies,
/// and an empire leaving its allies gets wars of its own.
/// </summary>
public static class WarInstanceHelper
{
	/// <summary>
	/// The wars the given empires fight are merged into one, the allies on one side and all their
	/// enemies on the other. The new war is queued as an order and the merged wars are listed for
	/// destruction. A single war only gets the missing allies joined to it. False when an empire
	/// would stand on both sides.
	/// </summary>
	public static bool GenerateMergeWarsOrders(int[] empireIndices, Queue<Cyrotor.Unity.Game.Orders.Order> orders, List<GameEntityGUID> warInstancesToDestroy)
	{
		List<WarInstance> wars;
		if (empireIndices == null || empireIndices.Length == 0 || !WarInstanceHelper.TryGetWars(empireIndices, out wars))
		{
			return false;
		}
		HashSet<int> allies = new HashSet<int>(empireIndices);
		if (wars.Count == 0)
		{
			return true;
		}
		WarGroup.Role alliesRole = WarInstanceHelper.GetAlliesGroup(wars[0], allies).GroupRole;
		if (wars.Count == 1)
		{
			WarInstance war = wars[0];
			for (int index = 0; index < empireIndices.Length; index++)
			{
				if (!war.Contains(empireIndices[index]))
				{
					orders.Enqueue(new OrderJoinWarInstance(war.GUID, new WarEmpireDescriptor(empireIndices[index]), alliesRole));
				}
			}
			return true;
		}
		Dictionary<int, WarEmpireDescriptor> alliesDescriptors = new Dictionary<int, WarEmpireDescriptor>();
		Dictionary<int, WarEmpireDescriptor> enemiesDescriptors = new Dictionary<int, WarEmpireDescriptor>();
		foreach (WarInstance war in wars)
		{
			WarGroup alliesGroup = WarInstanceHelper.GetAlliesGroup(war, allies);
			WarGroup enemiesGroup = war.GetOpponentWarGroup(alliesGroup.GroupRole);
			WarInstanceHelper.AddDescriptors(alliesGroup, alliesDescriptors);
			WarInstanceHelper.AddDescriptors(enemiesGroup, enemiesDescriptors);
			warInstancesToDestroy.Add(war.GUID);
		}
		foreach (int empireIndex in empireIndices)
		{
			if (!alliesDescriptors.ContainsKey(empireIndex))
			{
				alliesDescriptors.Add(empireIndex, new WarEmpireDescriptor(empireIndex));
			}
		}
		foreach (int empireIndex in enemiesDescriptors.Keys)
		{
			if (alliesDescriptors.ContainsKey(empireIndex))
			{
				return false;
			}
		}
		OrderCreateWarInstance order = new OrderCreateWarInstance(empireIndices[0]);
		List<WarEmpireDescriptor> alliesList = new List<WarEmpireDescriptor>(alliesDescriptors.Values);
		List<WarEmpireDescriptor> enemiesList = new List<WarEmpireDescriptor>(enemiesDescriptors.Values);
		order.AttackerEmpireDescriptors = (alliesRole == WarGroup.Role.Defender) ? enemiesList : alliesList;
		order.DefenderEmpireDescriptors = (alliesRole == WarGroup.Role.Defender) ? alliesList : enemiesList;
		orders.Enqueue(order);
		return true;
	}

	/// <summary>
	/// Each war the empire fights alongside allies is replaced by the same war without it and, unless
	/// it leaves its wars, by a war of its own against the same enemies.
	/// </summary>
	public static bool GenerateSplitWarsOrders(int empireIndex, Queue<Cyrotor.Unity.Game.Orders.Order> orders, bool leaveWars)
	{
		List<WarInstance> wars;
		if (!WarInstanceHelper.TryGetWars(new int[] { empireIndex }, out wars))
		{
			return false;
		}
		foreach (WarInstance war in wars)
		{
			WarGroup ownGroup = war.GetWarGroup(empireIndex);
			if (ownGroup == null || ownGroup.EmpireCount <= 1)
			{
				continue;
			}
			WarGroup enemiesGroup = war.GetOpponentWarGroup(ownGroup.GroupRole);
			OrderDestroyWarInstance destroyOrder = new OrderDestroyWarInstance(empireIndex);
			destroyOrder.WarInstanceGUID = war.GUID;
			orders.Enqueue(destroyOrder);
			List<WarEmpireDescriptor> remaining = new List<WarEmpireDescriptor>();
			foreach (WarEmpire warEmpire in ownGroup)
			{
				if (warEmpire.EmpireIndex != empireIndex)
				{
					remaining.Add(new WarEmpireDescriptor(warEmpire));
				}
			}
			orders.Enqueue(WarInstanceHelper.CreateWarOrder(empireIndex, ownGroup.GroupRole, remaining, enemiesGroup));
			if (!leaveWars)
			{
				List<WarEmpireDescriptor> alone = new List<WarEmpireDescriptor>();
				alone.Add(new WarEmpireDescriptor(ownGroup.GetWarEmpire(empireIndex)));
				orders.Enqueue(WarInstanceHelper.CreateWarOrder(empireIndex, ownGroup.GroupRole, alone, enemiesGroup));
			}
		}
		return true;
	}

	private static OrderCreateWarInstance CreateWarOrder(int empireIndex, WarGroup.Role role, List<WarEmpireDescriptor> side, WarGroup enemiesGroup)
	{
		List<WarEmpireDescriptor> enemies = new List<WarEmpireDescriptor>();
		foreach (WarEmpire warEmpire in enemiesGroup)
		{
			enemies.Add(new WarEmpireDescriptor(warEmpire));
		}
		OrderCreateWarInstance order = new OrderCreateWarInstance(empireIndex);
		order.AttackerEmpireDescriptors = (role == WarGroup.Role.Defender) ? enemies : side;
		order.DefenderEmpireDescriptors = (role == WarGroup.Role.Defender) ? side : enemies;
		return order;
	}

	// Every war, once, in which one of the empires fights another empire.
	private static bool TryGetWars(int[] empireIndices, out List<WarInstance> wars)
	{
		wars = new List<WarInstance>();
		IDiplomaticWarRepositoryService repository = Services.GetService<IDiplomaticWarRepositoryService>();
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? gameService.Game as Game : null;
		if (repository == null || game == null)
		{
			return false;
		}
		Empire[] empires = game.Empires;
		foreach (int empireIndex in empireIndices)
		{
			if (empireIndex < 0 || empireIndex >= empires.Length)
			{
				return false;
			}
			for (int index = 0; index < empires.Length; index++)
			{
				WarInstance war;
				if (index != empireIndex && repository.TryGetWarInstanceOpposingEmpires(empires[empireIndex], empires[index], out war) && !wars.Contains(war))
				{
					wars.Add(war);
				}
			}
		}
		return true;
	}

	private static WarGroup GetAlliesGroup(WarInstance war, HashSet<int> allies)
	{
		foreach (WarEmpire warEmpire in war.AttackerGroup)
		{
			if (allies.Contains(warEmpire.EmpireIndex))
			{
				return war.AttackerGroup;
			}
		}
		return war.DefenderGroup;
	}

	private static void AddDescriptors(WarGroup group, Dictionary<int, WarEmpireDescriptor> descriptors)
	{
		foreach (WarEmpire warEmpire in group)
		{
			WarEmpireDescriptor descriptor;
			if (descriptors.TryGetValue(warEmpire.EmpireIndex, out descriptor))
			{
				descriptor.Combine(warEmpire);
			}
			else
			{
				descriptors.Add(warEmpire.EmpireIndex, new WarEmpireDescriptor(warEmpire));
			}
		}
	}
}
