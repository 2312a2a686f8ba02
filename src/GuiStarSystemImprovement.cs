/*
 * Wraps a placed star system improvement for display, taking its name, context tags and category
 * from the improvement's definition and deciding whether the GUI offers to destroy it.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiStarSystemImprovement : GuiImprovement
{
	public GuiStarSystemImprovement(StarSystemImprovement improvement) : base(improvement, improvement.StarSystemImprovementDefinition.Name)
	{
		StarSystemImprovement = improvement;
	}

	public StarSystemImprovement StarSystemImprovement { get; private set; }

	public override Tags IgnoreContextTags
	{
		get
		{
			return this.StarSystemImprovement.StarSystemImprovementDefinition.IgnoreContextTags;
		}
	}

	public override string Category
	{
		get
		{
			return StarSystemImprovementDefinition.ReadOnlyCategory;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "StarSystemImprovement";
		}
	}

	public override bool IsDestructible
	{
		get
		{
			ColonizedStarSystem colonizedStarSystem = this.StarSystemImprovement.Context as ColonizedStarSystem;
			// Only a context that is a ColonizedStarSystem is checked here. While its ground
			// battle outcome is pending, the improvement reports that it cannot be destroyed;
			// otherwise the improvement's own IsDestructible decides.
			if (colonizedStarSystem != null && colonizedStarSystem.IsWaitingForGroundBattleOutcome)
			{
				return false;
			}
			return this.StarSystemImprovement.IsDestructible();
		}
	}
}
