/// <summary>
/// Discovers for the empire the other curiosities of the curiosity's node.
/// </summary>
public class CuriosityEffectDefinition_RevealCuriosities : CuriosityEffectDefinition
{
	public override CuriosityEffectInfo Apply(Empire empire, Curiosity curiosity, int applicationSeed, int effectIndex)
	{
		// The node comes from the planet controller, so a curiosity not on a planet reveals
		// nothing.
		StarSystemNode node = curiosity.GetNode();
		if (node == null || node.Planets == null)
		{
			return null;
		}
		int revealed = 0;
		for (int planetIndex = 0; planetIndex < node.Planets.Count; planetIndex++)
		{
			Planet planet = node.Planets[planetIndex];
			for (int index = 0; index < planet.Curiosities.Count; index++)
			{
				Curiosity other = planet.Curiosities[index];
				if (other != curiosity && !other.IsDiscoveredBy(empire))
				{
					// Each revealed curiosity runs its own effect through Discover with its own
					// seed: base 100 with effect index 2 gives 103 for the first, 104 for the
					// second.
					other.Discover(new Empire[] { empire }, applicationSeed + effectIndex + revealed + 1);
					revealed++;
				}
			}
		}
		return (revealed > 0) ? new CuriosityEffectInfo_Reveal(revealed) : null;
	}
}
