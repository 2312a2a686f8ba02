/*
 * Holds a GuiHero with its selection and double-click callbacks, a card index and a portrait
 * preset. Bind stores the hero, callbacks, index and flags. Unbind clears only the hero and the
 * callbacks, leaving the index, the interactive flag and the portrait as they were. The portrait
 * has its own pair, BindPortrait and UnbindPortrait. Refresh enables the toggle from the stored
 * state, and the click handlers forward to whichever delegate is set.
 */
using UnityEngine;

/// <summary>
/// A hero's full card: selection toggle, portrait and details of the bound hero.
/// </summary>
public class HeroDetailedCard : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public delegate void SelectionDelegate(HeroDetailedCard card);

	public GuiHero GuiHero { get; private set; }

	public int CardIndex { get; private set; }

	public AnimatedPortraitPresetRef PortraitPreset { get; private set; }

	public bool PortraitBound { get; private set; }

	public bool ShowPortraitPlaceHolder { get; private set; }

	public void Bind(GuiHero guiHero, HeroDetailedCard.SelectionDelegate selectionDelegate, HeroDetailedCard.SelectionDelegate doubleClickDelegate, int cardIndex, bool interactive = true, bool portraitDefaultStatePlaceHolderEmptyElement = false)
	{
		this.GuiHero = guiHero;
		this.selectionDelegate = selectionDelegate;
		this.doubleClickDelegate = doubleClickDelegate;
		this.CardIndex = cardIndex;
		this.interactive = interactive;
		this.ShowPortraitPlaceHolder = portraitDefaultStatePlaceHolderEmptyElement;
	}

	/// <summary>
	/// With this overload the card has no callbacks and index 0, so clicks on it do nothing.
	/// </summary>
	public void Bind(GuiHero guiHero, bool interactive, bool portraitDefaultStatePlaceHolderEmptyElement)
	{
		this.Bind(guiHero, null, null, 0, interactive, portraitDefaultStatePlaceHolderEmptyElement);
	}

	public void Unbind()
	{
		this.GuiHero = null;
		this.selectionDelegate = null;
		this.doubleClickDelegate = null;
	}

	public void BindPortrait(AnimatedPortraitPresetRef portraitPreset)
	{
		this.PortraitPreset = portraitPreset;
		this.PortraitBound = true;
	}

	public void UnbindPortrait()
	{
		this.PortraitPreset = null;
		this.PortraitBound = false;
	}

	public void Refresh()
	{
		// Bind and Unbind don't call this, so the toggle only follows them once Refresh runs
		// again. Without a hero, or when bound non-interactive, the toggle is disabled.
		if (this.Toggle != null)
		{
			this.Toggle.AgeTransform.Enable = this.interactive && this.GuiHero != null;
		}
	}

	private void OnSelectCB(GameObject obj)
	{
		// Does nothing once Unbind has cleared the delegate, or when the card was bound without
		// one.
		if (this.selectionDelegate != null)
		{
			this.selectionDelegate(this);
		}
	}

	private void OnDoubleClickCB(GameObject obj)
	{
		if (this.doubleClickDelegate != null)
		{
			this.doubleClickDelegate(this);
		}
	}

	private HeroDetailedCard.SelectionDelegate selectionDelegate;

	private HeroDetailedCard.SelectionDelegate doubleClickDelegate;

	private bool interactive;
}
