using System.Collections.Generic;

/// <summary>
/// One of the alternatives a diplomatic contract offers: the terms signed together if it is chosen.
/// </summary>
public class DiplomaticOption
{
	public DiplomaticOption()
	{
		this.Terms = new List<DiplomaticTerm>();
	}

	public List<DiplomaticTerm> Terms { get; private set; }

	public DiplomaticOption Clone()
	{
		DiplomaticOption clone = new DiplomaticOption();
		for (int index = 0; index < this.Terms.Count; index++)
		{
			clone.Terms.Add(this.Terms[index].Clone());
		}
		return clone;
	}
}
