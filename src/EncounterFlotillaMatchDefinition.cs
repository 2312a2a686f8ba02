using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// How two facing flotillas fight, by the range each prefers: the room the fight takes and the path
/// each side follows in it. A match read for (A, B) also serves (B, A), reversed.
/// </summary>
public class EncounterFlotillaMatchDefinition : DatatableElement
{
	public EncounterFlotillaMatchDefinition()
	{
		this.AttackerPath = new Vector3[0];
		this.DefenderPath = new Vector3[0];
	}

	[XmlIgnore]
	public StaticString AttackerRangeName { get; set; }

	[XmlAttribute("AttackerRange")]
	public string XmlSerializableAttackerRangeName
	{
		get
		{
			return ((object)this.AttackerRangeName != null) ? this.AttackerRangeName.ToString() : null;
		}

		set
		{
			this.AttackerRangeName = string.IsNullOrEmpty(value) ? null : new StaticString(value);
		}
	}

	[XmlIgnore]
	public StaticString DefenderRangeName { get; set; }

	[XmlAttribute("DefenderRange")]
	public string XmlSerializableDefenderRangeName
	{
		get
		{
			return ((object)this.DefenderRangeName != null) ? this.DefenderRangeName.ToString() : null;
		}

		set
		{
			this.DefenderRangeName = string.IsNullOrEmpty(value) ? null : new StaticString(value);
		}
	}

	/// <summary>
	/// The room the fight takes, centered on the match's position.
	/// </summary>
	public Vector3 Size { get; set; }

	[XmlArrayItem("Point")]
	public Vector3[] AttackerPath { get; set; }

	[XmlArrayItem("Point")]
	public Vector3[] DefenderPath { get; set; }

	/// <summary>
	/// The match for the two ranges (a missing flotilla has no range); reverse is true when it was
	/// read with the sides swapped.
	/// </summary>
	public static EncounterFlotillaMatchDefinition GetMatchFromFlotillaOptimalRanges(StaticString attackerRangeName, StaticString defenderRangeName, out bool reverse)
	{
		reverse = false;
		IDatabase<EncounterFlotillaMatchDefinition> database = Databases.GetDatabase<EncounterFlotillaMatchDefinition>(false);
		if (database == null)
		{
			return null;
		}

		foreach (EncounterFlotillaMatchDefinition matchDefinition in database)
		{
			if (matchDefinition.AttackerRangeName == attackerRangeName && matchDefinition.DefenderRangeName == defenderRangeName)
			{
				return matchDefinition;
			}
		}

		foreach (EncounterFlotillaMatchDefinition matchDefinition in database)
		{
			if (matchDefinition.AttackerRangeName == defenderRangeName && matchDefinition.DefenderRangeName == attackerRangeName)
			{
				reverse = true;
				return matchDefinition;
			}
		}

		return null;
	}
}
