using System;

public class SystemWhichInfluencesChangeEventArgs : EventArgs
{
	public SystemWhichInfluencesChangeEventArgs(ColonizedStarSystem systemWhichInfluenced, ColonizedStarSystem systemWhichInfluences)
	{
		this.SystemWhichInfluenced = systemWhichInfluenced;
		this.SystemWhichInfluences = systemWhichInfluences;
	}

	/// <summary>
	/// The system that influenced the node before the change; null when none did.
	/// </summary>
	public ColonizedStarSystem SystemWhichInfluenced { get; private set; }

	/// <summary>
	/// The system that influences the node now; null when none does.
	/// </summary>
	public ColonizedStarSystem SystemWhichInfluences { get; private set; }
}
