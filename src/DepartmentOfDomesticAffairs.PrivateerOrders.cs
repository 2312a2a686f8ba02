/*
 * Handles the order that makes a fleet privateer. The preprocessor checks that the fleet exists,
 * belongs to this empire and is not already privateering, and logs a warning for each refusal. The
 * processor looks the fleet up again and only sets its flag. Both go through
 * GetFleetForPrivateers, which gives null when the repository service is missing or holds no fleet
 * under that GUID.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

[OrderProcessor(typeof(OrderTurnOnPrivateers), "TurnOnPrivateers")]
public partial class DepartmentOfDomesticAffairs
{
	private Fleet GetFleetForPrivateers(ulong fleetGuid)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Fleet fleet;
		return (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue<Fleet>(fleetGuid, out fleet)) ? fleet : null;
	}

	private bool TurnOnPrivateersPreprocessor(OrderTurnOnPrivateers order)
	{
		Fleet fleet = this.GetFleetForPrivateers(order.FleetGuid);
		if (fleet == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve fleet #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.FleetGuid
			});
			return false;
		}
		if (fleet.Empire != this.empire)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: fleet #{2} belongs to another empire", new object[]
			{
				this.empire,
				order.GetType(),
				order.FleetGuid
			});
			return false;
		}
		if (fleet.IsPrivateering)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: fleet #{2} is already privateering", new object[]
			{
				this.empire,
				order.GetType(),
				order.FleetGuid
			});
			return false;
		}
		return true;
	}

	private IEnumerator TurnOnPrivateersProcessor(OrderTurnOnPrivateers order)
	{
		// The processor does its own lookup rather than reusing the preprocessor's. A fleet that
		// disappears between the two steps is logged as an error, not a warning.
		Fleet fleet = this.GetFleetForPrivateers(order.FleetGuid);
		if (fleet == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve fleet #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.FleetGuid
			});
			yield break;
		}
		// Setting the flag is the processor's whole effect. The ownership and already-privateering
		// checks are left to the preprocessor.
		fleet.IsPrivateering = true;
		yield break;
	}
}
