using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// The senate's support records, oldest first, keeping at most the last MaxRecordCount turns.
/// </summary>
public class PoliticalSupportHistory
{
	public const int MaxRecordCount = 20;

	private readonly List<PoliticalSupportHistoryRecord> records = new List<PoliticalSupportHistoryRecord>();

	public PoliticalSupportHistory()
	{
		this.Records = this.records.AsReadOnly();
	}

	public ReadOnlyCollection<PoliticalSupportHistoryRecord> Records { get; private set; }

	public void AddRecord(PoliticalSupportHistoryRecord record)
	{
		this.records.Add(record);
		if (this.records.Count > PoliticalSupportHistory.MaxRecordCount)
		{
			this.records.RemoveAt(0);
		}
	}
}
