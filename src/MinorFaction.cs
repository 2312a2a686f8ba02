using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A faction of the galaxy's minor empires: its trait gives the descriptors its empires carry, and its
/// luxury resource is what the costs of diplomatic actions towards it are paid in.
/// </summary>
public class MinorFaction : Faction, ICostResourceNameProvider
{
	[XmlElement("LuxuryResource")]
	public string LuxuryResourceName { get; set; }

	[XmlIgnore]
	public StaticString ResourceName
	{
		get
		{
			return this.LuxuryResourceName;
		}
	}

	[XmlElement("MinorTrait")]
	public string MinorTraitName { get; set; }

	[XmlIgnore]
	public FactionTrait MinorTrait { get; set; }

	/// <summary>
	/// Resolves the minor trait by name in the trait database.
	/// </summary>
	public void Load()
	{
		if (this.MinorTrait != null || string.IsNullOrEmpty(this.MinorTraitName))
		{
			return;
		}
		IDatabase<FactionTrait> database = Databases.GetDatabase<FactionTrait>(false);
		FactionTrait minorTrait;
		if (database != null && database.TryGetValue(this.MinorTraitName, out minorTrait))
		{
			this.MinorTrait = minorTrait;
		}
	}
}
