/*
 * Wraps a politics definition, optionally with its active population politics, for display and
 * sorting by name. Title decoration, symbol, model and affecting-events text come from the
 * definition's GUI element, while the senator and experience values are read from the player
 * empire's senate. A static helper maps a normalized experience value to a status title.
 */
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiPolitics : GuiWrapper, IPoliticsAffectingEventsProvider, System.IComparable, System.IComparable<GuiPolitics>
{
	#region Private attributes

	private PoliticsGuiElement politicsGuiElement;

	#endregion

	#region Constructors and finalizers

	public GuiPolitics(PoliticsDefinition politicsDefinition) : base(politicsDefinition.Name)
    {
        PoliticsDefinition = politicsDefinition;
        // Null when the element is not a PoliticsGuiElement; Title asserts against that.
        this.politicsGuiElement = this.guiElement as PoliticsGuiElement;
    }

    public GuiPolitics(PopulationActivePolitics activePolitics) : base(activePolitics.Politics.Name)
    {
        PoliticsDefinition = activePolitics.Politics;
        this.politicsGuiElement = this.guiElement as PoliticsGuiElement;
        PopulationActivePolitics = activePolitics;
    }

	#endregion
    #region Public properties

    public PoliticsDefinition PoliticsDefinition { get; private set; }

	public PopulationActivePolitics PopulationActivePolitics { get; private set; }

	public Senator Senator
	{
		get
		{
			// Linear search of the player's senate for the senator whose politics name equals this
			// wrapper's name; null when none matches.
			var mIA = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
			Senate senate = mIA.Senate;
			foreach (Senator senator in senate.Senators)
			{
				if (senator.Politics.Name == base.Name)
				{
					return senator;
				}
			}
			return null;
		}
	}

	public Empire InspectedEmpire
	{
		get
		{
			return Gui.PlayerEmpire;
		}
	}

	#endregion
	#region IGuiPanelElement implementations

	public override string Title
	{
		get
		{
			Gui.Assert(!object.ReferenceEquals(this.politicsGuiElement, null));
			// Prefixes the colour key and symbol, then the plain title, then #REVERT# to end the
			// colouring; BaseTitle returns the undecorated text.
			return AgeUtils.ColorToHexaKey(this.politicsGuiElement.Color) + this.politicsGuiElement.SymbolString + " " + base.Title + "#REVERT#";
		}
	}
    #endregion

    #region IGuiWrapper implementations
    public string BaseTitle
    {
        get
        {
            return base.Title;
        }
    }

    public override string TooltipClass
	{
		get
		{
			return "Politics";
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryPolitics";
		}
	}

    public string PoliticsAffectingEvents
    {
        get { return politicsGuiElement.PoliticsAffectingEvents; }
    }
	#endregion
	public static string FindExperienceTitle(float normalizedValue)
	{
		// Returns the title of the first definition, in database order, whose range contains the
		// value, or empty when none does.
		IDatabase<PoliticsExperienceStatusDefinition> database = Databases.GetDatabase<PoliticsExperienceStatusDefinition>(false);
		foreach (PoliticsExperienceStatusDefinition politicsExperienceStatusDefinition in database)
		{
			if (politicsExperienceStatusDefinition.InRange(normalizedValue))
			{
				return Gui.GetTitle(politicsExperienceStatusDefinition.Name);
			}
		}
		return string.Empty;
	}

	public GameObject LoadModel()
	{
		return this.politicsGuiElement.LoadModel();
	}

    public void FindExperienceInformation(out float currentExperience, out float maximumExperience, out string title)
    {
        Senate senat = Gui.PlayerEmpire.GetSenat();
        Gui.AssertNotNull(senat);
        currentExperience = senat.GetPoliticsExperience(this.PoliticsDefinition);
        maximumExperience = this.PoliticsDefinition.FindMaximumPoliticsExperienceScore();
        // Experience is normalized by the maximum score, e.g. 30 of 120 passes 0.25 to
        // FindExperienceTitle.
        title = FindExperienceTitle(currentExperience / maximumExperience);
    }

	public int CompareTo(object obj)
	{
		return this.CompareTo((GuiPolitics)obj);
	}

	/// <summary>
	/// Equal names give 0; otherwise the order follows the names' own comparison.
	/// </summary>
	public int CompareTo(GuiPolitics other)
	{
		if (this.Name == other.Name)
		{
			return 0;
		}
		return this.Name.CompareTo(other.Name);
	}
}
