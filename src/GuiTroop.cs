/*
 * Wraps one empire's ground-battle troop type for display, pairing GUI lookups with stat values
 * read from the empire's simulation properties. The constructors build two element names from the
 * troop type. The first is specific to the empire's faction affinity and is used for the title and
 * main image. The second is shared across affinities and is used for the common image and symbol.
 * Each stat getter formats an empire property name with the troop type's enum name and reads it on
 * every access, so values follow the empire's current modifiers.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTroop : GuiWrapper, ITroopInfoProvider
{
	/// <summary>
	/// Chains to the two-argument constructor first, so both element names exist before the side
	/// flags are set; that other constructor leaves both flags false.
	/// </summary>
	public GuiTroop(Empire empire, GroundBattleTroopType type, bool isAttacker, bool isOnLeft)
		: this(empire, type)
	{
		IsAttacker = isAttacker;
		IsOnLeft = isOnLeft;
	}

	private string guiElementName = string.Empty;

	private string commonGuiElementName = string.Empty;

	/// <summary>
	/// The base wrapper is bound to the faction name, not a troop element, so inherited members
	/// such as Description and SymbolString come from the faction's element.
	/// </summary>
	public GuiTroop(Empire empire, GroundBattleTroopType type)
		: base(empire.Faction.Name)
	{
		this.Empire = empire;
		TroopType = type;
		// For a Tank troop this gives "TroopTank" followed by the affinity name, while the next
		// line gives "TroopTankCommon".
		guiElementName = "Troop" + TroopType + empire.Faction.Affinity.Name;
		commonGuiElementName = "Troop" + TroopType + "Common";
	}

	public Empire Empire { get; private set; }
	public GroundBattleTroopType TroopType { get; private set; }
	public bool IsAttacker { get; private set; }
	public bool IsOnLeft { get; private set; }

	public override string Title
	{
		get
		{
			return Gui.GetTitle(guiElementName);
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryTroop";
		}
	}

	public float MaxHealth
	{
		get
		{
			return Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeMaxHealth, TroopType.ToString()));
		}
	}

	public float MinDamage
	{
		get
		{
			return Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeMinDamages, TroopType.ToString()));
		}
	}

	public float MaxDamage
	{
		get
		{
			return Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeMaxDamages, TroopType.ToString()));
		}
	}

	public float ManPowerCost
	{
		get
		{
			return Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerCost, TroopType.ToString()));
		}
	}

	public float MultiplierAgainstInfantry
	{
		get
		{
			// The format fills two placeholders, this troop's type and the target type, giving the
			// multiplier this troop applies against infantry; the tank and plane getters differ
			// only in the target.
			return Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeDamagesMultiplierAgainstTroopType, TroopType.ToString(), GroundBattleTroopType.Infantry.ToString()));
		}
	}

	public float MultiplierAgainstTank
	{
		get
		{
			return Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeDamagesMultiplierAgainstTroopType, TroopType.ToString(), GroundBattleTroopType.Tank.ToString()));
		}
	}

	public float MultiplierAgainstPlane
	{
		get
		{
			return Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeDamagesMultiplierAgainstTroopType, TroopType.ToString(), GroundBattleTroopType.Plane.ToString()));
		}
	}

	public float ImprovementDestructionBonus
	{
		get
		{
			return Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeImprovementDestructionProbabilityBonus, TroopType.ToString()));
		}
	}

	public float PopulationDestructionBonus
	{
		get
		{
			return Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypePopulationDestructionProbabilityBonus, TroopType.ToString()));
		}
	}

	public string CommonSymbolString
	{
		get
		{
			return Gui.GetSymbolString(commonGuiElementName, false, false);
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "Troop";
		}
	}

	public bool IsUnlocked()
	{
		// Queried from the empire's defense department on each call, not cached, so a newly
		// unlocked type shows at once.
		return Empire.GetAgency<DepartmentOfDefense>().HasUnlockedTroopType(TroopType, null);
	}

	public override Texture2D GetImage(StaticString size)
	{
		return Gui.GetTexture(guiElementName, size, null);
	}

	public Texture2D GetCommonImage(StaticString size)
	{
		return Gui.GetTexture(commonGuiElementName, size, null);
	}
}
