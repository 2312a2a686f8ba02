// The game's GUI group of the deposits of one definition in a star system.
using System.Collections.Generic;
using Cyrotor;

public class GuiResourceDepositGroup
{
	public GuiResourceDepositGroup(StarSystemNode starSystemNode, ResourceDepositDefinition definition, Empire empire)
	{
		this.StarSystemNode = starSystemNode;
		this.Definition = definition;
		this.Empire = empire;
	}

	public StarSystemNode StarSystemNode { get; private set; }

	public ResourceDepositDefinition Definition { get; private set; }

	public Empire Empire { get; private set; }

	public StaticString Name
	{
		get
		{
			return this.Definition.Name;
		}
	}

	public string TooltipClass
	{
		get
		{
			return "ResourceDepositGroup";
		}
	}

	/// <summary>
	/// The group is exploited when one of its deposits in the star system is exploited by the empire.
	/// </summary>
	public bool IsExploited(Empire empire, List<FailureInfo> failureInfos)
	{
		List<Planet> planets = this.StarSystemNode.Planets;
		for (int i = 0; i < planets.Count; i++)
		{
			for (int j = 0; j < planets[i].ResourceDeposits.Count; j++)
			{
				ResourceDeposit resourceDeposit = planets[i].ResourceDeposits[j];
				if (resourceDeposit.Definition == this.Definition && new GuiResourceDeposit(resourceDeposit).CanBeExploited(empire, failureInfos))
				{
					return true;
				}
			}
		}
		return false;
	}
}
