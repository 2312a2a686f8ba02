using Cyrotor;

/// <summary>
/// A ship shown on a battle card; it belongs to one card at a time.
/// </summary>
public class EncounterPlayShipItem : GuiBehaviour
{
	public EncounterPlayShipCard3D Card { get; set; }

	public IEncounterShipRequestedData ShipData { get; private set; }

	/// <summary>
	/// The ship's place in the group's setup, when the card shows a setup.
	/// </summary>
	public EncounterShipSetup ShipSetup
	{
		get
		{
			return this.ShipData as EncounterShipSetup;
		}
	}

	public StaticString Size
	{
		get
		{
			return (this.ShipData != null && this.ShipData.ShipDesign != null && this.ShipData.ShipDesign.Hull != null) ? this.ShipData.ShipDesign.Hull.Size : StaticString.Empty;
		}
	}

	public void Bind(IEncounterShipRequestedData shipData)
	{
		this.ShipData = shipData;
	}
}
