using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Datatable description of a politics (a political leaning of populations).
/// </summary>
public class PoliticsDefinition : DatatableElement
{
	public static readonly StaticString NeutralPolitics = new StaticString("PoliticsNeutral");

	public bool IsNeutral
	{
		get
		{
			return this.Name == PoliticsDefinition.NeutralPolitics;
		}
	}
}
