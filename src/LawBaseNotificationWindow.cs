/*
 * Shows a law card for a law notification. The card is instantiated in the slot on the first show
 * and reused afterwards. It is bound to the notification's law and senate on each show and unbound
 * on hide.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class LawBaseNotificationWindow : NotificationWindow
	{
		public AgeTransform LawCardSlot;

		public GameObject LawCardPrefab;

		private LawCard lawCard;

		public NotificationSimpleLaw NotificationSimpleLaw
		{
			get
			{
				return base.GuiNotification as NotificationSimpleLaw;
			}
		}

		protected override void OnBeginShow(bool instant)
		{
			base.OnBeginShow(instant);
			// Only the first show instantiates the card, so later shows rebind the same instance.
			if (null == this.lawCard)
			{
				AgeTransform ageTransform = this.LawCardSlot.InstantiateChild(this.LawCardPrefab, "Child");
				Gui.AssertNotNull(ageTransform);
				this.lawCard = ageTransform.GetComponent<LawCard>();
				Gui.AssertNotNull(this.lawCard);
			}
			this.lawCard.Bind(this.NotificationSimpleLaw.Law, this.NotificationSimpleLaw.Senate, false, false);
		}

		protected override void OnEndHide()
		{
			base.OnEndHide();
			this.lawCard.Unbind();
		}
	}
