using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// What an ion wave did to one empire's ships at a node.
/// </summary>
public class IonWaveReport : DamageReport
{
	private readonly List<DestroyedShipInfo> damagedShips = new List<DestroyedShipInfo>();

	private ReadOnlyCollection<DestroyedShipInfo> readOnlyDamagedShips;

	private bool involvesOtherThanPrivateers;

	public IonWaveReport(GameNode gameNode, int empireIndex) : base(gameNode)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public ReadOnlyCollection<DestroyedShipInfo> DamagedShips
	{
		get
		{
			if (this.readOnlyDamagedShips == null)
			{
				this.readOnlyDamagedShips = this.damagedShips.AsReadOnly();
			}
			return this.readOnlyDamagedShips;
		}
	}

	// True when every ship hit was in a privateering fleet (false for an empty report).
	public bool InvolvesOnlyPrivateers
	{
		get
		{
			return this.damagedShips.Count > 0 && !this.involvesOtherThanPrivateers;
		}
	}

	public override void AddDestroyedShip(Ship ship)
	{
		this.AddShip(ship);
	}

	public override void AddDamagedShip(Ship ship)
	{
		this.AddShip(ship);
	}

	// Lowers the design usage counts raised when the ships were added.
	public override void Release()
	{
		for (int index = 0; index < this.damagedShips.Count; index++)
		{
			this.damagedShips[index].ShipDesign.UsageCount--;
		}
		this.damagedShips.Clear();
	}

	private void AddShip(Ship ship)
	{
		this.damagedShips.Add(new DestroyedShipInfo(ship));
		ship.ShipDesign.UsageCount++;
		Fleet fleet = ship.Garrison as Fleet;
		if (fleet == null || !fleet.IsPrivateering)
		{
			this.involvesOtherThanPrivateers = true;
		}
	}
}
