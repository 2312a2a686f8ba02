// The game's medal awarded to a ship, after its definition.
public class Medal
{
	public Medal(MedalDefinition medalDefinition)
	{
		this.MedalDefinition = medalDefinition;
	}

	public MedalDefinition MedalDefinition { get; private set; }
}
