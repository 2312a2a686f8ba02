using System.Collections;
using Cyrotor.Unity.Framework;

public partial class DepartmentOfTheInterior
{
	/// <summary>
	/// The planets' reserves belong to the galaxy, not to an empire, and must move once a turn: the
	/// first empire's department moves them, before its own late resource collection, and the other
	/// empires run their turn end passes after it.
	/// </summary>
	private void RegisterPlanetReservesPass()
	{
		if (this.empire.Index == 0)
		{
			this.empire.RegisterPass("GameClientState_Turn_End", "UpdatePlanetReserves", this.GameClientState_Turn_End_UpdatePlanetReserves);
		}
	}

	/// <summary>
	/// Each planet's reserve stocks take their per turn amount within their limits, and the
	/// reserve level descriptors follow the new stocks.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UpdatePlanetReserves(string context, string name)
	{
		GalaxyManager galaxyManager = Services.GetService<IGalaxyManagementService>() as GalaxyManager;
		if (galaxyManager != null)
		{
			galaxyManager.ClientEndTurn();
		}
		yield break;
	}
}
