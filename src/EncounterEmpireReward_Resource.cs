using System.IO;
using Cyrotor;

/// <summary>
/// An amount of a resource a battle gives a group's empire, put into its treasury.
/// </summary>
public class EncounterEmpireReward_Resource : EncounterEmpireReward
{
	protected EncounterEmpireReward_Resource()
	{
	}

	public EncounterEmpireReward_Resource(GameEntityGUID groupEncounterGUID, StaticString resourceName, float amount)
		: base(groupEncounterGUID)
	{
		this.ResourceName = resourceName;
		this.Amount = amount;
	}

	public StaticString ResourceName { get; private set; }

	public float Amount { get; private set; }

	// The treasury is changed where the report is applied to the game, on each client.
	public override void ClientApplyReward(Empire empire, Encounter encounter)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury != null && this.Amount != 0f)
		{
			departmentOfTheTreasury.TryTransferResources(empire, this.ResourceName, this.Amount);
		}
	}

	public override void ServerApplyReward(Empire empire, Encounter encounter)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ResourceName.ToString());
		writer.Write(this.Amount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ResourceName = new StaticString(reader.ReadString());
		this.Amount = reader.ReadSingle();
	}
}
