/*
 * Wraps an empire improvement that unlocks a deck of battle plays, converting the element's
 * unlocked plays into card wrappers once at construction.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;

public class GuiPlayDeck : GuiUnlock, IGuiPlayArrayProvider
{
	private GuiBattlePlayCard[] unlockedPlays;

    #region Constructors and Finalizers

    public GuiPlayDeck(EmpireImprovementDefinition empireImprovementPlayDeck) : base(empireImprovementPlayDeck)
    {
       
        // The card array is built once here from the provider service, one wrapper per unlocked
        // play in the same order; when the element lists none, UnlockedPlays stays null.
        if (PlayDeckGuiElement.UnlockedPlays != null)
        {
            int unlockedPlaysCount = PlayDeckGuiElement.UnlockedPlays.Length;
            this.unlockedPlays = new GuiBattlePlayCard[unlockedPlaysCount];
            for (int i = 0; i < unlockedPlaysCount; i++)
            {
                this.unlockedPlays[i] = Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(PlayDeckGuiElement.UnlockedPlays[i]);
            }
        }
       
    }
    #endregion

    public PlayDeckGuiElement PlayDeckGuiElement
    {
        get
        {
            // Null when the base GUI element is not a play deck element.
            return this.guiElement as PlayDeckGuiElement;
        }
    }

    public override string Category
	{
		get
		{
			return "CategoryBattlePlayDeck";
		}
	}

	public override Color SubCategoryColor
	{
		get
		{
			return Gui.GetColor("SubCategoryMilitary");
		}
	}
	public override string TooltipClass
	{
		get
		{
			return "PlayDeck";
		}
	}
	public GuiBattlePlayCard[] UnlockedPlays
	{
		get
		{
			return this.unlockedPlays;
		}
	}
}
