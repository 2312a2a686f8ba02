using System;

/// <summary>
/// Raised when the colony an outpost migrates from changes (either may be null).
/// </summary>
public class OutpostMigrationSourceChangedEventArgs : EventArgs
{
	public OutpostMigrationSourceChangedEventArgs(ColonizedStarSystem previousSource, ColonizedStarSystem source)
	{
		this.PreviousSource = previousSource;
		this.Source = source;
	}

	public ColonizedStarSystem PreviousSource { get; private set; }

	public ColonizedStarSystem Source { get; private set; }
}
