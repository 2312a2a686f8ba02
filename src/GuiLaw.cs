/*
 * Wraps a law definition for the GUI, together with the ActiveLaw instance that is set while the
 * law is in force. Many members depend on that state: IsActive, Status and the cost string switch
 * on it. Duration, remaining turns and the simulation object throw InvalidOperationException when
 * no active law is set, and upkeep also reads from it. Cancellation costs come from
 * Senate.ComputeLawCancellationCost, using either a supplied senate or the player empire's.
 * Upkeep-type descriptors are exposed apart from effect descriptors.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class GuiLaw : GuiUnlock, IDescriptorEffectProviderExtended, IFinalCostsProvider, IStatusProvider, ISimulationObjectProvider, IDurationProvider, Cyrotor.Unity.Framework.IPrerequisiteProvider, IUpkeepProvider, ILawAbrogationDetailsProvider, ILawUpkeepProvider, ILawForcedProvider, IDescriptorEffectProvider
{
	private StaticString shortTitle;

	/// <summary>
	/// Small fallback texture, loaded on the first small-image request and reused after that.
	/// </summary>
	private Texture2D defaultLawTexture;

	public List<StaticString> ActivationFailureFlags = new List<StaticString>();

    public GuiLaw(LawDefinition lawDefinition)
		: base(lawDefinition)
    {
        this.LawDefinition = lawDefinition;
        this.GuiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(lawDefinition.Politics.Name);
        // A new wrapper starts inactive until a caller assigns ActiveLaw.
        this.ActiveLaw = null;
    }

    public Tags IgnoreContextTags
    {
        get { return this.LawDefinition.IgnoreContextTags; }
    }

    public LawDefinition LawDefinition { get; private set; }

    public GuiPolitics GuiPolitics { get; private set; }

    public ActiveLaw ActiveLaw { get; set; }

    public override string Description
    {
        get { return Gui.GetDescription(this.Name); }
    }

    public override string Title
    {
        get 
        {
			// The localized short title is cached after the first non-empty result; an empty
			// result is looked up again on later calls.
			if (string.IsNullOrEmpty(this.shortTitle) && this.guiElement != null)
			{
				LawGuiElement lawGuiElement = this.guiElement as LawGuiElement;
				if (lawGuiElement != null)
				{
					this.shortTitle = Gui.Localize(lawGuiElement.ShortTitle);
				}
			}

			if (!string.IsNullOrEmpty(this.shortTitle))
			{
				return this.shortTitle;
			}

			// Falls back to the raw definition name when there is no short title.
			return this.LawDefinition.Name;
        }
    }

	/// <summary>
	/// Full title from the base class, since Title is overridden to prefer the short one.
	/// </summary>
	public string LongTitle
	{
		get { return base.Title; }
	}

    public bool IsActive
    {
        get { return this.ActiveLaw != null; }
    }

    public string Upkeep
    {
        get
        {
            string upkeep = string.Empty;
            Dictionary<StaticString, float> upkeeps = this.UpkeepValues;

            // Only the money and prestige entries are formatted, each with its color tag, and the
            // prestige entry starts with a space; if no text results, the property returns "-".
            if (upkeeps == null || upkeeps.Count == 0)
            {
                return "-";
            }

            foreach (KeyValuePair<StaticString, float> pair in upkeeps)
            {
                if (pair.Key == SimulationProperties.Law.EmpireMoneyUpkeep)
                {
                    if (pair.Value != 0.0f)
                    {
                        upkeep += string.Format("{0} [upkeepColored]", pair.Value.ToString(0, false, false));
                    }
                }
                else
                {
                    if (pair.Key == SimulationProperties.Law.EmpireEmpirePointUpkeep)
                    {
						upkeep += string.Format(" {0} [prestigeColored]", pair.Value.ToString(0, false, false));
                    }
                }
            }

            return string.IsNullOrEmpty(upkeep) ? "-" : upkeep;
        }
    }

    public float UpkeepTotalValue
    {
        get
        {
            float value = 0.0f;
            Dictionary<StaticString, float> upkeeps = this.UpkeepValues;

            // Sums all entries, so money 3 and prestige 2 give 5; zero upkeeps are never stored,
            // so they add nothing.
            foreach (KeyValuePair<StaticString, float> pair in upkeeps)
            {
                value += pair.Value;
            }

            return value;
        }
    }

    public Dictionary<StaticString, float> UpkeepValues
    {
        get
        {
            // Holds at most the two upkeep kinds, each added only when nonzero, so an empty
            // dictionary means no upkeep. It reads ActiveLaw, so the law must be active.
            Dictionary<StaticString, float> upkeepValues = new Dictionary<StaticString, float>(2);
            
            float moneyUpkeep = this.ActiveLaw.MoneyUpkeep;
            if (moneyUpkeep != 0.0f)
            {
                upkeepValues.Add(SimulationProperties.Law.EmpireMoneyUpkeep, moneyUpkeep);
            }

            float prestigeUpkeep = this.ActiveLaw.EmpirePointUpkeep;
            if (prestigeUpkeep != 0.0f)
            {
                upkeepValues.Add(SimulationProperties.Law.EmpireEmpirePointUpkeep, prestigeUpkeep);
            }

            return upkeepValues;
        }
    }

    public StaticString DefaultClass
    {
		get { return "ClassEmpire"; }
    }

    public override string Category
    {
        get { return "CategoryLaw"; }
    }

    public override string SubCategory
    {
        get { return this.GuiPolitics.Name; }
    }

    public override string TooltipClass
    {
        get { return "Law"; }
    }

    public string Status
    {
        get { return this.IsActive ? "Active" : "Inactive"; }
    }

    public Prerequisite[] Prerequisites
    {
        get { return this.LawDefinition.Prerequisites; }
    }
    
    public SimulationObject SimulationObject
    {
        get 
        {
            if (!this.IsActive)
            {
                throw new InvalidOperationException("DurationTurns");
            }

            return this.ActiveLaw.SimulationObject; 
        }
    }

    public int DurationTurns
    {
        get
        {
            if (!this.IsActive)
            {
                throw new InvalidOperationException("DurationTurns");
            }

            // Duration comes from the definition as evaluated for the player empire, not from the
            // active instance.
            return this.LawDefinition.GetDuration(Gui.PlayerEmpire);
        }
    }

    public int RemainingTurns
    {
        get
        {
            if (!this.IsActive)
            {
                throw new InvalidOperationException("RemainingTurns");
            }

            return this.ActiveLaw.RemainingTurns;
        }
    }

    public StaticString DurationLocalizationKey
    {
        get { return PanelFeatureDuration.DurationLocalization; }
    }

    public StaticString RemainingTurnsLocalizationKey
    {
        get { return PanelFeatureDuration.RemainingTurnsLocalization; }
    }

    /// <summary>
    /// Reads the forced flag of the active instance, whereas IsForced below reads the definition.
    /// </summary>
    bool ILawAbrogationDetailsProvider.CanBeAbrogated
    {
        get { return !this.ActiveLaw.IsForced; }
    }

    float ILawAbrogationDetailsProvider.AbrogationCost
    {
        get 
        {
            // Uses the player empire's senate; without the domestic affairs agency the cost is 0.
            DepartmentOfDomesticAffairs agency = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
            if (agency != null)
            {
                Senate senat = agency.Senate;
                return Senate.ComputeLawCancellationCost(senat, this.ActiveLaw);
            }

            return 0.0f;
        }
    }

    int ILawAbrogationDetailsProvider.AbrogationDelay
    {
        // The delay equals RemainingTurns, so it throws the same way when the law is inactive.
        get { return this.RemainingTurns; }
    }

    public bool IsForced
	{
		get { return this.LawDefinition.IsForced; }
	}

	public override Texture2D GetImage(StaticString size)
	{
		// Only small images use the texture lookup with the default law texture as fallback; other
		// sizes, or a missing gui element, go to the base class.
		if (this.guiElement != null && size == Gui.ImageSize.Small)
		{
			if (this.defaultLawTexture == null)
			{
				this.defaultLawTexture = AgeManager.Instance.FindDynamicTexture("LAWDEFAULTSMALL", false, false);
			}

			return Gui.GetTexture(this.guiElement, size, this.defaultLawTexture);
		}

		return base.GetImage(size);
	}

	/// <summary>
	/// Returns 0 for an inactive law instead of asking the senate.
	/// </summary>
	public float ComputeCancellationCost(Senate senate)
	{
		if (this.IsActive)
		{
			return Senate.ComputeLawCancellationCost(senate, this.ActiveLaw);
		}

		return 0f;
	}

	/// <summary>
	/// A lazy iterator yields descriptors from law effects that provide them first, then the
	/// definition's descriptors except the upkeep type, which GetUpkeepDescriptors returns instead.
	/// Effects that do not implement IDescriptorEffectProvider add nothing.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{

		if (this.LawDefinition.LawEffects != null)
		{
			foreach (LawEffect lawEffect in this.LawDefinition.LawEffects)
			{
				IDescriptorEffectProvider descriptorEffectProvider = lawEffect as IDescriptorEffectProvider;
				if (descriptorEffectProvider != null)
				{
					foreach (SimulationDescriptor descriptor in descriptorEffectProvider.GetDescriptors())
					{
						yield return descriptor;
					}
				}
			}
		}

		if (this.LawDefinition.Descriptors != null)
		{
			foreach (SimulationDescriptor descriptor in this.LawDefinition.Descriptors)
			{
				if (descriptor.Type != global::LawDefinition.LawUpkeepDescriptorType)
				{
						yield return descriptor;
				}
			}
		}

		yield break;
	}

	public IEnumerable<SimulationDescriptor> GetUpkeepDescriptors()
	{
		if (this.LawDefinition.Descriptors != null)
		{
			foreach (SimulationDescriptor descriptor in this.LawDefinition.Descriptors)
			{
				if (descriptor.Type == global::LawDefinition.LawUpkeepDescriptorType)
				{
					yield return descriptor;
				}
			}
		}

		yield break;
	}

	public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		// Falls back to the player empire's senate when the context is not a senate.
		Senate senate = costResolutionContext as Senate;
		if (senate == null)
		{
			senate = Gui.PlayerEmpire.GetSenat();
		}

		Gui.AssertNotNull(senate);
		// The Senate variable is used only when formatting the definition costs of an inactive
		// law.
		KeyValuePair<StaticString, object>[] interpreterVariables = new KeyValuePair<StaticString, object>[] { new KeyValuePair<StaticString, object>("Senate", senate.SimulationObject) };

		if (this.IsActive)
		{
			float cost = Senate.ComputeLawCancellationCost(senate, this.ActiveLaw);
			// Costs within float.Epsilon of zero show as free.
			if (Math.Abs(cost) < float.Epsilon)
			{
				return "%FreeCost";
			}

			// An active law shows what cancelling it would cost, priced in empire points.
			return Gui.FormatCost(
				new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, cost, true, false), 
				senate, 
				null, 
				true);
		}

		return Gui.FormatCosts(this.LawDefinition, costResolutionContext, interpreterVariables);
	}

	/// <summary>
	/// Sums only empire-point costs: costs of 10 empire points, 5 money and 4 empire points give
	/// 14, and a null or empty cost array gives 0.
	/// </summary>
	public float GetPrestigeCost(InterpreterContext interpreterContext)
	{
		float result = 0;
		if (this.LawDefinition.Costs != null && this.LawDefinition.Costs.Length > 0)
		{
			for (int i = 0; i < this.LawDefinition.Costs.Length; i++)
			{
				if (this.LawDefinition.Costs[i].ResourceName == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
				{
					result += this.LawDefinition.Costs[i].GetValue(interpreterContext);
				}
			}
		}
		return result;
	}
}
