/// <summary>
/// Holds a list of medals; AddMedal takes a medal definition rather than a medal.
/// </summary>
public interface IMedalHolder
{
	System.Collections.Generic.List<Medal> Medals { get; }

	void AddMedal(MedalDefinition medalDefinition);
}
