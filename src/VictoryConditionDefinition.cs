using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

/// <summary>
/// A way to win the game: the empire that meets its prerequisites wins. Its screen sector shows the
/// empire performance trackers it names.
/// </summary>
public class VictoryConditionDefinition : DatatableElement, IPrerequisiteProvider
{
	private EmpirePerformanceTracker[] visibleEmpirePerformanceTrackers;

	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }

	[XmlIgnore]
	public Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}

	/// <summary>
	/// The formula of an empire's progress toward the victory, from 0 to 1, read on the empire.
	/// </summary>
	[XmlElement("Progress")]
	public string ProgressFormula { get; set; }

	[XmlElement("VisibleEmpirePerformanceTracker")]
	public XmlNamedReference[] VisibleEmpirePerformanceTrackerReferences { get; set; }

	/// <summary>
	/// The trackers named by the data, resolved once; names missing from the database are skipped.
	/// </summary>
	[XmlIgnore]
	public EmpirePerformanceTracker[] VisibleEmpirePerformanceTrackers
	{
		get
		{
			if (this.visibleEmpirePerformanceTrackers == null && this.VisibleEmpirePerformanceTrackerReferences != null)
			{
				IDatabase<EmpirePerformanceTracker> database = Databases.GetDatabase<EmpirePerformanceTracker>(false);
				System.Collections.Generic.List<EmpirePerformanceTracker> trackers = new System.Collections.Generic.List<EmpirePerformanceTracker>();
				for (int i = 0; i < this.VisibleEmpirePerformanceTrackerReferences.Length; i++)
				{
					EmpirePerformanceTracker tracker;
					if (database != null && database.TryGetValue(this.VisibleEmpirePerformanceTrackerReferences[i].Name, out tracker))
					{
						trackers.Add(tracker);
					}
				}

				this.visibleEmpirePerformanceTrackers = trackers.ToArray();
			}

			return this.visibleEmpirePerformanceTrackers;
		}
	}
}
