/*
 * Defines a ship role read from XML and keeps the names of three roles as constants. Its tradable
 * reference is resolved lazily from the tradable database.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

/// <summary>
/// The role a ship design plays (battleship, colonizer, juggernaut...), with the tradable used to
/// price ships of that role.
/// </summary>
public class ShipRoleDefinition : DatatableElement
{
	public static readonly StaticString ShipRoleBattleship = "ShipRoleBattleship";
	public static readonly StaticString ShipRoleJuggernaut = "ShipRoleJuggernaut";
	public static readonly StaticString ShipRoleObliterator = "ShipRoleObliterator";

	private TradableDefinition tradableDefinition;

	[XmlElement("TradableDefinitionReference")]
	public XmlNamedReference TradableDefinitionReference { get; set; }

	[XmlIgnore]
	public TradableDefinition TradableDefinition
	{
		get
		{
			// The lookup is tried again on each read until it succeeds, so a missing database or
			// name only yields null for that read.
			if (this.tradableDefinition == null && this.TradableDefinitionReference != null && !StaticString.IsNullOrEmpty(this.TradableDefinitionReference.Name))
			{
				IDatabase<TradableDefinition> database = Databases.GetDatabase<TradableDefinition>(false);
				if (database != null)
				{
					database.TryGetValue(this.TradableDefinitionReference.Name, out this.tradableDefinition);
				}
			}

			return this.tradableDefinition;
		}
	}
}
