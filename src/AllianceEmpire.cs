using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// An empire's membership in an alliance, with the turn it joined. Saved with the empire's index;
/// read back, the empire is the game's of that index.
/// </summary>
public class AllianceEmpire : ISerializable
{
	// For the serializer.
	private AllianceEmpire()
	{
	}

	public AllianceEmpire(Empire empire, int joinTurn)
	{
		this.Empire = empire;
		this.JoinTurn = joinTurn;
	}

	public Empire Empire { get; private set; }

	public int JoinTurn { get; private set; }

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		int empireIndex = serializer.SerializeAttribute<int>("EmpireIndex", (this.Empire != null) ? this.Empire.Index : -1);
		this.JoinTurn = serializer.SerializeAttribute<int>("JoinTurn", this.JoinTurn);
		IGameService gameService = Services.GetService<IGameService>();
		if (serializer.Mode == Serializer.SerializationMode.Read && empireIndex >= 0 && gameService != null && gameService.Game != null)
		{
			this.Empire = ((Game)gameService.Game).Empires[empireIndex];
		}
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
