using UnityEngine;

/// <summary>
/// Two flotillas of the same index facing each other (one side may be empty), where they fight
/// and the paths they follow.
/// </summary>
public class EncounterFlotillaMatch
{
	public EncounterFlotillaMatch(EncounterFlotillaMatchDefinition definition, bool reverse, EncounterFlotilla attacker, EncounterFlotilla defender)
	{
		this.Definition = definition;
		this.Reverse = reverse;
		this.Attacker = attacker;
		this.Defender = defender;
		this.Bounds = new Bounds(Vector3.zero, definition.Size);
		this.AttackerTrajectory = new EncounterTrajectory(reverse ? definition.DefenderPath : definition.AttackerPath);
		this.DefenderTrajectory = new EncounterTrajectory(reverse ? definition.AttackerPath : definition.DefenderPath);
	}

	public EncounterFlotilla Attacker { get; private set; }

	public EncounterTrajectory AttackerTrajectory { get; private set; }

	public Bounds Bounds { get; private set; }

	public EncounterFlotillaMatchDefinition Definition { get; private set; }

	public EncounterFlotilla Defender { get; private set; }

	public EncounterTrajectory DefenderTrajectory { get; private set; }

	public bool Reverse { get; private set; }

	/// <summary>
	/// Moves the match, and with updateTrajectories its paths along with it.
	/// </summary>
	public void SetPosition(Vector3 position, bool updateTrajectories)
	{
		this.Bounds = new Bounds(position, this.Bounds.size);
		if (updateTrajectories)
		{
			this.AttackerTrajectory.SetOrigin(position);
			this.DefenderTrajectory.SetOrigin(position);
		}
	}
}
