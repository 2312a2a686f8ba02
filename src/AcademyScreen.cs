/*
 * Shows the player empire's active heroes as a sliding row of detailed cards, with navigation
 * pills and an index label, and offers actions on the selected hero: heal, sell, inspect, assign
 * to a fleet or star system, create a fleet, unassign and show its location. The selection is kept
 * as selectedHeroId, an index into the department's active heroes and into the card children by
 * position. Refresh re-reads the list, derives SelectedHero from that index and rebuilds cards,
 * pills and button states. Events from the department of education, the selected hero and the
 * end-turn service only set Dirty, so the rebuild waits for the next refresh. Actions are posted
 * as orders through a player controller, some after a confirmation box. Load must run before the
 * screen is shown because it creates the side panels, and OnPlayerEmpireChanged supplies the
 * inspectedEmpire and departmentOfEducation that Refresh reads.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Input;
using Cyrotor.Gui;

using UnityEngine;

#endregion

public class AcademyScreen : GuiScreen, IGameplayLockedScreen 
{
    #region Constants

    /// <summary>
    /// Width of the visible pill window; RefreshHeroPill uses half of it (integer division, 4 for
    /// 8) as the largest distance from the selection at which a pill stays visible.
    /// </summary>
    public int MaxPillsCount = 8;

    #endregion

    #region Fields

    private AcademyInfoSidePanel academyInfoSidePanel;
    private HeroUnlockSidePanel heroUnlockSidePanel;
    /// <summary>
    /// Built in Load and handed as one group to ShowSidePanels and HideSidePanels.
    /// </summary>
    private SidePanel[] heroRelatedSidePanels;
    /// <summary>
    /// Source of truth for the selection; it outlives hide and show, and SelectedHero is re-derived
    /// from it on every Refresh rather than kept on its own.
    /// </summary>
    private int selectedHeroId;
    private Hero selectedHero;
    private Empire inspectedEmpire;
    private DepartmentOfEducation departmentOfEducation;
    private IEndTurnService privateEndTurnService;
    /// <summary>
    /// Holds the assignation picked while the replacement confirmation box is open; OnConfirmAssign
    /// reads it and then clears it.
    /// </summary>
    private IHeroAssignation temporaryAssignation;
    private ITradingManagementService marketplace;
    /// <summary>
    /// Formatted sell price from the last Refresh, reused by the sell confirmation text in OnSellCb
    /// so the box quotes the same price the tooltip showed.
    /// </summary>
    private string selectedHeroPrice;

    #endregion

    #region Properties

    public ReadOnlyCollection<Hero> Heroes { get; private set; }

    /// <summary>
    /// The setter moves the HeroPropertyChange and OnAssigned handlers from the old hero to the new
    /// one, so only the selected hero can dirty the screen; setting the same hero again removes and
    /// re-adds them, leaving one subscription.
    /// </summary>
    public Hero SelectedHero
    {
        get
        {
            return this.selectedHero;
        }

        set
        {
            if (this.selectedHero != null)
            {
                this.selectedHero.HeroPropertyChange -= this.Hero_HeroPropertyChange;
                this.selectedHero.OnAssigned -= this.Hero_OnAssigned;
            }

            this.selectedHero = value;
            if (this.selectedHero != null)
            {
                this.selectedHero.HeroPropertyChange += this.Hero_HeroPropertyChange;
                this.selectedHero.OnAssigned += this.Hero_OnAssigned;
            }
        }
    }

    /// <summary>
    /// Gets the academy.
    /// </summary>
    /// <value>The academy.</value>
    public Academy Academy { get; private set; }

    /// <summary>
    /// True only when the academy has been set by a LoadEnd game change and at least one of three
    /// holds: recruitment is unlocked, the academy is discovered, or the player empire has an
    /// active hero.
    /// </summary>
    public bool IsAccessible
    {
        get
        {
            var departmentOfEducation = Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>();
            Gui.AssertNotNull(departmentOfEducation);
            return this.Academy != null && (departmentOfEducation.HeroRecruitmentUnlocked || this.Academy.HasBeenDiscovered || departmentOfEducation.ActiveHeroes.Count != 0);
        }
    }

    /// <summary>
    /// Returns the same failure whichever of the IsAccessible conditions failed.
    /// </summary>
    public FailureInfo InaccessibilityFailureInfo
    {
        get
        {
            return new FailureInfo(FailureFlags.NoHeroesInDepartment);
        }
    }

    /// <summary>
    /// Same handler-swapping pattern as SelectedHero; OnBeginShow sets it and OnEndHide clears it,
    /// so client state changes are tracked only while the screen is shown.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }

            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }
#endregion

#region Components callbacks

public Transform AcademyInfoSidePanelPrefab;
public Transform HeroUnlockSidePanelPrefab;
public Transform HeroCardPrefab;
public AgeTransform HeroCardsTable;
public AgeTransform HeroCardsTableContainer;
public Transform HeroPillPrefab;
public AgeTransform HeroPillsTable;
public AgeTransform HeroNavigationLeftButton;
public AgeTransform HeroNavigationRightButton;
public AgePrimitiveLabel HeroNavigationIndexLabel;
public AgeTransform HeroButtonsGroup;
public AgeTransform HeroHealButton;
public AgeTransform HeroSellButton;
public GuiButtonHint HeroSellButtonHint;
public AgePrimitiveLabel HeroHealButtonLabel;
public AgeTransform HeroInspectButton;
public AgeTransform HeroAssignFleetButton;
public AgeTransform HeroAssignSystemButton;
public AgeTransform HeroCreateFleetButton;
public AgeTransform HeroUnassignButton;
public AgeTransform HeroShowAssignmentLocationButton;

#endregion

#region Component overrides

/// <summary>
/// Handles the input.
/// </summary>
/// <param name="inputAction">The input action.</param>
/// <returns></returns>
public override bool HandleInput(StaticString inputAction)
{
	// Previous and Next are consumed only when the matching navigation button is enabled and the
	// card slide animation is idle; otherwise the input falls through to the base handler.
	if (inputAction == InputAction.Previous && this.HeroNavigationLeftButton.Enable && !this.HeroCardsTable.AgeFirstModifierSet.ModifiersRunning)
	{
		this.OnPreviousCb();
		return true;
	}
	if (inputAction == InputAction.Next && this.HeroNavigationRightButton.Enable && !this.HeroCardsTable.AgeFirstModifierSet.ModifiersRunning)
	{
		this.OnNextCb();
		return true;
	}
	return base.HandleInput(inputAction);
}

/// <summary>
/// Called when [game created].
/// </summary>
/// <returns></returns>
protected override IEnumerator OnGameCreated()
{
yield return base.OnGameCreated();
this.selectedHeroId = 0;
if (this.HeroCardsTable.Children.Count > 0)
{
HeroDetailedCard heroCard = this.HeroCardsTable.Children[0].GetComponent<HeroDetailedCard>();
// Centres the first card: (container width − card width) / (2 × upscale factor); with a container
// of 1000, a card of 400 and a factor of 1 the offset is 300.
this.HeroCardsTable.PixelOffsetLeft = (this.HeroCardsTableContainer.Width - heroCard.AgeTransform.Width) / (2.0f * AgeUtils.CurrentUpscaleFactor());
}
}

/// <summary>
/// Called when [begin show].
/// </summary>
/// <param name="instant">if set to <c>true</c> [instant].</param>
protected override void OnBeginShow(bool instant)
{
	base.OnBeginShow(instant);
	
	// Side panels are shown with the screen and hidden again in OnBeginHide.
	this.sidePanelsWindow.ShowSidePanels(this.heroRelatedSidePanels);
	this.sidePanelsWindow.ShowTransition();

	// Assigning through the property subscribes to GameClientStateChange.
	this.EndTurnService = Services.GetService<IEndTurnService>();

	this.marketplace = Services.GetService<ITradingManagementService>();

	// The refresh must run first so that card children exist to be indexed; the range check covers
	// a hero list that shrank while the screen was hidden, and OnHeroCardCb then slides the
	// remembered card to the centre.
	this.RefreshNow();

	if (this.selectedHeroId >= 0 && this.selectedHeroId < this.Heroes.Count)
	{
		HeroDetailedCard[] heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
		HeroDetailedCard heroCard = heroCards[this.selectedHeroId];
		this.OnHeroCardCb(heroCard);
	}
}

/// <summary>
/// Called when [begin hide].
/// </summary>
/// <param name="instant">if set to <c>true</c> [instant].</param>
protected override void OnBeginHide(bool instant)
{
	base.OnBeginHide(instant);

	this.sidePanelsWindow.HideSidePanels(this.heroRelatedSidePanels);
}

/// <summary>
/// Called when [end hide].
/// </summary>
protected override void OnEndHide()
{
	// Services are released before the base hide, and cards and pills are unbound afterwards so
	// they stop holding hero bindings while hidden.
	this.marketplace = null;
	this.EndTurnService = null;

	base.OnEndHide();

	this.UnbindHeroCards();

	this.UnbindHeroPills();
}
#endregion

/// <summary>
/// Refreshes this instance.
/// </summary>
protected override void Refresh()
{
	base.Refresh();

	// The hero list is read again from the department on every refresh.
	this.Heroes = this.departmentOfEducation.ActiveHeroes;

	// An index outside the list, for example after the last hero was removed, leaves no selection;
	// selectedHeroId itself is not clamped here.
	if (this.selectedHeroId >= 0 && this.selectedHeroId < this.Heroes.Count)
	{
		this.SelectedHero = this.Heroes[this.selectedHeroId];
	}
	else
	{
		this.SelectedHero = null;
	}

	// Ensures one card child per hero, calls RefreshHeroCard for each hero with its index, then
	// lays the cards out without refreshing them again.
	this.HeroCardsTable.ReserveChildren(this.Heroes.Count, this.HeroCardPrefab, "AcademyHeroCard");
	this.HeroCardsTable.RefreshChildrenIList(this.Heroes, RefreshHeroCard);
	this.HeroCardsTable.ArrangeChildren(refreshChildren: false);

	// reactivate the navigation buttons if we are not at the begining and at the end of the list
	this.HeroNavigationLeftButton.Enable = this.selectedHeroId > 0;
	// With 3 heroes and index 2 the right button is disabled (2 < 2 is false); with no heroes both
	// buttons are disabled because 0 < −1 is false.
	this.HeroNavigationRightButton.Enable = this.selectedHeroId < this.Heroes.Count - 1;

	if (this.Heroes.Count > 0)
	{
		this.HeroNavigationIndexLabel.Visible = true;
		// Shows a 1-based position, so index 2 of 5 heroes reads as 3/5.
		this.HeroNavigationIndexLabel.Text = Gui.Localize("%AcademyScreenHeroTitle") + " " + (this.selectedHeroId + 1) + "/" + this.Heroes.Count;

		// show the navigation pills
		this.HeroPillsTable.Visible = true;
		this.HeroPillsTable.ReserveChildren(this.Heroes.Count, this.HeroPillPrefab, "HeroNavigationPill");

		this.HeroPillsTable.RefreshChildrenIList(this.Heroes, RefreshHeroPill);

		this.HeroPillsTable.ArrangeChildren(refreshChildren: false);

		// A negative offset of half the table width centres the pill row on its anchor.
		this.HeroPillsTable.PixelOffsetLeft = -0.5f * this.HeroPillsTable.Width;
	}
	else
	{
		this.HeroPillsTable.Visible = false;
		this.HeroNavigationIndexLabel.Visible = false;
	}

	// With exactly one hero the pills are hidden again while the index label stays visible, so
	// pills appear only for two or more heroes.
	if (this.Heroes.Count > 1)
	{
		// show the navigation pills
		this.HeroPillsTable.Visible = true;
		this.HeroPillsTable.ReserveChildren(this.Heroes.Count, this.HeroPillPrefab, "HeroNavigationPill");
		this.HeroPillsTable.RefreshChildrenIList(this.Heroes, RefreshHeroPill);
		this.HeroPillsTable.ArrangeChildren(refreshChildren: false);
		this.HeroPillsTable.PixelOffsetLeft = -0.5f * this.HeroPillsTable.Width;
	}
	else
	{
		this.HeroPillsTable.Visible = false;
	}
	if (this.SelectedHero != null)
	{
		// Hero actions are usable only while the client state is ready;
		// EndTurnService_GameClientStateChange marks the screen dirty so this is re-evaluated.
		this.HeroButtonsGroup.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();

		// A hero with a role is treated as assigned: unassign and show-location replace the three
		// assign buttons, and the unassign tooltip carries the failure reason when unassigning is
		// refused.
		if (this.SelectedHero.Role != null)
		{
			this.HeroUnassignButton.Visible = true;
			this.HeroShowAssignmentLocationButton.Visible = true;
			this.HeroAssignFleetButton.Visible = false;
			this.HeroAssignSystemButton.Visible = false;
			this.HeroCreateFleetButton.Visible = false;
			FailureInfo failureInfo;
			if (this.SelectedHero.Role.Assignation.CanBeUnassignedFrom(out failureInfo))
			{
				this.HeroUnassignButton.AgeTooltip.Content = "%AcademyScreenUnassignButtonDescription";
				this.HeroUnassignButton.Enable = true;
			}
			else
			{
				this.HeroUnassignButton.AgeTooltip.Content = Gui.FormatFailureInfo("%AcademyScreenUnassignButtonDescription", failureInfo, Gui.Rounding.None);
				this.HeroUnassignButton.Enable = false;
			}
		}
		else
		{
			FailureInfo failureInfo;
			// One CanBeAssigned result and its failure info drive all three assign buttons and
			// their tooltips.
			var heroCanBeAssigned = this.SelectedHero.CanBeAssigned(out failureInfo);

			this.HeroUnassignButton.Visible = false;
			this.HeroShowAssignmentLocationButton.Visible = false;
			this.HeroAssignFleetButton.Visible = true;
			this.HeroAssignSystemButton.Visible = true;
			this.HeroCreateFleetButton.Visible = true;

			this.HeroAssignFleetButton.Enable = heroCanBeAssigned;
			this.HeroAssignFleetButton.AgeTooltip.Content = Gui.FormatFailureInfo("%AcademyScreenAssignToFleetButtonDescription", failureInfo, Gui.Rounding.None);

			this.HeroAssignSystemButton.Enable = heroCanBeAssigned;
			this.HeroAssignSystemButton.AgeTooltip.Content = Gui.FormatFailureInfo("%AcademyScreenAssignToStarSystemButtonDescription", failureInfo, Gui.Rounding.None);

			this.HeroCreateFleetButton.Enable = heroCanBeAssigned;
			this.HeroCreateFleetButton.AgeTooltip.Content = Gui.FormatFailureInfo("%AcademyScreenCreateFleetButtonDescription", failureInfo, Gui.Rounding.None);
		}

		// The treasury of the inspected empire decides whether healing is affordable.
		var dot = this.inspectedEmpire.GetAgency<DepartmentOfTheTreasury>();

		if (this.SelectedHero.IsInjured())
		{
			var healCost = this.SelectedHero.GetHealCost();
			// The cost is negated to express a withdrawal and passed by ref; a heal cost of 50 is
			// tested as a transfer of −50 EmpireMoney.
			var deltaCost = -healCost;
			this.HeroHealButtonLabel.Text = string.Format("{0} ({1} [dustColored])", Gui.Localize("%AcademyScreenHealButtonTitle"), healCost);
			// The healing lock is checked before affordability, so its message wins when both
			// apply.
			if (departmentOfEducation.HeroHealingLocked)
			{
				this.HeroHealButton.Enable = false;
				this.HeroHealButton.AgeTooltip.Content = Gui.FormatFailure("%AcademyScreenHealButtonDescription", FailureFlags.HeroHealingIsCurrentlyLocked, null, null, null, Gui.Rounding.None);
			}
			else if (!dot.IsTransferOfResourcePossible(this.inspectedEmpire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref deltaCost))
			{
				this.HeroHealButton.Enable = false;
				this.HeroHealButton.AgeTooltip.Content = Gui.FormatFailureInfo("%AcademyScreenHealButtonDescription", new FailureInfo(FailureFlags.CannotAffordHeroHeal, healCost), Gui.Rounding.None);
			}
			else
			{
				this.HeroHealButton.Enable = true;
				this.HeroHealButton.AgeTooltip.Content = "%AcademyScreenHealButtonDescription";
			}
		}
		else
		{
			// An uninjured hero gets the plain title without a cost and a disabled button.
			this.HeroHealButtonLabel.Text = "%AcademyScreenHealButtonTitle";
			this.HeroHealButton.AgeTooltip.Content = "%AcademyScreenHealButtonDescription";
			this.HeroHealButton.Enable = false;
		}
		
		this.HeroSellButton.Visible = true;
		// The hero's tradable base value is priced as a Sellout in EmpireMoney for the inspected
		// empire, then floor-formatted and highlighted for the tooltip and the confirmation box.
		var tradableHeroBaseValue = this.marketplace.GetTradableHeroValue(this.SelectedHero);
		var price = this.marketplace.GetTradablePrice(TradableTransactionType.Sellout, DepartmentOfTheTreasury.Resources.EmpireMoney, this.inspectedEmpire, tradableHeroBaseValue);
		this.selectedHeroPrice = Gui.HighlightText(Gui.FormatAmount(price, true, Gui.Rounding.Floor, false, 0));

		string heroSellButtonBaseTooltip = Gui.Localize("%AcademyScreenSellHeroButtonDescription", this.selectedHeroPrice);

		TradableCategory heroTradableCategory;
		GuiSalableSection salableSection = null;
		// Without the hero tradable category the section stays null, and selling is disabled with
		// only the hero's own failure, if any, listed.
		if (this.marketplace.TryGetTradableCategory(MarketplacePanel.TradableCategoryNames.TradableCategoryHero, out heroTradableCategory))
		{
			salableSection = new GuiSalableSection(heroTradableCategory, "TradableSectionHero");
		}

		List<FailureInfo> sellFailureFlags = new List<FailureInfo>();
		FailureInfo heroSellFailureFlag = null;
		// The && chain stops at the first false test, so when CanBeSold fails the section is never
		// validated against sellFailureFlags.
		if (this.SelectedHero.CanBeSold(out heroSellFailureFlag) && salableSection != null && salableSection.IsValid(Gui.PlayerEmpire, sellFailureFlags))
		{
			HeroSellButton.Enable = true;
			HeroSellButton.AgeTooltip.Content = heroSellButtonBaseTooltip;
		}
		else
		{
			if (heroSellFailureFlag != null)
			{
				sellFailureFlags.Add(heroSellFailureFlag);
			}
			HeroSellButton.Enable = false;
			HeroSellButton.AgeTooltip.Content = Gui.FormatFailureInfos(heroSellButtonBaseTooltip, sellFailureFlags, Gui.Rounding.None);
		}
		// The hint is formatted from the same failure list in both branches; OnSellCb checks
		// whether the hint is active before asking for confirmation.
		Gui.FormatButtonHint(this.HeroSellButton, sellFailureFlags);
	}
	else
	{
		// With no selection the whole button group is disabled, the assign buttons stay visible
		// and the sell button is hidden.
		this.HeroButtonsGroup.Enable = false;
		this.HeroHealButton.Enable = true;
		this.HeroAssignFleetButton.Visible = true;
		this.HeroAssignSystemButton.Visible = true;
		this.HeroCreateFleetButton.Visible = true;
		this.HeroUnassignButton.Visible = false;
		this.HeroShowAssignmentLocationButton.Visible = false;
		this.HeroSellButton.Visible = false;
	}

	// Visibility changed above, so the group is laid out again.
	this.HeroButtonsGroup.ArrangeChildren();
}

/// <summary>
/// Called when [load].
/// </summary>
/// <returns></returns>
protected override IEnumerator Load()
{
	// Each yield return null suspends the loader between steps.
	yield return base.Load();

	this.academyInfoSidePanel = this.sidePanelsWindow.AddSidePanel<AcademyInfoSidePanel>(this.AcademyInfoSidePanelPrefab);
	this.academyInfoSidePanel.Load();
	yield return null;

	this.heroUnlockSidePanel = this.sidePanelsWindow.AddSidePanel<HeroUnlockSidePanel>(this.HeroUnlockSidePanelPrefab);
	yield return null;

	// The unlock panel comes first and the info panel second; the array is passed as is to the
	// show and hide calls.
	this.heroRelatedSidePanels = new SidePanel[]
	{ 
		this.heroUnlockSidePanel, 
		this.academyInfoSidePanel ,
	};

	this.academyInfoSidePanel.Load();

	IGameService gameService = Services.GetService<IGameService>();
	Gui.AssertNotNull(gameService);
	// Keeps Academy in step with game loading; removed again in Unload.
	gameService.GameChange += this.GameService_GameChange;
}

/// <summary>
/// Refreshes the hero card.
/// </summary>
/// <param name="tableItem">The table item.</param>
/// <param name="hero">The hero.</param>
/// <param name="index">The index.</param>
private void RefreshHeroCard(AgeTransform tableItem, Hero hero, int index)
{
	var heroDetailedCard = tableItem.GetComponent<HeroDetailedCard>();
	if (heroDetailedCard != null)
	{
		// Rebinds only when the card is empty or shows a different hero, so a card reused for the
		// same hero keeps its binding and is just refreshed.
		if (heroDetailedCard.GuiHero == null || heroDetailedCard.GuiHero.Hero != hero)
		{
			heroDetailedCard.Bind(new GuiHero(hero), OnHeroCardCb, OnHeroDoubleClick, index, portraitDefaultStatePlaceHolderEmptyElement: true);
			heroDetailedCard.BindPortrait(null);
		}

		heroDetailedCard.Refresh();

		// The toggle follows the selection by reference to the hero.
		heroDetailedCard.Toggle.State = this.selectedHero == hero;
	}
}

/// <summary>
/// Refreshes the hero pill.
/// </summary>
/// <param name="tableItem">The table item.</param>
/// <param name="hero">The hero.</param>
/// <param name="index">The index.</param>
private void RefreshHeroPill(AgeTransform tableItem, Hero hero, int index)
{
	var academyHeroNavigationPill = tableItem.GetComponent<AcademyHeroNavigationPill>();
	if (academyHeroNavigationPill != null)
	{
		// A pill is shown when it lies within MaxPillsCount/2 of the selection, or among the first
		// MaxPillsCount while the selection is near the start, or near the end while the selection
		// is there. With 20 heroes and 8 pills: selection 10 shows 6..14; selection 1 shows 0..7;
		// selection 18 shows 13..19 (index > 12 and 18 is not below 16).
		int delta = Mathf.Abs(this.selectedHeroId - index);
		bool isInRange = delta <= this.MaxPillsCount / 2;
		bool isBeforeBegininingOfRange = index < this.MaxPillsCount && this.selectedHeroId < this.MaxPillsCount / 2;
		bool isAfterEndOfRange = index > this.Heroes.Count - this.MaxPillsCount && !(this.selectedHeroId < (this.Heroes.Count - this.MaxPillsCount / 2));
		if (isInRange || isBeforeBegininingOfRange || isAfterEndOfRange)
		{
			academyHeroNavigationPill.AgeTransform.Visible = true;
			academyHeroNavigationPill.Bind(hero, OnHeroPillCb, index);
			academyHeroNavigationPill.Toggle.State = index == this.selectedHeroId;
		}
		else
		{
			academyHeroNavigationPill.AgeTransform.Visible = false;
		}
	}
}

/// <summary>
/// Unloads this instance.
/// </summary>
protected override void Unload()
{
	// Reverses Load: drops the GameChange handler if the service still exists, removes both side
	// panels and clears the cached references.
	IGameService gameService = Services.GetService<IGameService>();
	if (gameService != null)
	{
		gameService.GameChange -= this.GameService_GameChange;
	}

	this.academyInfoSidePanel.Unload();
	this.sidePanelsWindow.RemoveSidePanel(this.academyInfoSidePanel);
	this.sidePanelsWindow.RemoveSidePanel(this.heroUnlockSidePanel);

	this.academyInfoSidePanel = null;
	this.heroUnlockSidePanel = null;
	this.heroRelatedSidePanels = null;

	this.Academy = null;

	this.Heroes = null;

	this.departmentOfEducation = null;

	base.Unload();
}

/// <summary>
/// Unbinds the hero cards.
/// </summary>
private void UnbindHeroCards()
{
	HeroDetailedCard[] heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();

	// Every card child is unbound, along with its portrait.
	if (heroCards != null)
	{
		for (int i = 0; i < heroCards.Length; i++)
		{
			heroCards[i].Unbind();
			heroCards[i].UnbindPortrait();
		}
	}
}

/// <summary>
/// Unbinds the hero pills.
/// </summary>
private void UnbindHeroPills()
{
	AcademyHeroNavigationPill[] heroCards = this.HeroPillsTable.GetComponentsInChildren<AcademyHeroNavigationPill>();

	if (heroCards != null)
	{
		for (int i = 0; i < heroCards.Length; i++)
		{
			heroCards[i].Unbind();
		}
	}
}

/// <summary>
/// Called when [player empire changed].
/// </summary>
/// <param name="playerEmpire">The player empire.</param>
private void OnPlayerEmpireChanged(Empire playerEmpire)
{
// Detaches the previous department's handlers first so events from the former empire no longer
// dirty the screen.
if (this.departmentOfEducation != null)
{
this.departmentOfEducation.ActiveHeroesCollectionChange -= this.DepartmentOfEducation_ActiveHeroesCollectionChange;
this.departmentOfEducation.HeroAssigned -= this.DepartmentOfEducation_HeroAssigned;
}

this.inspectedEmpire = playerEmpire;

if (this.inspectedEmpire != null)
{
// The domestic affairs agency is fetched only to assert its presence and is not kept.
DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.inspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>();
Gui.AssertNotNull(departmentOfDomesticAffairs);

this.departmentOfEducation = inspectedEmpire.GetAgency<DepartmentOfEducation>();
Game.Assert(this.departmentOfEducation != null);

// These events, like those of the selected hero, only set Dirty.
this.departmentOfEducation.ActiveHeroesCollectionChange += this.DepartmentOfEducation_ActiveHeroesCollectionChange;
this.departmentOfEducation.HeroAssigned += this.DepartmentOfEducation_HeroAssigned;

this.heroUnlockSidePanel.BindInspectedEmpire(this.inspectedEmpire);
this.academyInfoSidePanel.BindInspectedEmpire(this.inspectedEmpire);

// Marking dirty requests a full rebuild for the new empire on the next refresh.
this.Dirty = true;
}
else
{
	// With no empire the side panels are unbound.
	this.heroUnlockSidePanel.UnbindInspectedEmpire();
	this.academyInfoSidePanel.UnbindInspectedEmpire();
}
}

/// <summary>
/// Handles the DepartmentOfEducation.ActiveHeroesCollectionChange event of the DepartmentOfEducation control.
/// </summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">The <see cref="System.ComponentModel.CollectionChangeEventArgs"/> instance containing the event data.</param>
private void DepartmentOfEducation_ActiveHeroesCollectionChange(object sender, CollectionChangeEventArgs e)
{
	// The list changed, so cards, pills and the selection index are rebuilt on the next refresh
	// rather than here.
	this.Dirty = true;
}

/// <summary>
/// Handles the HeroAssigned event of the DepartmentOfEducation control.
/// </summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
private void DepartmentOfEducation_HeroAssigned(object sender, EventArgs e)
{
	// An assignation change affects which buttons are visible, so a rebuild is requested.
	this.Dirty = true;
}

/// <summary>
/// Handles the HeroPropertyChange event of the Hero control.
/// </summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
private void Hero_HeroPropertyChange(object sender, EventArgs e)
{
	// Changes of the selected hero, such as injury or cost, alter the heal and sell buttons.
	this.Dirty = true;
}

		/// <summary>
		/// Handles the OnAssigned event of the Hero control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Hero_OnAssigned(object sender, EventArgs e)
		{
			// Changes the role branch used by Refresh for the selected hero.
			this.Dirty = true;
		}

		/// <summary>
		/// Called when [hero card cb].
		/// </summary>
		/// <param name="card">The card.</param>
		private void OnHeroCardCb(HeroDetailedCard card)
		{
			// Records the index, then animates the first modifier of the table from its current
			// offset to one that centres this card: end = centred offset − card X / upscale
			// factor. With a container of 1000, a card of 400, card X of 800 and a factor of 1,
			// the end value is 300 − 800 = −500.
			selectedHeroId = card.CardIndex;

			float newCardPixelOffsetLeft = (this.HeroCardsTableContainer.Width - card.AgeTransform.Width) / (2.0f * AgeUtils.CurrentUpscaleFactor());
			// The animation is assumed to have a first modifier item that drives PixelOffsetLeft.
			Gui.Assert(this.HeroCardsTable.AgeFirstModifierSet.ModifierItems.Length >= 1);
			Gui.Assert(this.HeroCardsTable.AgeFirstModifierSet.ModifierItems[0].TargetPropertyName == "PixelOffsetLeft");
			AgeModifierItem firstModifierItem = this.HeroCardsTable.AgeFirstModifierSet.ModifierItems[0];
			firstModifierItem.SetValue(0, this.HeroCardsTable.PixelOffsetLeft / AgeUtils.CurrentUpscaleFactor());
			firstModifierItem.SetValue(1, newCardPixelOffsetLeft - card.AgeTransform.X / AgeUtils.CurrentUpscaleFactor());
			firstModifierItem.StartAnimation();

			// The selection itself is applied on the next refresh.
			this.Dirty = true;
		}

		/// <summary>
		/// Called when [hero double click].
		/// </summary>
		/// <param name="card">The card.</param>
		private void OnHeroDoubleClick(HeroDetailedCard card)
		{
			// Opens the inspection window for the double-clicked card's hero, which need not be
			// the selected one.
			HeroInspectionModalWindow heroInspectionModalWindow = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
			heroInspectionModalWindow.Bind(card.GuiHero.Hero);
			Gui.GuiService.ShowWindow(heroInspectionModalWindow);
		}

		/// <summary>
		/// Called when [hero pill cb].
		/// </summary>
		/// <param name="pill">The pill.</param>
		private void OnHeroPillCb(AcademyHeroNavigationPill pill)
		{
			// A pill selects the card at the same child position as its index.
			HeroDetailedCard[] heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
			Gui.Assert((pill.PillIndex < heroCards.Length));
			HeroDetailedCard card = heroCards[pill.PillIndex];
			this.OnHeroCardCb(card);
		}

		/// <summary>
		/// Called when [hero pill cb].
		/// </summary>
		/// <param name="pillIndex">Index of the pill.</param>
		private void OnHeroPillCb(int pillIndex)
		{
			// Same as the pill overload but takes the index directly.
			HeroDetailedCard[] heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
			Gui.Assert((pillIndex < heroCards.Length));
			HeroDetailedCard card = heroCards[pillIndex];
			this.OnHeroCardCb(card);
		}

		/// <summary>
		/// Selects the next card.
		/// </summary>
		/// <param name="delta">The delta.</param>
		private void SelectNextCard(int delta)
		{
			// previous
			var index = selectedHeroId + delta;

			// clamp
			var heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
			// Clamps to the existing cards; with 3 cards, index 2 and a delta of +1, index 3
			// becomes 2 and the same card is centred again.
			if (index >= heroCards.Length)
			{
				index = heroCards.Length - 1;
			}
			if (index < 0)
			{
				index = 0;
			}

			Gui.Assert((index < heroCards.Length));
			// The sound plays only when no slide is running.
			if (!this.HeroCardsTable.ModifiersRunning)
			{
				Gui.PlaySound(0x3CF29466u);
			}
			var card = heroCards[index];
			OnHeroCardCb(card);
		}

		/// <summary>
		/// Called when [next cb].
		/// </summary>
		private void OnNextCb()
		{
			// Ignored while a slide runs, so presses cannot stack animations.
			if (!this.HeroCardsTable.ModifiersRunning)
			{
				this.SelectNextCard(1);
			}
		}

		/// <summary>
		/// Called when [previous cb].
		/// </summary>
		private void OnPreviousCb()
		{
			// Same guard as OnNextCb, moving one card back.
			if (!this.HeroCardsTable.ModifiersRunning)
			{
				this.SelectNextCard(-1);
			}
		}

		/// <summary>
		/// Called when [heal cb].
		/// </summary>
		private void OnHealCb()
		{
			Game.Assert(this.SelectedHero != null);
			// The heal order names the hero by GUID and is posted through the inspected empire's
			// client controller.
			OrderHealHero order = new OrderHealHero(this.inspectedEmpire.Index, this.SelectedHero.GUID);
			this.inspectedEmpire.PlayerControllers.Client.PostOrder(order);
		}

		private void OnSellCb()
		{
			// While the hint is active, a click shows the hint instead of the confirmation box.
			if (this.HeroSellButtonHint.IsActive())
			{
				this.HeroSellButtonHint.ActivateHint();
			}
			else
			{
				Game.Assert(this.SelectedHero != null);
				// The box quotes the localized hero name and the price cached by Refresh.
				Gui.GuiService.ShowMessage(Gui.Localize("%AcademyScreenSellHeroConfirmationDescription", Gui.HighlightText(Gui.Localize(this.SelectedHero.LocalizedName)), this.selectedHeroPrice),
					MessageBoxType.IMPORTANT,
					OnConfirmSell,
					"%MessageBoxConfirmationTitle",
					"%MessageBoxValidateTitle",
					"%MessageBoxCancelTitle",
					null);
			}
		}

		private void OnConfirmSell(object sender, MessageBoxResultEventArgs e)
		{
			Game.Assert(this.SelectedHero != null);

			if (e.Result == MessageBoxResult.Ok)
			{
				// OnHeroSold receives the order result.
				Order orderSellout = new OrderSelloutTradableHero(inspectedEmpire.Index, this.SelectedHero);
				inspectedEmpire.PlayerControllers.Client.PostOrder(orderSellout, OnHeroSold);
			}
		}

		private void OnHeroSold(object sender, TicketRaisedEventArgs e)
		{
			if (e.Result == PostOrderResponse.Processed)
			{
				// After a processed sale, if the index now points past the end (index 3 with 3
				// heroes left), selection moves back one card; at index 0 nothing changes.
				if (selectedHeroId > 0 && selectedHeroId >= this.departmentOfEducation.ActiveHeroes.Count)
				{
					SelectNextCard(-1);
				}
			}
		}

		/// <summary>
		/// Called when [inspect cb].
		/// </summary>
		private void OnInspectCb()
		{
			Game.Assert(this.SelectedHero != null);
			HeroInspectionModalWindow heroInspectionModalWindow = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
			heroInspectionModalWindow.Bind(this.SelectedHero);

			Gui.GuiService.ShowWindow(heroInspectionModalWindow);
		}		
		
		/// <summary>
		/// Called when [assign to fleet cb].
		/// </summary>
		private void OnAssignToFleetCb()
		{
			FleetSelectionModalWindow window = Gui.GuiService.GetWindow<FleetSelectionModalWindow>(true);
			window.Select = this.OnHeroAssignationSelected;
			window.CheckValidity = this.OnHeroAssignationValidityCheck;
			window.Hero = this.SelectedHero;
			Gui.GuiService.ShowWindow(window);
		}

		/// <summary>
		/// Called when [assign to system cb].
		/// </summary>
		private void OnAssignToSystemCb()
		{
			SystemSelectionModalWindow window = Gui.GuiService.GetWindow<SystemSelectionModalWindow>(true);
			window.SelectDelegate = this.OnHeroAssignationSelected;
			window.ValidDelegate = this.OnHeroAssignationValidate;
			window.Purpose = "HeroAssignation";
			Gui.GuiService.ShowWindow(window);
		}

		/// <summary>
		/// Called when [create fleet cb].
		/// </summary>
		private void OnCreateFleetCb()
		{
			SystemSelectionModalWindow window = Gui.GuiService.GetWindow<SystemSelectionModalWindow>(true);
			window.ValidDelegate = this.OnHeroAssignationValidate;
			window.SelectDelegate = this.OnFleetLocationSelected;
			window.Purpose = "HeroFleetCreation";
			Gui.GuiService.ShowWindow(window);
		}

		/// <summary>
		/// Called when [unassign cb].
		/// </summary>
		private void OnUnassignCb()
		{
			if (this.SelectedHero == null)
			{
				return;
			}

			var baseConfirmationMessage = string.Empty;

			// Builds one confirmation text from two checks: with both an invisibility warning and
			// a cooldown, the warning, a blank line and the cooldown text; with only a cooldown,
			// the cooldown text; with only the warning, the warning plus a generic confirmation;
			// with neither, the unassign proceeds at once.
			if (FleetsScreen.CheckIfRemovingShipsCausesInvisibilityCancelation(FleetsScreen.ShipsCache, this.SelectedHero))
			{
				baseConfirmationMessage = "%ShipsManagementOperationWillCancelInvisibility";
			}

			var cooldown = this.SelectedHero.GetAssignmentCooldownTurnsRemaining();
			if (cooldown > 0f)
			{
				if (!string.IsNullOrEmpty(baseConfirmationMessage))
				{
					baseConfirmationMessage = Gui.Localize(baseConfirmationMessage) + "\n\n";
				}

				baseConfirmationMessage += Gui.Localize("%HeroUnassignConfirmation", cooldown.ToString());
			}
			else if (!string.IsNullOrEmpty(baseConfirmationMessage))
			{
				baseConfirmationMessage = Gui.Localize(baseConfirmationMessage) + " " + Gui.Localize("%ShipsManagementOperationConfirmation");
			}

			if (!string.IsNullOrEmpty(baseConfirmationMessage))
			{
				Gui.GuiService.ShowMessage(baseConfirmationMessage,
					MessageBoxType.IMPORTANT,
					OnUnassignConfirmation,
					"%MessageBoxConfirmationTitle",
					"%MessageBoxValidateTitle",
					"%MessageBoxCancelTitle",
					null);
			}
			else
			{
				// Reuses the confirmation handler with an Ok result so both paths post the same
				// order.
				this.OnUnassignConfirmation(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
			}
		}

		/// <summary>
		/// Raises the unassign confirmation event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="MessageBoxResultEventArgs"/> instance containing the event data.</param>
		private void OnUnassignConfirmation(object sender, MessageBoxResultEventArgs e)
		{
			// The selection may have changed while the box was open.
			if (this.SelectedHero == null)
			{
				return;
			}

			if (e.Result == MessageBoxResult.Ok)
			{
				// Uses the hero's own empire index and the active player controller, unlike the
				// other orders, which use the inspected empire's client controller.
				OrderUnassignHero order = new OrderUnassignHero(this.SelectedHero.Empire.Index, this.SelectedHero);
				Gui.GetActivePlayerController().PostOrder(order);
			}
		}

		/// <summary>
		/// Called when [show assignment location cb].
		/// </summary>
		private void OnShowAssignmentLocationCb(GameObject obj = null)
		{
			// Moves the galaxy view only when the hero has a role with an assignation.
			if (this.SelectedHero != null)
			{
				if (this.SelectedHero.Role != null)
				{
					if (this.SelectedHero.Role.Assignation != null)
					{
						Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.SelectedHero.Role.Assignation.GetGalaxyPosition());
					}
				}
			}
		}

		/// <summary>
		/// Called when [hero assignation validate].
		/// </summary>
		/// <param name="assignation">The assignation.</param>
		/// <param name="failureDescription">The failure description.</param>
		/// <returns></returns>
		private bool OnHeroAssignationValidate(IHeroAssignation assignation, out string failureDescription)
		{
			failureDescription = string.Empty;
			FailureInfo failureInfo;
			if (!assignation.CanHeroBeAssignedTo(this.SelectedHero, out failureInfo))
			{
				// The failure key is built from the failure info's string form and wrapped in
				// colour markup closed by Gui.RevertString.
				failureDescription = "#E73C3C#" + Gui.Localize(string.Format("%Failure{0}Description", failureInfo.ToString())) + Gui.RevertString;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Called when [hero assignation selected].
		/// </summary>
		/// <param name="assignation">The assignation.</param>
		private void OnHeroAssignationSelected(IHeroAssignation assignation)
		{
			Game.Assert(this.SelectedHero != null);

			// A target that already has a hero needs confirmation; the assignation waits in
			// temporaryAssignation until the answer.
			if (assignation.AssignedHero != null)
			{
				this.temporaryAssignation = assignation;
				Gui.GuiService.ShowMessage(Gui.Localize("%AcademyScreenHeroReplacementConfirmationDescription", Gui.Localize((assignation.AssignedHero.LocalizedName))),
					MessageBoxType.IMPORTANT,
					OnConfirmAssign,
					"%MessageBoxConfirmationTitle",
					"%MessageBoxValidateTitle",
					"%MessageBoxCancelTitle",
					null);
			}
			else
			{
				// An empty target is assigned at once.
				OrderAssignHero order = new OrderAssignHero(this.inspectedEmpire.Index, this.SelectedHero, assignation);
				this.inspectedEmpire.PlayerControllers.Client.PostOrder(order);
			}
		}

		/// <summary>
		/// Called when [order confirmed].
		/// </summary>
		private void OnConfirmAssign(object sender, MessageBoxResultEventArgs e)
		{
			if (e.Result == MessageBoxResult.Ok)
			{
				OrderAssignHero order = new OrderAssignHero(this.inspectedEmpire.Index, this.SelectedHero, this.temporaryAssignation);
				this.inspectedEmpire.PlayerControllers.Client.PostOrder(order);
			}
			// Cleared whether the player confirmed or cancelled.
			this.temporaryAssignation = null;
		}

		/// <summary>
		/// Called when [hero assignation validity check].
		/// </summary>
		/// <param name="assignation">The assignation.</param>
		/// <param name="failureInfo">The failure info.</param>
		/// <returns></returns>
		private bool OnHeroAssignationValidityCheck(IHeroAssignation assignation, out FailureInfo failureInfo)
		{
			Game.Assert(this.SelectedHero != null);
			// Used by the fleet window to test each fleet against the selected hero.
			return assignation.CanHeroBeAssignedTo(this.SelectedHero, out failureInfo);
		}

		/// <summary>
		/// Called when [fleet location selected].
		/// </summary>
		/// <param name="colonizedStarSystem">The colonized star system.</param>
		private void OnFleetLocationSelected(ColonizedStarSystem colonizedStarSystem)
		{
			Game.Assert(this.SelectedHero != null);
			// The new fleet is created at the chosen system's node position.
			OrderCreateFleetFromHero order = new OrderCreateFleetFromHero(this.inspectedEmpire.Index, colonizedStarSystem.NodePosition, this.SelectedHero);
			this.inspectedEmpire.PlayerControllers.Client.PostOrder(order);
		}

		/// <summary>
		/// Called when [heroes background cb].
		/// </summary>
		/// <param name="obj">The object.</param>
		private void OnHeroesBackgroundCb(GameObject obj = null)
		{
			// Only in god mode, and only when a hero is available, a background click recruits the
			// first available hero.
			if (GodGalaxyCursor.IsGuiInGodMode() && this.Academy.AvailableHeroes.Count > 0)
			{
				if (this.Academy.AvailableHeroes[0] != null)
				{
					PlayerController playerController = Gui.GetActivePlayerController();
					OrderRecruitHero order = new OrderRecruitHero(playerController.Empire.Index, this.Academy.AvailableHeroes[0]);
					playerController.PostOrder(order);
				}
			}
		}

		/// <summary>
		/// Handles the GameChange event of the GameService control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="eventArgs">The <see cref="GameChangeEventArgs"/> instance containing the event data.</param>
		private void GameService_GameChange(object sender, GameChangeEventArgs eventArgs)
		{
			// Academy is set when a load ends and cleared when a load starts or the game unloads;
			// other actions leave it unchanged.
			switch (eventArgs.Action)
			{
				case GameChangeAction.LoadEnd:
					this.Academy = ((Game)eventArgs.Game).Academy;
					break;

				case GameChangeAction.LoadStart:
				case GameChangeAction.Unload:
					this.Academy = null;
					break;
			}
		}

		/// <summary>
		/// Called when [mouse wheel].
		/// </summary>
		/// <param name="sender">The object.</param>
		private void OnMouseWheel(GameObject sender)
		{
			if (sender != null)
			{
				AgeControlWheelArea wheelArea = sender.GetComponent<AgeControlWheelArea>();
				if (wheelArea != null)
				{
					// A positive increment moves to the previous card; zero or negative moves to
					// the next, each only when the matching navigation button is enabled.
					if (wheelArea.Increment > 0f)
					{
						if (HeroNavigationLeftButton.Enable)
						{
							SelectNextCard(-1);
						}
					}
					else if (HeroNavigationRightButton.Enable)
					{
						SelectNextCard(1);
					}
				}
			}
		}

		/// <summary>
		/// Handles the GameClientStateChange event of the EndTurnService control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="GameClientStateChangeEventArgs"/> instance containing the event data.</param>
		private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
		{
			// Only these two states prompt a refresh, which re-evaluates whether the client state
			// is ready for hero actions.
			if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
			{
				this.Dirty = true;
			}
		}
	}
