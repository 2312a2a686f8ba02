/// <summary>
/// Names of music layers, from outgame and ambiance to battle and election.
/// </summary>
public enum MusicLayerName
{
	Outgame,
	Ambiance,
	Special,
	Jingle,
	GroundBattle,
	Battle,
	Election
}
