/*
 * Wraps a colonized star system for panels and lists, reading its simulation properties, its
 * empire's defense and industry agencies, and its neighbours each time a member is accessed rather
 * than caching the values. Defense figures come in pairs for the system and its citadel, and the
 * ratios are guarded against zero maximums. FormatTroops adds GetTroopCount and
 * GetCitadelTroopCount for each unlocked troop type and joins the results into one color-tagged
 * line. ComputeTradingScore parses three registry formulas into reverse Polish notation the first
 * time they are missing. It then evaluates them through one shared interpreter context, first for
 * the system and then for each neighbour.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public class GuiColonizedStarSystem : GuiWrapper, IOwnershipProvider, ISystemDefenseProvider, ITradeEfficiencyFactorsProvider
{
	/// <summary>
	/// Scratch buffer that FormatTroops resets to empty and rebuilds on each call; between calls it
	/// holds the last string built.
	/// </summary>
	private string line = string.Empty;

	/// <summary>
	/// Fetched in the constructor and fetched again at the start of FormatTroops, so the troop line
	/// uses the empire's agency at the time of the call.
	/// </summary>
	private DepartmentOfDefense departmentOfDefense;

	/// <summary>
	/// Token lists parsed from the registry by ComputeTradingScore; they stay null until its first
	/// call and are reused after that.
	/// </summary>
	private object[] tradingLocalCurrentScoreFormula;

	private object[] tradingLocalPotentialScoreFormula;

	private object[] tradingQualityScoreFormula;

	/// <summary>
	/// Handed to callers by reference as scoreRatings, so every caller sees the same cached array.
	/// </summary>
	private float[] tradingQualityScoreRatings;

	/// <summary>
	/// Shared by every formula evaluation in ComputeTradingScore; it is cleared before each
	/// system's variables are registered.
	/// </summary>
	private InterpreterContext interpreterContext = new InterpreterContext();

	public static readonly string OwnershipLocalization = "%PanelFeatureOwnershipValueWithDelta";

	public static readonly StaticString TroopLookupFormat = new StaticString("Troop{0}Common");

	private static readonly StaticString TroopDisplayFormat = new StaticString("[blue-gray]{0}#REVERT#{1}");

	/// <summary>
	/// Same as TroopDisplayFormat with a leading space; FormatTroops uses it for every troop type
	/// after index 0.
	/// </summary>
	private static readonly StaticString TroopDisplayFormatSpace = new StaticString(" [blue-gray]{0}#REVERT#{1}");

	private static readonly StaticString CitadelTroopDisplayFormat = new StaticString("(+{0})");

	public ColonizedStarSystem ColonizedStarSystem
	{
		get;
		private set;
	}

	/// <summary>
	/// Falls back to GameEntityGUID.Zero when no system is wrapped, unlike Status, Population and
	/// others, which dereference ColonizedStarSystem without a check.
	/// </summary>
	public virtual GameEntityGUID GUID
	{
		get
		{
			if (this.ColonizedStarSystem != null)
			{
				return this.ColonizedStarSystem.GUID;
			}
			return GameEntityGUID.Zero;
		}
	}

	public Empire Empire
	{
		get
		{
			if (this.ColonizedStarSystem != null)
			{
				return this.ColonizedStarSystem.Empire;
			}
			return null;
		}
	}

	/// <summary>
	/// Colonies report their level in a localized format, and ExploitedStarSystem uses the
	/// mothership variant. Ghost and every other non-colony state return their % keys without
	/// passing them through Gui.Localize.
	/// </summary>
	public string Status
	{
		get
		{
			if (this.ColonizedStarSystem.State == StarSystemState.Colony)
			{
				if (this.ColonizedStarSystem is ExploitedStarSystem)
				{
					return string.Format(Gui.Localize("%SystemListTableMothershipFormat"), this.ColonizedStarSystem.Level.ToString());
				}
				return string.Format(Gui.Localize("%SystemListTableColonyFormat"), this.ColonizedStarSystem.Level.ToString());
			}
			else
			{
				if (this.ColonizedStarSystem.State == StarSystemState.Ghost)
				{
					return "%ColonizedStarSystemStateGhostTitle";
				}
				return "%ColonizedStarSystemStateOutpostTitle";
			}
		}
	}

	/// <summary>
	/// For a system attached to a mothership, the name combines the ship's localized title with the
	/// system name. A temporary GuiShip is built only to read that title.
	/// </summary>
	public string LocalizedName
	{
		get
		{
			ExploitedStarSystem exploitedStarSystem = this.ColonizedStarSystem as ExploitedStarSystem;
			if (exploitedStarSystem == null)
			{
				return this.ColonizedStarSystem.LocalizedName;
			}
			GuiShip guiShip = new GuiShip(exploitedStarSystem.Mothership);
			return string.Format(Gui.Localize("%SystemListTableAttachedMothershipFormat"), Gui.Localize(guiShip.Title), Gui.Localize(this.ColonizedStarSystem.LocalizedName));
		}
	}

	public float Population
	{
		get
		{
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.Population);
		}
	}

	public float Happiness
	{
		get
		{
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.Happiness);
		}
	}

	public virtual Hero AssignedHero
	{
		get
		{
			if (this.ColonizedStarSystem != null)
			{
				return this.ColonizedStarSystem.AssignedHero;
			}
			return null;
		}
	}

	/// <summary>
	/// These income members return simulation property names, not amounts, so showing a value needs
	/// a separate lookup of that property.
	/// </summary>
	public string FoodIncome
	{
		get
		{
			return SimulationProperties.StarSystem.NetSystemGrowth;
		}
	}

	public string IndustryIncome
	{
		get
		{
			return SimulationProperties.StarSystem.NetSystemProduction;
		}
	}

	public string ScienceIncome
	{
		get
		{
			return SimulationProperties.StarSystem.NetSystemResearch;
		}
	}

	public string DustIncome
	{
		get
		{
			return SimulationProperties.StarSystem.NetSystemMoney;
		}
	}

	public string PrestigeIncome
	{
		get
		{
			return SimulationProperties.StarSystem.NetSystemEmpirePoint;
		}
	}

	public string ResourcesIncome
	{
		get
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Shows the title of the pending construction at index 0, or an empty string when nothing is
	/// pending. The queue returned by the industry agency is dereferenced without a null check.
	/// </summary>
	public string ConstructionQueue
	{
		get
		{
			ConstructionQueue constructionQueue = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(this.ColonizedStarSystem);
			if (constructionQueue.PendingConstructions.Count == 0)
			{
				return string.Empty;
			}
			return Gui.GetTitle(constructionQueue.PendingConstructions[0].ConstructibleElement.Name);
		}
	}

	public int Policy
	{
		get
		{
			return 0;
		}
	}

	/// <summary>
	/// Counts the ships in this system's hangar. A missing agency, hangar or ship list yields 0
	/// instead of an exception.
	/// </summary>
	public int Hangar
	{
		get
		{
			DepartmentOfDefense agency = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
			if (agency != null)
			{
				Hangar hangar = agency.GetHangar<ColonizedStarSystem>(this.ColonizedStarSystem);
				if (hangar != null && hangar.Ships != null)
				{
					return hangar.Ships.Count;
				}
			}
			return 0;
		}
	}

	public float DefenseStock
	{
		get
		{
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
		}
	}

	/// <summary>
	/// The citadel variants return 0 when the system has no citadel, so adding them to the system
	/// figures stays valid.
	/// </summary>
	public float CitadelDefenseStock
	{
		get
		{
			if (this.ColonizedStarSystem.Citadel != null)
			{
				return this.ColonizedStarSystem.Citadel.GetPropertyValue(SimulationProperties.Citadel.CitadelManpowerStock);
			}
			return 0f;
		}
	}

	public float DefenseMax
	{
		get
		{
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
		}
	}

	public float CitadelDefenseMax
	{
		get
		{
			if (this.ColonizedStarSystem.Citadel != null)
			{
				return this.ColonizedStarSystem.Citadel.GetPropertyValue(SimulationProperties.Citadel.MaximumCitadelManpower);
			}
			return 0f;
		}
	}

	public float DefenseNet
	{
		get
		{
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemManpower);
		}
	}

	public float CitadelDefenseNet
	{
		get
		{
			if (this.ColonizedStarSystem.Citadel != null)
			{
				return this.ColonizedStarSystem.Citadel.GetPropertyValue(SimulationProperties.Citadel.NetCitadelManpower);
			}
			return 0f;
		}
	}

	/// <summary>
	/// Fraction of the manpower stock that is filled. A maximum of zero or below returns 0 instead
	/// of dividing. Example: stock 30 and max 120 give 0.25.
	/// </summary>
	public float DefenseRatio
	{
		get
		{
			float defenseMax = this.DefenseMax;
			if (defenseMax <= 0f)
			{
				return 0f;
			}
			return this.DefenseStock / defenseMax;
		}
	}

	/// <summary>
	/// Same guard as DefenseRatio, applied to the citadel figures, which are themselves 0 when
	/// there is no citadel.
	/// </summary>
	public float CitadelDefenseRatio
	{
		get
		{
			float citadelDefenseMax = this.CitadelDefenseMax;
			if (citadelDefenseMax <= 0f)
			{
				return 0f;
			}
			return this.CitadelDefenseStock / citadelDefenseMax;
		}
	}

	/// <summary>
	/// Scans the improvements in order and returns the definition name of the first trade company
	/// headquarters or subsidiary found. It returns an empty string when there is neither.
	/// </summary>
	public string TradingStructureDefinitionName
	{
		get
		{
			System.Collections.ObjectModel.ReadOnlyCollection<Improvement> allImprovements = this.ColonizedStarSystem.AllImprovements;
			int count = allImprovements.Count;
			for (int i = 0; i < count; i++)
			{
				StarSystemImprovement starSystemImprovement = allImprovements[i] as StarSystemImprovement;
				if (starSystemImprovement != null)
				{
					StarSystemImprovementDefinition starSystemImprovementDefinition = starSystemImprovement.StarSystemImprovementDefinition;
					if (starSystemImprovementDefinition is TradeCompanyHeadquartersStarSystemImprovementDefinition || starSystemImprovementDefinition is TradeCompanySubsidiaryStarSystemImprovementDefinition)
					{
						return starSystemImprovementDefinition.Name;
					}
				}
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Counts by enumerating, since GetNeighbours yields a sequence. The neighbours are requested
	/// for Gui.PlayerEmpire, whereas ComputeTradingScore uses the empire passed to it.
	/// </summary>
	public int NodeNeighboursCount
	{
		get
		{
			int neighbourCount = 0;
			foreach (GameNode current in this.ColonizedStarSystem.Node.GetNeighbours(Gui.PlayerEmpire))
			{
				neighbourCount++;
			}
			return neighbourCount;
		}
	}

	public int ColonyNeighboursCount
	{
		get
		{
			int neighbourCount = 0;
			foreach (ColonizedStarSystem current in this.ColonizedStarSystem.GetNeighbours(Gui.PlayerEmpire))
			{
				neighbourCount++;
			}
			return neighbourCount;
		}
	}

	public int SystemLevel
	{
		get
		{
			return this.ColonizedStarSystem.Level;
		}
	}

	public float TradingRouteIncomeModifier
	{
		get
		{
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.TradingRouteIncomeModifier);
		}
	}

	/// <summary>
	/// Both the system and its empire are dereferenced here, so neither may be null. The GuiWrapper
	/// base receives the system's Name.
	/// </summary>
	public GuiColonizedStarSystem(ColonizedStarSystem colonizedStarSystem) : base(colonizedStarSystem.Name)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.departmentOfDefense = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
	}

	public float GetOwnership()
	{
		return this.ColonizedStarSystem.GetOwnership();
	}

	public float GetOwnershipPerTurn()
	{
		return this.ColonizedStarSystem.GetOwnershipDelta();
	}

	/// <summary>
	/// Looks up the GuiEmpire wrapper for the owning empire. GetLeaderName receives the system GUID
	/// and the player empire, and "%EmpireYouTitle" is passed along as well.
	/// </summary>
	public string Owner()
	{
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Empire);
		return guiEmpire.GetLeaderName(this.ColonizedStarSystem.GUID, Gui.PlayerEmpire, false, true, true, "%EmpireYouTitle");
	}

	/// <summary>
	/// Splits the system's manpower stock across troop types by weight share, divides by the type's
	/// cost and rounds to the nearest integer. Example: weight 2 of a total of 4 gives a share of
	/// 0.5, and with stock 60 and cost 10 the count is round(0.5*60/10) = 3. A total weight of 0
	/// gives a share and count of 0. A missing empire returns 0.
	/// </summary>
	public int GetTroopCount(GroundBattleTroopType troopType)
	{
		if (this.ColonizedStarSystem.Empire != null)
		{
			DepartmentOfDefense agency = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
			float troopTotalWeight = agency.GetTroopTotalWeight();
			float troopWeightShare = (troopTotalWeight == 0f) ? 0f : (agency.GetTroopWeight(troopType) / troopTotalWeight);
			float propertyValue = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
			float troopCost = agency.GetTroopCost(troopType);
			return UnityEngine.Mathf.RoundToInt(troopWeightShare * propertyValue / troopCost);
		}
		return 0;
	}

	/// <summary>
	/// Applies the same weight-share formula to the citadel stock. A missing empire or citadel, or
	/// a stock of zero or less, returns 0 before the agency is fetched. That agency is asserted
	/// non-null.
	/// </summary>
	public int GetCitadelTroopCount(GroundBattleTroopType troopType)
	{
		if (this.ColonizedStarSystem.Empire == null || this.ColonizedStarSystem.Citadel == null)
		{
			return 0;
		}
		float propertyValue = this.ColonizedStarSystem.Citadel.GetPropertyValue(SimulationProperties.Citadel.CitadelManpowerStock);
		if (propertyValue <= 0f)
		{
			return 0;
		}
		DepartmentOfDefense agency = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency);
		float troopTotalWeight = agency.GetTroopTotalWeight();
		float troopWeightShare = (troopTotalWeight == 0f) ? 0f : (agency.GetTroopWeight(troopType) / troopTotalWeight);
		float troopCost = agency.GetTroopCost(troopType);
		return UnityEngine.Mathf.RoundToInt(troopWeightShare * propertyValue / troopCost);
	}

	/// <summary>
	/// Visits troop types in enum order from 0 to TroopTypeCount-1 and skips types that are not
	/// unlocked. Each entry is the type's symbol in blue-gray followed by the system count plus the
	/// citadel count. Example: 3 system troops and 2 citadel troops show as the symbol and 5.
	/// </summary>
	public string FormatTroops()
	{
		this.line = string.Empty;
		this.departmentOfDefense = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
		for (int i = 0; i < GroundBattle.TroopTypeCount; i++)
		{
			GroundBattleTroopType groundBattleTroopType = (GroundBattleTroopType)i;
			if (this.departmentOfDefense.HasUnlockedTroopType(groundBattleTroopType, null))
			{
				// The symbol comes from the extended GUI element whose name is built by inserting
				// the troop type's name into TroopLookupFormat.
				ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(string.Format(GuiColonizedStarSystem.TroopLookupFormat, groundBattleTroopType.ToString()));
				int troopCount = this.GetTroopCount(groundBattleTroopType) + this.GetCitadelTroopCount(groundBattleTroopType);
				if (i > 0)
				{
					this.line += string.Format(GuiColonizedStarSystem.TroopDisplayFormatSpace, extendedGuiElement.SymbolString, troopCount.ToString());
				}
				else
				{
					this.line += string.Format(GuiColonizedStarSystem.TroopDisplayFormat, extendedGuiElement.SymbolString, troopCount.ToString());
				}
			}
		}
		return this.line;
	}

	/// <summary>
	/// The formulas and ratings are loaded only while their fields are null, so registry values
	/// read on the first call are kept for later calls. scoreRatings is assigned before the
	/// null-system check, so callers get the ratings even when both scores come back 0.
	/// </summary>
	public void ComputeTradingScore(Empire inspectedEmpire, out float[] scoreRatings, out float currentScore, out float potentialScore)
	{
		if (this.tradingLocalCurrentScoreFormula == null)
		{
			string currentScoreFormulaText = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingLocalCurrentScore");
			this.tradingLocalCurrentScoreFormula = Interpreter.TokenizeToReversePolishNotation(currentScoreFormulaText);
		}
		if (this.tradingLocalPotentialScoreFormula == null)
		{
			string potentialScoreFormulaText = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingLocalPotentialScore");
			this.tradingLocalPotentialScoreFormula = Interpreter.TokenizeToReversePolishNotation(potentialScoreFormulaText);
		}
		if (this.tradingQualityScoreFormula == null)
		{
			string qualityScoreFormulaText = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingQualityScore");
			this.tradingQualityScoreFormula = Interpreter.TokenizeToReversePolishNotation(qualityScoreFormulaText);
		}
		if (this.tradingQualityScoreRatings == null)
		{
			this.tradingQualityScoreRatings = Runtime.Registry.GetArrayValue<float>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingQualityScoreRatings", "0;428;856;1284;1712");
		}
		scoreRatings = this.tradingQualityScoreRatings;
		if (this.ColonizedStarSystem == null)
		{
			currentScore = 0f;
			potentialScore = 0f;
			return;
		}
		// The local scores are computed first. The formulas see the wrapped system's simulation
		// object under the variable name ColonizedStarSystem.
		this.interpreterContext.Clear();
		StaticString systemVariableName = new StaticString("ColonizedStarSystem");
		StaticString localScoreVariableName = new StaticString("LocalScore");
		StaticString neighboursScoreVariableName = new StaticString("NeighboursScore");
		this.interpreterContext.Register(systemVariableName, this.ColonizedStarSystem.SimulationObject);
		float localCurrentScore = (float)Interpreter.Execute(this.tradingLocalCurrentScoreFormula, this.interpreterContext);
		float localPotentialScore = (float)Interpreter.Execute(this.tradingLocalPotentialScoreFormula, this.interpreterContext);
		float neighboursCurrentScore = 0f;
		float neighboursPotentialScore = 0f;
		// Each neighbour returned for inspectedEmpire is registered under the same variable in a
		// freshly cleared context, and its current and potential scores are summed. Example:
		// neighbours scoring 10 and 15 give a neighbours current score of 25.
		foreach (ColonizedStarSystem neighbourSystem in this.ColonizedStarSystem.GetNeighbours(inspectedEmpire))
		{
			this.interpreterContext.Clear();
			this.interpreterContext.Register(systemVariableName, neighbourSystem.SimulationObject);
			neighboursCurrentScore += (float)Interpreter.Execute(this.tradingLocalCurrentScoreFormula, this.interpreterContext);
			neighboursPotentialScore += (float)Interpreter.Execute(this.tradingLocalPotentialScoreFormula, this.interpreterContext);
		}
		// The context is not cleared here, so the last registered system stays visible alongside
		// LocalScore and NeighboursScore. The quality formula runs once with the current pair and
		// again after registering the potential pair.
		this.interpreterContext.Register(localScoreVariableName, localCurrentScore);
		this.interpreterContext.Register(neighboursScoreVariableName, neighboursCurrentScore);
		currentScore = (float)Interpreter.Execute(this.tradingQualityScoreFormula, this.interpreterContext);
		this.interpreterContext.Register(localScoreVariableName, localPotentialScore);
		this.interpreterContext.Register(neighboursScoreVariableName, neighboursPotentialScore);
		potentialScore = (float)Interpreter.Execute(this.tradingQualityScoreFormula, this.interpreterContext);
	}
}
