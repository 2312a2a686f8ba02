/*
 * Adds a minor faction card and a negotiation button to a simple description notification about
 * meeting a minor empire. The button opens the diplomacy window bound to that minor empire and the
 * notification's home system.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class MinorEmpireMetNotificationWindow : SimpleDescriptionNotificationWindow
	{
		public MinorFactionCard MinorFactionCard;

		public AgeTransform NegotiationButton;

		public NotificationMinorEmpireMet NotificationMinorEmpireMet
		{
			get
			{
				return base.GuiNotification as NotificationMinorEmpireMet;
			}
		}

		protected GuiFaction GuiFaction
		{
			get;
			set;
		}

		protected MinorEmpire MinorEmpire
		{
			get
			{
				return this.NotificationMinorEmpireMet.MinorEmpire;
			}
		}

		protected override void Refresh()
		{
			base.Refresh();
			this.MinorFactionCard.Refresh(Gui.PlayerEmpire as MajorEmpire, this.MinorEmpire, Gui.ImageSize.Mood);
			// Places the card just above the description group; for example, a height of 120 and a
			// bottom margin of 10 give a margin of 130.
			this.MinorFactionCard.AgeTransform.PixelMarginBottom = this.DescriptionGroup.Height + this.DescriptionGroup.PixelMarginBottom;
			// The button is shown only for ownership types ordered before Slavery in the
			// enumeration.
			this.NegotiationButton.Visible = (this.MinorEmpire.OwnershipType < MinorEmpireOwnershipType.Slavery);
		}

		private void OnOpenMinorFactionWindowCb(GameObject obj = null)
		{
			MinorFactionDiplomacyModalWindow window = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>(true);
			window.Bind(this.MinorEmpire, this.NotificationMinorEmpireMet.HomeSystem);
			Gui.GuiService.ShowWindow(window, false);
		}
	}
