using UnityEngine;

/// <summary>
/// The formation the squadrons of a ship follow: it stays with its owner ship, at the radius its
/// definition gives, and is moved on every update.
/// </summary>
public class SquadronMetaFormation : ISquadronFormation
{
	public SquadronMetaFormation(SquadronMetaFormationDefinition definition, ISquadronMotionTarget owner)
	{
		this.Definition = definition;
		this.Owner = owner;
		this.Update();
	}

	public SquadronMetaFormationDefinition Definition { get; private set; }

	public ISquadronMotionTarget Owner { get; private set; }

	public Vector3 Position { get; private set; }

	public Quaternion Rotation { get; private set; }

	public void Update()
	{
		if (this.Owner == null)
		{
			return;
		}

		float radius = (this.Definition != null) ? this.Definition.Radius : 0f;
		this.Rotation = this.Owner.Rotation;
		this.Position = this.Owner.Position + this.Owner.Rotation * new Vector3(0f, 0f, -radius);
	}
}
