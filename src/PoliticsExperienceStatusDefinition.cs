using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A grade of a politics' experience, covering a range of experience as a fraction of the maximum
/// (from Minimum included to Maximum excluded; a Maximum of 1 includes 1).
/// </summary>
public class PoliticsExperienceStatusDefinition : DatatableElement
{
	public static readonly StaticString MinimalExperienceName = "PoliticsExperienceStatusMinimal";

	[XmlAttribute("Minimum")]
	public float Minimum { get; set; }

	[XmlAttribute("Maximum")]
	public float Maximum { get; set; }

	public bool InRange(float normalizedValue)
	{
		return normalizedValue >= this.Minimum && (normalizedValue < this.Maximum || (this.Maximum >= 1f && normalizedValue <= this.Maximum));
	}
}
