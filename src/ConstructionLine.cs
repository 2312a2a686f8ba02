/*
 * One row of a star system's construction queue: it shows rank, title, icon, remaining turns,
 * progress and buyout buttons, and relays drag and cancel gestures to a client object. Bind must
 * run before Refresh, because it stores the construction, its GUI wrapper, the star system, that
 * empire's treasury and the target entity that Refresh reads. The caller refreshes rows in queue
 * order and threads one turnOffset through them, so each row's turn count adds up the rows above
 * it. RefreshRemainingTurns leaves remainingTurns and checkPrerequisites behind for the buyout
 * step that follows it. Unbind clears every binding and hides the row.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConstructionLine : GuiBehaviour
{
	public const int MinimalNumberOfTurn = 0;
	/// <summary>
	/// FormatNumberOfTurns shows any count above this as InfiniteString.
	/// </summary>
	public const int MaximalNumberOfTurn = 1000;
	/// <summary>
	/// FormatNumberOfTurns returns these strings in place of a number.
	/// </summary>
	public static string InfiniteString = "[infinite]";
	public static string NoProgressString = "-";

	public AgePrimitiveLabel Rank;
	public AgePrimitiveImage RoleIcon;
	public AgePrimitiveImage Icon;
	public AgePrimitiveLabel Title;
	public AgeTransform Progress;
	public AgePrimitiveImage TurnIcon;
	public AgePrimitiveImage InvalidIcon;
	public AgePrimitiveLabel RemainingTurnLabel;
	public AgeTooltip TurnTooltip;
	public AgeTransform MainButton;
	public BuyoutButton[] BuyoutButtons;
	public AgeTransform FestivalIcon;
	public GuiHighlightBaseTarget HighlightTarget;

	protected ColonizedStarSystem colonizedStarSystem;
	protected DepartmentOfTheTreasury departmentOfTheTreasury;
	protected GameObject client;
	protected IGameEntity constructionTarget;

	/// <summary>
	/// Set at the start of each Refresh. RefreshRemainingTurns reads it to pick the cancelled
	/// display.
	/// </summary>
	private bool constructionWillBeCancelled;
	/// <summary>
	/// Holds prerequisitesMet from the last turn computation. RefreshBuyout disables buyout when it
	/// is false.
	/// </summary>
	private bool checkPrerequisites;
	private List<FailureInfo> failureInfos = new List<FailureInfo>();
	private GuiStarSystemResourceImprovement guiStarSystemResourceImprovement;
	/// <summary>
	/// int.MaxValue stands for "no finite count". RefreshBuyout blocks buyout when this is 1 or
	/// less.
	/// </summary>
	private int remainingTurns = int.MaxValue;
	/// <summary>
	/// Starts at -1 so the first Refresh after a bind always specifies the highlight target. Unbind
	/// resets it to -1.
	/// </summary>
	private int lastRank = -1;

	public Construction Construction { get; private set; }
	public IGuiConstructible GuiConstructible { get; private set; }

	/// <summary>
	/// Any count above 1000 gives InfiniteString, zero or less gives NoProgressString, and anything
	/// else gives its digits. For example, 1001 or int.MaxValue gives "[infinite]", 0 gives "-" and
	/// 7 gives "7".
	/// </summary>
	public static string FormatNumberOfTurns(int numberOfTurn)
	{
		if (numberOfTurn > ConstructionLine.MaximalNumberOfTurn)
		{
			return ConstructionLine.InfiniteString;
		}
		if (numberOfTurn <= 0)
		{
			return ConstructionLine.NoProgressString;
		}
		return numberOfTurn.ToString();
	}

	public void Bind(Construction construction, ColonizedStarSystem colonizedStarSystem, GameObject client)
	{
		this.Construction = construction;
		// A fresh GUI wrapper is made for each bind from the constructible element and pointed
		// back at this construction.
		this.GuiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(this.Construction.ConstructibleElement);
		this.GuiConstructible.Construction = this.Construction;
		this.colonizedStarSystem = colonizedStarSystem;
		this.departmentOfTheTreasury = this.colonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.client = client;
		
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		// Refresh tests the type of this looked-up target to choose the title format.
		service.TryGetValue(this.Construction.ConstructionContext.GUID, out this.constructionTarget);

		this.AgeTransform.Visible = true;

		this.guiStarSystemResourceImprovement = this.GuiConstructible as GuiStarSystemResourceImprovement;
		// A resource-improvement wrapper is given the star system. Unbind removes that link again.
		if (this.guiStarSystemResourceImprovement != null && this.colonizedStarSystem != null)
		{
			this.guiStarSystemResourceImprovement.ColonizedStarSystem = this.colonizedStarSystem;
		}

		if (this.FestivalIcon != null)
		{
			// The festival icon shows only for the festival subcategory, with its tooltip bound to
			// the constructible and the star system.
			if (this.GuiConstructible.SubCategory == PanelFeatureHisshosFestival.HisshosFestivalSubCategory)
			{
				this.FestivalIcon.Visible = true;
				this.FestivalIcon.AgeTooltip.Class = "HisshosFestival";
				this.FestivalIcon.AgeTooltip.Target = this.GuiConstructible;
				this.FestivalIcon.AgeTooltip.Context = this.colonizedStarSystem;
			}
			else
			{
				this.FestivalIcon.Visible = false;
			}
		}
	}

	public void Unbind()
	{
		// Resetting lastRank makes the next Refresh specify the highlight target again after it is
		// unregistered here.
		this.lastRank = -1;
		if (this.HighlightTarget != null)
		{
			this.HighlightTarget.Unregister();
		}

		if (this.guiStarSystemResourceImprovement != null)
		{
			this.guiStarSystemResourceImprovement.ColonizedStarSystem = null;
			this.guiStarSystemResourceImprovement = null;
		}

		this.AgeTransform.Visible = false;
		// The tooltip data is released while the row is being hidden, before the references are
		// cleared.
		this.AgeTransform.AgeTooltip.ReleaseData();
		this.Construction = null;
		this.GuiConstructible = null;
		this.colonizedStarSystem = null;
		this.departmentOfTheTreasury = null;
		this.client = null;
		this.constructionTarget = null;
	}

	/// <summary>
	/// rank is zero-based and is shown as rank + 1. turnOffset carries the total turns of the rows
	/// above this one, and this call adds this row's turns to it. previousConstructionSurplus is
	/// passed through to the treasury's turn computation.
	/// </summary>
	public void Refresh(int rank, ref int turnOffset, List<IStock> previousConstructionSurplus)
	{
		this.Rank.Text = (rank + 1).ToString();

		// This has to be read before RefreshRemainingTurns, which branches on it.
		constructionWillBeCancelled = this.Construction.WillBeCancelled();

		// The title is picked by the first case that matches: a Planet target, then a curiosity
		// expedition context, then a ColonizedPlanet target, then a ship design, then the plain
		// title.
		if (this.constructionTarget is Planet)
		{
			Planet planet = this.constructionTarget as Planet;
			this.Title.Text = Gui.Localize("%PlanetColonizationConstructionTitle", Gui.Localize(planet.LocalizedName));
		}
		else if (this.Construction.ConstructionContext is PlanetCuriosityExpeditionContext)
		{
			var context = this.Construction.ConstructionContext as PlanetCuriosityExpeditionContext;
			var curiosity = context.Curiosity;
			var curiosityType = Gui.GetLocalizedTitle(curiosity.CuriosityDefinition.DisplayedType, false);
			var curiosityName = curiosity.CuriosityController.LocalizedName;
			this.Title.Text = Gui.Localize("%PlanetCuriosityExpeditionTitle", curiosityType, curiosityName);
		}
		else if (this.constructionTarget is ColonizedPlanet)
		{
			ColonizedPlanet colonizedPlanet = this.constructionTarget as ColonizedPlanet;
			this.Title.Text = Gui.Localize("%PlanetConstructionFormat", Gui.Localize(colonizedPlanet.LocalizedName), Gui.Localize(this.GuiConstructible.Title));
		}
		else if (this.GuiConstructible is GuiShipDesign)
		{
			this.Title.Text = this.GuiConstructible.GetFullTitle(this.Title, this.Title.WordWrap);
		}
		else
		{
			this.Title.Text = this.GuiConstructible.Title;
		}

		this.Icon.Image = this.GuiConstructible.GetImage(Gui.ImageSize.Small);

		// Specific case for ships with roles
		this.RoleIcon.Visible = false;
		// The role icon is hidden first and shown again only for a ship design with a non-empty
		// role. Its tooltip is anchored to the client when there is one.
		if (this.GuiConstructible is GuiShipDesign)
		{
			GuiShipDesign shipDesign = this.GuiConstructible as GuiShipDesign;
			if (!string.IsNullOrEmpty(shipDesign.Role))
			{
				this.RoleIcon.Visible = true;
				GuiElement guiElement = Gui.GetGuiElement(shipDesign.Role);
				this.RoleIcon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
				AgeTooltip roleTooltip = this.RoleIcon.AgeTransform.AgeTooltip;
				roleTooltip.Content = guiElement.Description;
				if (this.client != null)
				{
					roleTooltip.Anchor = this.client.GetComponent<AgeTransform>();
					roleTooltip.AnchorMode = AgeTooltipAnchorMode.AnchorToClient;
				}
			}
		}

		// Remaining turns
		this.remainingTurns = int.MaxValue;
		// remainingTurns is reset first, so a row marked for cancellation, where no turns are
		// computed, keeps int.MaxValue when RefreshBuyout reads it.
		this.RefreshRemainingTurns(ref turnOffset, previousConstructionSurplus);

		// Buyout has to follow the turn step, because it reads remainingTurns and
		// checkPrerequisites.
		this.RefreshBuyoutButtons();

		this.AgeTransform.AgeTooltip.Class = this.GuiConstructible.TooltipClass;
		this.AgeTransform.AgeTooltip.Target = this.GuiConstructible;
		// The row is disabled only when the node is locked and the construction is already
		// invested or already bought out.
		this.AgeTransform.Enable = !this.colonizedStarSystem.Node.IsLocked || (!this.Construction.IsAlreadyInvested && !this.Construction.IsAlreadyBoughtOut);
		// When the context is a custom serializable context that targets a ColonizedPlanet, that
		// planet becomes the tooltip context. Otherwise the context itself is used.
		var customSerializableConstructionContext = this.Construction.ConstructionContext as CustomSerializableConstructionContext;
		if (customSerializableConstructionContext != null && customSerializableConstructionContext.Target is ColonizedPlanet)
		{
			this.AgeTransform.AgeTooltip.Context = customSerializableConstructionContext.Target;
		}
		else
		{
			this.AgeTransform.AgeTooltip.Context = this.Construction.ConstructionContext;
		}

		// The highlight target is re-specified only when the rank changes, and it uses the
		// zero-based rank as its key.
		if (this.lastRank != rank)
		{
			this.lastRank = rank;
			if ((this.HighlightTarget != null))
			{
				this.HighlightTarget.Specify(rank.ToString());
			}
		}
	}

	/// <summary>
	/// The row ends in one of three states. It is marked for cancellation, or its prerequisites are
	/// unmet (both show the invalid icon, a greyed title and half alpha, and hide the progress
	/// bar), or it shows a turn count and progress. In the first two states turnOffset is left
	/// unchanged, so later rows do not count this one.
	/// </summary>
	private void RefreshRemainingTurns(ref int turnOffset, List<IStock> previousConstructionSurplus)
	{
		if (constructionWillBeCancelled)
		{
			this.InvalidIcon.Visible = true;
			this.TurnIcon.Visible = false;
			this.RemainingTurnLabel.Visible = false;
			this.Progress.Visible = false;
			this.Title.TintColor = Gui.GetColor("ColorLabelInvalid", false);
			this.TurnTooltip.Content = Gui.ColorizeText(Gui.Localize("%FailureConstructionWillBeCancelledDescription"), this.Title.TintColor);
			this.AgeTransform.Alpha = 0.5f;
		}
		else
		{
			int deltaTurns;
			float max;
			float progressStock;
			bool prerequisitesMet;
			// deltaTurns is this construction's own cost in turns, progressStock is its progress and max is
			// its total cost. prerequisitesMet is false when prerequisites are no longer met.
			DepartmentOfTheTreasury.GetRemainingTurns(this.colonizedStarSystem.Empire, this.Construction.ConstructionContext, this.Construction.ConstructibleElement, this.Construction.ConstructibleElement, this.Construction, previousConstructionSurplus, out deltaTurns, out progressStock, out max, out prerequisitesMet, ConstructionFlags.PrerequisiteAsArray);
			this.checkPrerequisites = prerequisitesMet;
			if (!prerequisitesMet)
			{
				this.InvalidIcon.Visible = true;
				this.TurnIcon.Visible = false;
				this.RemainingTurnLabel.Visible = false;
				this.Progress.Visible = false;
				this.Title.TintColor = Gui.GetColor("ColorLabelInvalid", false);
				this.TurnTooltip.Content = Gui.ColorizeText(Gui.Localize("%FailureConstructionNoLongerValidDescription"), this.Title.TintColor);
				this.AgeTransform.Alpha = 0.5f;
			}
			else
			{
				this.InvalidIcon.Visible = false;
				this.TurnIcon.Visible = true;
				this.RemainingTurnLabel.Visible = true;
				this.Title.TintColor = Gui.GetColor("ColorLabelVariable", false);
				this.AgeTransform.Alpha = 1f;
				// With a finite cost, this row's turns are added to the running offset, and the
				// sum stops at int.MaxValue instead of overflowing. For example, offset 3 plus
				// deltaTurns 2 gives 5, which is displayed. An offset that is already int.MaxValue
				// because a row above is infinite stays there.
				if (max < float.PositiveInfinity)
				{
					bool wasOffsetFinite = turnOffset < 2147483647;
					if (turnOffset < 2147483647)
					{
						turnOffset = ((long)turnOffset + deltaTurns >= 2147483647L) ? 2147483647 : turnOffset + deltaTurns;
					}
					// Counts below 1 are shown as 1. For example, offset 0 plus deltaTurns 0
					// displays "1".
					int displayedTurns = Mathf.Max(1, turnOffset);
					this.remainingTurns = displayedTurns;
					if (this.remainingTurns < 2147483647)
					{
						this.RemainingTurnLabel.Text = ConstructionLine.FormatNumberOfTurns(displayedTurns);
						this.TurnTooltip.Content = Gui.Localize("%ConstructionTurnsDescription", this.remainingTurns);
					}
					else
					{
						// FormatNumberOfTurns(0) shows NoProgressString.
						this.RemainingTurnLabel.Text = ConstructionLine.FormatNumberOfTurns(0);
						// wasOffsetFinite tells apart this row being unreachable from a row above blocking
						// it.
						this.TurnTooltip.Content = (wasOffsetFinite ? "%ConstructionTurnsNullIndustryDescription" : "%ConstructionTurnsBlockedByInfiniteDescription");
					}
				}
				else
				{
					// An infinite cost shows InfiniteString and sets turnOffset to int.MaxValue,
					// so every later row falls into the blocked case.
					this.RemainingTurnLabel.Text = ConstructionLine.FormatNumberOfTurns(int.MaxValue);
					this.remainingTurns = int.MaxValue;
					turnOffset = int.MaxValue;
					this.TurnTooltip.Content = "%ConstructionTurnsInfiniteDescription";
				}
				// The ratio is 0 when max is zero or less, and is capped at 1. For example,
				// progress 30 of max 120 gives 0.25 and PercentRight 25. An infinite max gives 0,
				// and a ratio of 0 hides the bar.
				float progressRatio = (max <= 0f) ? 0f : Mathf.Min(progressStock / max, 1f);
				this.Progress.Visible = (progressRatio > 0f);
				if (this.Progress.Visible)
				{
					this.Progress.PercentRight = 100f * progressRatio;
				}
			}
		}
	}

	/// <summary>
	/// The button is hidden for systems of other empires. Two failure flags also hide it. Otherwise
	/// it is shown, and is enabled with the rounded-up cost only when buyout is possible.
	/// </summary>
	private void RefreshBuyout(BuyoutButton buyoutButton)
	{
		if (this.colonizedStarSystem.Empire != Gui.PlayerEmpire)
		{
			buyoutButton.AgeTransform.Visible = false;
			return;
		}
		float buyoutCost = 0f;
		this.failureInfos.Clear();
		// The resource name is built from "Empire" plus the button's resource, and is later
		// compared with the treasury's resource names to choose the tooltip.
		StaticString buyoutResourceName = "Empire" + buyoutButton.Resource.ToString();
		bool canBuyout = this.departmentOfTheTreasury.CanBuyout(this.Construction, buyoutResourceName, this.colonizedStarSystem, out buyoutCost, this.failureInfos, false);
		for (int i = 0; i < this.failureInfos.Count; i++)
		{
			if (this.failureInfos[i].Flag == FailureFlags.BuyoutTechnologyNotUnlocked || this.failureInfos[i].Flag == FailureFlags.BuyoutIncompatibleAffinity)
			{
				buyoutButton.AgeTransform.Visible = false;
				return;
			}
		}
		// When the construction finishes within a turn, the treasury's failures are replaced by
		// that single reason. For example, remainingTurns 1 gives
		// ConstructionWillBeFinishedNextTurn.
		if (this.remainingTurns <= 1)
		{
			this.failureInfos.Clear();
			canBuyout = false;
			FailureInfo.Add(FailureFlags.ConstructionWillBeFinishedNextTurn, this.failureInfos);
		}
		// This runs after the turn check and clears the list again, so when both apply only
		// ConstructionNoLongerValid remains.
		if (!this.checkPrerequisites)
		{
			this.failureInfos.Clear();
			canBuyout = false;
			FailureInfo.Add(FailureFlags.ConstructionNoLongerValid, this.failureInfos);
		}
		if (!canBuyout)
		{
			buyoutButton.AgeTransform.Visible = true;
			buyoutButton.AgeTransform.Enable = false;
			// The tooltip is set only for the money and empire-point resources. Other resources
			// keep their earlier tooltip content.
			if (buyoutResourceName == DepartmentOfTheTreasury.Resources.EmpireMoney)
			{
				buyoutButton.Tooltip.Content = Gui.FormatFailureInfos("%ConstructionBuyoutDescription", this.failureInfos, Gui.Rounding.None);
			}
			else if (buyoutResourceName == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
			{
				buyoutButton.Tooltip.Content = Gui.FormatFailureInfos("%ConstructionEmpirePointBuyoutDescription", this.failureInfos, Gui.Rounding.None);
			}
			// The first matching failure in list order decides the label: "x" for forbidden,
			// cancelled or turn-based, and "-" for already bought out or finishing next turn.
			for (int j = 0; j < this.failureInfos.Count; j++)
			{
				if (this.failureInfos[j].Flag == FailureFlags.BuyoutForbiddenOnThisConstruction || this.failureInfos[j].Flag == FailureFlags.ConstructionWillBeCancelled || this.failureInfos[j].Flag == FailureFlags.ConstructionIsTurnBased)
				{
					buyoutButton.CostLabel.Text = "x";
					return;
				}
				if (this.failureInfos[j].Flag == FailureFlags.ConstructionAlreadyBoughtOut || this.failureInfos[j].Flag == FailureFlags.ConstructionWillBeFinishedNextTurn)
				{
					buyoutButton.CostLabel.Text = "-";
					return;
				}
			}
			// With no such failure, the disabled button still shows the cost rounded up. For
			// example, 12.2 shows as 13.
			buyoutButton.CostLabel.Text = Gui.FormatAmount(Mathf.Ceil(buyoutCost), true, false, false);
		}
		else
		{
			buyoutButton.AgeTransform.Visible = true;
			buyoutButton.AgeTransform.Enable = true;
			buyoutButton.CostLabel.Text = Gui.FormatAmount(Mathf.Ceil(buyoutCost), true, false, false);
			if (buyoutResourceName == DepartmentOfTheTreasury.Resources.EmpireMoney)
			{
				buyoutButton.Tooltip.Content = "%ConstructionBuyoutDescription";
			}
			else if (buyoutResourceName == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
			{
				buyoutButton.Tooltip.Content = "%ConstructionEmpirePointBuyoutDescription";
			}
		}
	}

	private void RefreshBuyoutButtons()
	{
		for (int i = 0; i < this.BuyoutButtons.Length; i++)
		{
			this.RefreshBuyout(this.BuyoutButtons[i]);
		}
	}

	/// <summary>
	/// The drag callbacks relay to the client through SendMessage, passing this row or the offset,
	/// and do nothing when there is no client.
	/// </summary>
	private void OnDragStartedCb(GameObject obj)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnDragStarted", this);
		}
	}

	private void OnDragMovedCb(Vector2 offset)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnDragMoved", offset);
		}
	}

	private void OnDragCompletedCb(GameObject obj)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnDragCompleted", this);
		}
	}

	/// <summary>
	/// In god mode, cancel posts a money buyout order with its last flag set to true instead of
	/// cancelling. It does so only when the construction is not already bought out and not tagged
	/// as no-buyout. Outside god mode, the client handles the cancel.
	/// </summary>
	private void OnCancelCb(GameObject obj = null)
	{
		// Special case for cancel construction in God Mode
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			if (!this.Construction.IsAlreadyBoughtOut && !this.Construction.ConstructibleElement.Tags.Contains(ConstructibleTags.TagNoBuyout))
			{
				PlayerController activePlayerController = Gui.GetActivePlayerController();
				Order order = new OrderBuyoutConstruction(activePlayerController.Empire.Index, this.colonizedStarSystem.GUID, this.Construction.GUID, DepartmentOfTheTreasury.Resources.EmpireMoney, true);
				activePlayerController.PostOrder(order);
			}
			return;
		}
		if (this.client != null)
		{
			this.client.SendMessage("OnCancelConstruction", this);
		}
	}

	private void OnBuyoutCb(GameObject obj = null)
	{
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		// The order identifies the buyer by the active player's empire index, the star system GUID
		// and the construction GUID, and pays in money.
		Order order = new OrderBuyoutConstruction(activePlayerController.Empire.Index, this.colonizedStarSystem.GUID, this.Construction.GUID, DepartmentOfTheTreasury.Resources.EmpireMoney, false);
		activePlayerController.PostOrder(order);
	}

	private void OnEmpirePointBuyoutCb(GameObject obj = null)
	{
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		// This is the same order as OnBuyoutCb, but paid in empire points.
		Order order = new OrderBuyoutConstruction(activePlayerController.Empire.Index, this.colonizedStarSystem.GUID, this.Construction.GUID, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, false);
		activePlayerController.PostOrder(order);
	}
}
