/*
 * Returns its integer Value as a float and never reads the context, so the term is a constant.
 */
using System.Xml.Serialization;

/// <summary>
/// A constant term.
/// </summary>
public class TechnologyHelperOperationInt : TechnologyHelperOperationItem
{
	[XmlAttribute]
	public int Value { get; set; }

	public override float GetValue(TechnologyHelperOperationContext context)
	{
		return (float)this.Value;
	}
}
