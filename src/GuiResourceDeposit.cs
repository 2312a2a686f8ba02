// The game's GUI wrapper around a planet's resource deposit (plain or colonized).
using System.Collections.Generic;

public class GuiResourceDeposit
{
	public GuiResourceDeposit(ResourceDeposit resourceDeposit)
	{
		this.ResourceDeposit = resourceDeposit;
		this.Planet = resourceDeposit.Planet;
		this.Definition = resourceDeposit.Definition;
	}

	public GuiResourceDeposit(ColonizedResourceDeposit colonizedResourceDeposit)
	{
		this.ColonizedResourceDeposit = colonizedResourceDeposit;
		this.Definition = colonizedResourceDeposit.Definition;
	}

	public ResourceDeposit ResourceDeposit { get; private set; }

	public ColonizedResourceDeposit ColonizedResourceDeposit { get; private set; }

	public Planet Planet { get; private set; }

	public ResourceDepositDefinition Definition { get; private set; }

	public string SymbolString
	{
		get
		{
			return Gui.GetSymbolString(this.Definition.XmlSerializableRelatedResourceDefinitionReference, true, false);
		}
	}

	/// <summary>
	/// A deposit is exploited by the empire that colonized its planet or that mines it with a probe.
	/// </summary>
	public bool CanBeExploited(Empire empire, List<FailureInfo> failureInfos)
	{
		if (empire == null)
		{
			return false;
		}
		if (this.ColonizedResourceDeposit != null)
		{
			return this.ColonizedResourceDeposit.ColonizedPlanet != null && this.ColonizedResourceDeposit.ColonizedPlanet.Empire == empire;
		}
		if (this.Planet == null)
		{
			return false;
		}
		if (this.Planet.ColonizedPlanet != null && this.Planet.ColonizedPlanet.Empire == empire)
		{
			return true;
		}
		return this.Planet.MiningProbe != null && this.Planet.MiningProbe.Empire == empire;
	}
}
