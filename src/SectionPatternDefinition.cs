/*
 * Holds the sections of a ship layout read from XML and checks that their indices are 0 to n-1,
 * each used once. The count and enumeration helpers treat a null array as empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The sections a ship layout is made of. A valid pattern numbers its sections 0..n-1, each once.
/// </summary>
public class SectionPatternDefinition
{
	public SectionPatternDefinition()
	{
		this.Sections = new SectionDefinition[0];
	}

	[XmlElement("Section")]
	public SectionDefinition[] Sections { get; set; }

	public bool IsPatternValid()
	{
		if (this.Sections == null || this.Sections.Length == 0)
		{
			return false;
		}
		// Marks each index as it is seen. Example: indices 1, 0, 2 pass; 0, 0 fails on the repeat;
		// 0, 2 fails because 2 is not below the count of 2.
		bool[] seen = new bool[this.Sections.Length];
		for (int i = 0; i < this.Sections.Length; i++)
		{
			SectionDefinition section = this.Sections[i];
			if (section == null || section.Index < 0 || section.Index >= seen.Length || seen[section.Index])
			{
				return false;
			}
			seen[section.Index] = true;
		}
		return true;
	}

	public int GetSectionsCount()
	{
		return (this.Sections == null) ? 0 : this.Sections.Length;
	}

	public IEnumerable<SectionDefinition> GetSections()
	{
		return this.Sections ?? new SectionDefinition[0];
	}
}
