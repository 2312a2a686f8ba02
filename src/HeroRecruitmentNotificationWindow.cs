/*
 * Shows the heroes offered by a recruitment choice, lets the player pick one and posts the recruit
 * order. Refresh reads the Choice from the notification and dismisses the notification if the
 * choice has no options. Otherwise it binds one card per hero definition name through
 * BindHeroCard. A single click toggles the selection, updates the validate button, caption and
 * card toggles, and posts a prepare order, while a double click selects and validates at once.
 * OnValidateCb posts OrderRecruitHero and keeps ChoiceIsBeingProcessed set until the ticket
 * callback clears it, and the end-turn service's client state changes enable or disable the card
 * table.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class HeroRecruitmentNotificationWindow : NotificationWindow
	{
		public Transform HeroCardPrefab;

		public AgeTransform HeroCardsTable;

		public AgeControlButton ValidateButton;

		public AgePrimitiveLabel RecruitementCaption;

		public DepartmentOfEducation.HeroChoice Choice;

		/// <summary>
		/// Held through a weak reference so this window does not keep the end-turn service alive;
		/// write it only through EndTurnService so the event subscription follows it.
		/// </summary>
		private WeakReference<IEndTurnService> privateEndTurnService;

		public StaticString SelectedHeroDefinitionName
		{
			get;
			private set;
		}

		public bool ChoiceIsBeingProcessed
		{
			get;
			private set;
		}

		/// <summary>
		/// The setter unsubscribes from the old live target, stores the new reference, then
		/// subscribes to the new live target. Assigning null therefore only unsubscribes, and
		/// assigning again never leaves a second handler on the old service.
		/// </summary>
		private WeakReference<IEndTurnService> EndTurnService
		{
			get
			{
				return this.privateEndTurnService;
			}
			set
			{
				WeakReference<IEndTurnService> weakReference = this.privateEndTurnService;
				if (weakReference != null && weakReference.Target != null)
				{
					this.privateEndTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
				}
				this.privateEndTurnService = value;
				weakReference = this.privateEndTurnService;
				if (weakReference != null && weakReference.Target != null)
				{
					this.privateEndTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
				}
			}
		}

		protected override System.Collections.IEnumerator Load()
		{
			yield return base.Load();
			// Wires the button by method name on this game object, so renaming OnValidateCb breaks
			// validation without a compile error.
			this.ValidateButton.OnActivateObject = base.gameObject;
			this.ValidateButton.OnActivateMethod = "OnValidateCb";
			yield break;
		}

		protected override System.Collections.IEnumerator OnGameCreated()
		{
			yield return base.OnGameCreated();
			// Reset for each game so a flag left from an unanswered order in an earlier game
			// cannot block validation.
			this.ChoiceIsBeingProcessed = false;
			this.HeroCardsTable.Enable = true;
			// The state-change subscription starts only once the service is available; until then
			// the card table stays enabled.
			yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>(delegate(WeakReference<IEndTurnService> serviceWeakRef)
			{
				this.EndTurnService = serviceWeakRef;
			});
			yield break;
		}

		protected override void OnGameReleasing()
		{
			// Setting null runs the setter, which removes the GameClientStateChange handler before
			// the game is released.
			this.EndTurnService = null;
			base.OnGameReleasing();
		}

		protected override void OnBeginShow(bool instant)
		{
			base.OnBeginShow(instant);
			// Each show starts with no selection, so the next Refresh leaves the validate button
			// disabled.
			this.SelectedHeroDefinitionName = null;
		}

		protected override void OnEndHide()
		{
			base.OnEndHide();
			this.UnbindHeroCards();
		}

		protected override void Refresh()
		{
			base.Refresh();
			NotificationHeroRecruitment notificationHeroRecruitment = base.GuiNotification as NotificationHeroRecruitment;
			this.Choice = notificationHeroRecruitment.Choice;
			Game.Assert(this.Choice != null);
			// An empty choice is logged, Choice is cleared and the notification is dismissed, so
			// no cards are bound.
			if (this.Choice.HeroDefinitionReferences.Length == 0)
			{
				Gui.LogError("A hero choice cannot have 0 options.");
				this.Choice = null;
				Gui.GuiNotificationService.DismissGuiNotification(base.GuiNotification, false);
				return;
			}
			this.ValidateButton.Enable = (this.SelectedHeroDefinitionName != null);
			this.HeroCardsTable.ReserveChildren(this.Choice.HeroDefinitionReferences.Length, this.HeroCardPrefab, "HeroRecruitmentCard");
			this.HeroCardsTable.RefreshChildrenIList<StaticString>(this.Choice.HeroDefinitionReferences, new AgeTransform.RefreshTableItem<StaticString>(this.BindHeroCard));
			this.HeroCardsTable.ArrangeChildren(false);
			// Centres the table by shifting it left by half its width, for example a width of 600
			// gives an offset of -300. ArrangeChildren must run first so that Width reflects the
			// bound cards.
			this.HeroCardsTable.PixelOffsetLeft = -0.5f * this.HeroCardsTable.Width;
			// The caption stays hidden until a card click finds a senator seat without a
			// representative.
			this.RecruitementCaption.Visible = false;
		}

		private void BindHeroCard(AgeTransform tableItem, StaticString heroDefinitionName, int index)
		{
			HeroDetailedCard heroDetailedCard = tableItem.GetComponent<HeroDetailedCard>();
			if (heroDetailedCard != null)
			{
				// Rebinds only a card that is empty or shows a different hero, so refreshing the
				// same choice keeps the existing bindings and only refreshes them.
				if (heroDetailedCard.GuiHero == null || heroDetailedCard.GuiHero.Name != heroDefinitionName)
				{
					heroDetailedCard.Bind(new GuiHero(heroDefinitionName), new HeroDetailedCard.SelectionDelegate(this.OnHeroCardCb), new HeroDetailedCard.SelectionDelegate(this.OnHeroDoubleClickCb), index, false, false);
					heroDetailedCard.BindPortrait(null);
				}
				heroDetailedCard.Refresh();
			}
		}

		private void UnbindHeroCards()
		{
			HeroDetailedCard[] componentsInChildren = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
			if (componentsInChildren != null)
			{
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					componentsInChildren[i].Unbind();
					componentsInChildren[i].UnbindPortrait();
				}
			}
		}

		private void OnHeroCardCb(HeroDetailedCard heroCard)
		{
			StaticString name = heroCard.GuiHero.Name;
			// Clicking the already selected hero again clears the selection, so each click
			// toggles.
			if (this.SelectedHeroDefinitionName != name)
			{
				this.SelectedHeroDefinitionName = name;
			}
			else
			{
				this.SelectedHeroDefinitionName = null;
			}
			((AgeControl)this.ValidateButton).AgeTransform.Enable = (this.SelectedHeroDefinitionName != null);
			this.RecruitementCaption.Visible = false;
			GuiPolitics guiPolitics = new GuiPolitics(heroCard.GuiHero.HeroPolitics.PoliticsDefinition);
			// The caption is shown only when the hero's politics has a senator with no
			// representative hero, and it names the politics title.
			if (guiPolitics.Senator != null && guiPolitics.Senator.RepresentativeHero == null)
			{
				this.RecruitementCaption.Visible = true;
				this.RecruitementCaption.Text = Gui.Localize("%NotificationHeroRecruitmentHiringCaptionTitle", new object[]
				{
					guiPolitics.Title
				});
			}
			HeroDetailedCard[] componentsInChildren = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
			// Syncs the card toggles so that only a card whose hero name equals the current
			// selection is on.
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].Toggle.State = (componentsInChildren[i].GuiHero != null && componentsInChildren[i].GuiHero.Name == this.SelectedHeroDefinitionName);
			}
			// A prepare order is posted on every click, deselection included, carrying the
			// choice's gauge index and the clicked card's index.
			Order order = new OrderPrepareHeroChoice(Gui.PlayerEmpire.Index, this.Choice.GaugeIndex, heroCard.CardIndex);
			Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		}

		private void OnHeroDoubleClickCb(HeroDetailedCard heroCard)
		{
			// Sets the selection directly rather than toggling it, so a double click on the
			// already selected card still validates that hero.
			this.SelectedHeroDefinitionName = heroCard.GuiHero.Name;
			this.OnValidateCb(this.ValidateButton.gameObject);
		}

		private void OnValidateCb(GameObject obj)
		{
			if (StaticString.IsNullOrEmpty(this.SelectedHeroDefinitionName))
			{
				return;
			}
			// Blocks a second recruit order while the first one's ticket has not been raised.
			if (this.ChoiceIsBeingProcessed)
			{
				Gui.Log("[Heroes] User clicked on Hero card in recruitment window before order was processed.");
				return;
			}
			this.ChoiceIsBeingProcessed = true;
			IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
			Ticket ticket;
			OrderRecruitHero order = new OrderRecruitHero(Gui.PlayerEmpire.Index, this.SelectedHeroDefinitionName, this.Choice.GaugeIndex);
			// OnOrderProcessed clears ChoiceIsBeingProcessed when the ticket is raised, whatever
			// its outcome.
			service.ActivePlayerController.PostOrder(order, out ticket, new System.EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
			Gui.GuiNotificationService.DismissGuiNotification(base.GuiNotification, false);
			// Cleared after dismissal so a later show or validation cannot reuse the recruited
			// hero's name.
			this.SelectedHeroDefinitionName = null;
		}

		private void OnPlayerEmpireChanged(Empire playerEmpire)
		{
			// Only a visible window toggles its notification off.
			if (base.Visible)
			{
				Gui.GuiNotificationService.ToggleGuiNotification(base.GuiNotification, false);
			}
		}

		private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
		{
			// Cards accept clicks only in client states the game window service reports as ready.
			// A turn-begin state marks the window dirty so it refreshes.
			this.HeroCardsTable.Enable = Gui.GuiGameWindowService.IsClientStateReady(e.GameClientStateType);
			if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
			{
				this.Dirty = true;
			}
		}

		private void OnOrderProcessed(object sender, TicketRaisedEventArgs eventArgs)
		{
			this.ChoiceIsBeingProcessed = false;
		}
	}
