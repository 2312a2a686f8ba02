public interface IMedalHolder
{
	void AddMedal(MedalDefinition medalDefinition);
}
