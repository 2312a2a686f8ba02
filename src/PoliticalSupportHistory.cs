using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// The senate's support records of the current election cycle, oldest first; a new cycle starts its own history.
/// </summary>
public class PoliticalSupportHistory
{
	private readonly List<PoliticalSupportHistoryRecord> records = new List<PoliticalSupportHistoryRecord>();

	public PoliticalSupportHistory()
	{
		this.Records = this.records.AsReadOnly();
	}

	public ReadOnlyCollection<PoliticalSupportHistoryRecord> Records { get; private set; }

	public void AddRecord(PoliticalSupportHistoryRecord record, int turnsBetweenElections)
	{
		if (this.records.Count >= turnsBetweenElections)
		{
			this.records.Clear();
		}
		this.records.Add(record);
	}
}
