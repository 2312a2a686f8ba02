/// <summary>
/// Indexes LOD contexts: default, three asteroid sizes, and two turret sizes at three visibility
/// levels each.
/// </summary>
public enum LodContextIndex
{
	Default,
	SmallAsteroid,
	MediumAsteroid,
	LargeAsteroid,
	SmallLessVisibleTurret,
	SmallTurret,
	SmallVeryVisibleTurret,
	MediumLessVisibleTurret,
	MediumTurret,
	MediumVeryVisibleTurret
}
