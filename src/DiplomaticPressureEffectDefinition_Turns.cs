/// <summary>
/// A diplomatic pressure that lasts a number of turns (scaled by the game speed by its users).
/// </summary>
public class DiplomaticPressureEffectDefinition_Turns : DiplomaticPressureEffectDefinition
{
	public int Duration { get; set; }
}
