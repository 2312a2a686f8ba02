/*
 * Defines a data-table entry that maps a minimum number of relation points to a named pirate
 * relation state. Entries sort with the highest threshold first. PostDeserialization logs an entry
 * whose state name is empty.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;

public class PirateRelationThresholdDefinition : DatatableElement, IComparable, IComparable<PirateRelationThresholdDefinition>
{
	[XmlAttribute]
	public int MinimumRelationPoints { get; private set; }

	[XmlIgnore]
	public StaticString RelationStateName { get; private set; }

	[XmlAttribute("RelationState")]
	public string XmlSerializableRelationStateName
	{
		get
		{
			return RelationStateName;
		}
		private set
		{
			RelationStateName = value;
		}
	}

	[XmlAttribute]
	[DefaultValue(false)]
	public bool BestRelationOnly { get; private set; }

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (StaticString.IsNullOrEmpty(RelationStateName))
		{
			Data.LogError("{0} {1} has an invalid RelationStateName", new object[2] { GetType(), Name });
		}
	}

	public int CompareTo(object other)
	{
		// The cast means an argument of any other type throws an InvalidCastException.
		return CompareTo((PirateRelationThresholdDefinition)other);
	}

	public int CompareTo(PirateRelationThresholdDefinition other)
	{
		if (MinimumRelationPoints == other.MinimumRelationPoints)
		{
			if (BestRelationOnly && !other.BestRelationOnly)
			{
				return -1;
			}
			if (!BestRelationOnly && other.BestRelationOnly)
			{
				return 1;
			}
			return 0;
		}
		// The negation sorts in descending order, so thresholds of 10 and 50 order as 50 and then
		// 10. On equal points, a BestRelationOnly entry sorts ahead of one without that flag.
		return -MinimumRelationPoints.CompareTo(other.MinimumRelationPoints);
	}
}
