using System;
using System.Globalization;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Holds during a period of the calendar year (e.g. a seasonal event), given as "MM-dd" start and
/// end days; a period may run over the new year.
/// </summary>
public class DatePrerequisite : Prerequisite
{
	public DatePrerequisite()
	{
	}

	[XmlAttribute("Start")]
	public string Start { get; set; }

	[XmlAttribute("End")]
	public string End { get; set; }

	public override bool Check(PrerequisiteContext context)
	{
		int today = DatePrerequisite.ToDayKey(DateTime.Today.Month, DateTime.Today.Day);
		int start = DatePrerequisite.Parse(this.Start, 0);
		int end = DatePrerequisite.Parse(this.End, 1231);
		bool inPeriod = (start <= end) ? (today >= start && today <= end) : (today >= start || today <= end);
		return inPeriod;
	}

	private static int ToDayKey(int month, int day)
	{
		return month * 100 + day;
	}

	private static int Parse(string monthDay, int fallback)
	{
		DateTime date;
		if (string.IsNullOrEmpty(monthDay) || !DateTime.TryParseExact(monthDay, "MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
		{
			return fallback;
		}
		return DatePrerequisite.ToDayKey(date.Month, date.Day);
	}
}
