/*
 * Carries an alliance's new name to one empire, with the alliance itself.
 */
using Cyrotor.Unity.Event;

/// <summary>
/// An alliance was renamed.
/// </summary>
public class EventAllianceRenamed : EmpireEvent
{
	public EventAllianceRenamed(Empire empire, Alliance alliance, string localizedName) : base(empire)
	{
		this.Alliance = alliance;
		this.LocalizedName = localizedName;
	}

	public Alliance Alliance { get; private set; }

	/// <summary>
	/// Kept as passed in; the event does not localize it.
	/// </summary>
	public string LocalizedName { get; private set; }
}
