/*
 * Adapts a colonized star system to the system defense provider interface by passing every value
 * on to a GuiColonizedStarSystem built once in the constructor. The wrapper is built only for a
 * non-null system. The citadel values and GetCitadelTroopCount return zero when the wrapper is
 * missing. Defense stock, max, net, ratio, troop count and FormatTroops read the wrapper directly,
 * so they need a system to have been supplied.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiSystemDefense : GuiWrapper, ISystemDefenseProvider
{
	public GuiSystemDefense(ColonizedStarSystem colonizedStarSystem, string guiElementName) : base(guiElementName)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		// A null system gets no wrapper, so GuiColonizedStarSystem stays null unless it is set
		// later through its public setter.
		if (this.ColonizedStarSystem != null)
		{
			this.GuiColonizedStarSystem = new GuiColonizedStarSystem(this.ColonizedStarSystem);
		}
	}

	public ColonizedStarSystem ColonizedStarSystem { get; set; }

	public GuiColonizedStarSystem GuiColonizedStarSystem { get; set; }

	public override string TooltipClass
	{
		get
		{
			return "SystemDefense";
		}
	}

	public float DefenseStock
	{
		get
		{
			return this.GuiColonizedStarSystem.DefenseStock;
		}
	}

	public float DefenseMax
	{
		get
		{
			return this.GuiColonizedStarSystem.DefenseMax;
		}
	}

	public float DefenseNet
	{
		get
		{
			return this.GuiColonizedStarSystem.DefenseNet;
		}
	}

	public float DefenseRatio
	{
		get
		{
			return this.GuiColonizedStarSystem.DefenseRatio;
		}
	}

	public float CitadelDefenseStock
	{
		get
		{
			// Each citadel member checks for the wrapper first, so a defense without a wrapper
			// reads as zero citadel stock, max, net and ratio.
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.CitadelDefenseStock;
			}
			return 0f;
		}
	}

	public float CitadelDefenseMax
	{
		get
		{
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.CitadelDefenseMax;
			}
			return 0f;
		}
	}

	public float CitadelDefenseNet
	{
		get
		{
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.CitadelDefenseNet;
			}
			return 0f;
		}
	}

	public float CitadelDefenseRatio
	{
		get
		{
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.CitadelDefenseRatio;
			}
			return 0f;
		}
	}

	public int GetTroopCount(GroundBattleTroopType troopType)
	{
		return this.GuiColonizedStarSystem.GetTroopCount(troopType);
	}
	
	public int GetCitadelTroopCount(GroundBattleTroopType troopType)
	{
		if (this.GuiColonizedStarSystem != null)
		{
			return this.GuiColonizedStarSystem.GetCitadelTroopCount(troopType);
		}
		return 0;
	}

	public string FormatTroops()
	{
		return this.GuiColonizedStarSystem.FormatTroops();
	}
}
