/*
 * Filters a pattern's ranks by level after resolving its XML rank references into a cached array,
 * and checks the pattern's prerequisites.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

/// <summary>
/// A set of ranks offered to the entities that meet its prerequisites; the ranks valid for a level
/// are the ones given.
/// </summary>
public class RankPatternDefinition : DatatableElement, IPrerequisiteProvider
{
	/// <summary>
	/// Cache handed by ref to the reference resolver; when it stays null, the enumeration ends
	/// empty.
	/// </summary>
	private RankDefinition[] ranks;

	[XmlElement("RankReference")]
	public XmlNamedReference[] XmlSerializableRankReferences { get; set; }

	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	public bool CheckPrerequisites(PrerequisiteContext context)
	{
		// Null or empty prerequisites let every context pass; the helper is called only otherwise.
		return this.Prerequisites == null || this.Prerequisites.Length == 0 || PrerequisiteHelper.CheckPrerequisites(context, this);
	}

	public IEnumerable<RankDefinition> GetAvailableRanks(int level)
	{
		// Runs on first enumeration, not on the call, since this method is an iterator.
		XmlNamedReference.GetInstancesFromXmlReferences(this.XmlSerializableRankReferences, ref this.ranks);
		if (this.ranks == null)
		{
			yield break;
		}
		for (int i = 0; i < this.ranks.Length; i++)
		{
			// Null slots are skipped; a rank with MinimumLevel 2 and MaximumLevel -1 is yielded
			// for level 5 but not for level 1.
			if (this.ranks[i] != null && this.ranks[i].IsLevelValid(level))
			{
				yield return this.ranks[i];
			}
		}
	}
}
