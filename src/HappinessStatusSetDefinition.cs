using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The happiness statuses a happiness provider goes through, from the lowest (index 0) up; the
/// provider's simulation object carries DefaultClass while the set applies.
/// </summary>
public class HappinessStatusSetDefinition : DatatableElement
{
	public HappinessStatusSetDefinition()
	{
		this.HappinessStatusDefinitions = new HappinessStatusDefinition[0];
	}

	public StaticString DefaultClass { get; set; }

	public HappinessStatusDefinition[] HappinessStatusDefinitions { get; set; }

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		for (int index = 0; index < this.HappinessStatusDefinitions.Length; index++)
		{
			this.HappinessStatusDefinitions[index].Index = index;
		}
	}
}
