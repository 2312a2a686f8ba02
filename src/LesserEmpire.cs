using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// An empire without a name of its own: each entity it holds may carry a name registered for it.
/// </summary>
public class LesserEmpire : BasicEmpire
{
	private readonly Dictionary<GameEntityGUID, StaticString> lesserNames = new Dictionary<GameEntityGUID, StaticString>();

	public LesserEmpire(GameEntityGUID guid, StaticString name, Faction faction, int colorIndex) : base(guid, name, faction, colorIndex)
	{
	}

	protected LesserEmpire()
	{
	}

	public void RegisterLesserName(GameEntityGUID contextGUID, StaticString name)
	{
		this.lesserNames[contextGUID] = name;
	}

	// Null when no name was registered for the entity.
	public string GetLesserName(GameEntityGUID contextGUID)
	{
		StaticString name;
		if (this.lesserNames.TryGetValue(contextGUID, out name) && !StaticString.IsNullOrEmpty(name))
		{
			return name.ToString();
		}
		return null;
	}
}
