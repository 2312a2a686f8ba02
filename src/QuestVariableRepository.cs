using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// Quest variables kept by name outside of any one quest, so that quests can share them.
/// </summary>
public class QuestVariableRepository
{
	private readonly Dictionary<StaticString, QuestVariable> variables = new Dictionary<StaticString, QuestVariable>();

	public bool TryGetValue(StaticString name, out QuestVariable variable)
	{
		return this.variables.TryGetValue(name, out variable);
	}

	public void Set(QuestVariable variable)
	{
		this.variables[variable.Name] = variable;
	}

	// Drops the variables a load left without a value.
	public void Load()
	{
		List<StaticString> empty = new List<StaticString>();
		foreach (KeyValuePair<StaticString, QuestVariable> pair in this.variables)
		{
			if (pair.Value == null || pair.Value.Object == null)
			{
				empty.Add(pair.Key);
			}
		}
		for (int index = 0; index < empty.Count; index++)
		{
			this.variables.Remove(empty[index]);
		}
	}
}
