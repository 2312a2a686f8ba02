using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A turret of a ship model: its type names the hatch prefab put under it; the shots it is
/// ordered are kept until cleared.
/// </summary>
public class GalaxyModuleTurret : GalaxyModule, IGalaxyModuleTurret
{
	public string TurretType = string.Empty;

	[SerializeField]
	private int orderOfAppearance;

	private readonly List<double> shootOrderTimes = new List<double>();

	public int OrderOfAppearance
	{
		get
		{
			return this.orderOfAppearance;
		}
	}

	public GameObject InstanciedTurret { get; private set; }

	public string Name
	{
		get
		{
			return this.name;
		}
	}

	public void ClearAllShootOrder()
	{
		this.shootOrderTimes.Clear();
	}

	// Puts the hatch under the turret unless one is there already.
	public void SpawnHatchIFN(GameObject hatchPrefab)
	{
		if (this.InstanciedTurret != null || hatchPrefab == null)
		{
			return;
		}
		this.InstanciedTurret = UnityEngine.Object.Instantiate(hatchPrefab, this.transform, false);
	}
}
