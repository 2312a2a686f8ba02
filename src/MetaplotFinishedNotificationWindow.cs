/*
 * Shows the end of a metaplot with localized lore and effects text. On the first show the lore is
 * typed out by the typewriter modifier; later shows reset the modifier and label so the full lore
 * appears at once.
 */
using Cyrotor;
using UnityEngine;

public class MetaplotFinishedNotificationWindow : NotificationWindow
	{
		public AgeControlScrollView LoreScrollView;

		public AgePrimitiveLabel LoreDescriptionLabel;

		public AgeControlScrollView EffectsScrollView;

		public AgePrimitiveLabel EffectsDescriptionLabel;

		private AgeModifierTypewriter loreModifier;

		private NotificationMetaplotFinished NotificationMetaplotFinished
		{
			get;
			set;
		}

		protected override void Awake()
		{
			base.Awake();
			// Cached once in Awake because every show reuses this typewriter component.
			this.loreModifier = this.LoreDescriptionLabel.GetComponent<AgeModifierTypewriter>();
		}

		protected override void OnBeginShow(bool instant)
		{
			base.OnBeginShow(instant);
			this.NotificationMetaplotFinished = (this.GuiNotification as NotificationMetaplotFinished);
			// A mismatched notification triggers the assert and leaves both labels unchanged.
			if (this.NotificationMetaplotFinished == null)
			{
				Gui.AssertNotNull(this.NotificationMetaplotFinished);
				return;
			}
			this.LoreDescriptionLabel.Text = Gui.Localize(this.NotificationMetaplotFinished.GetLoreDescription());
			this.EffectsDescriptionLabel.Text = Gui.Localize(this.NotificationMetaplotFinished.GetEffectsDescription());
			// The typewriter animation runs only on the first show, from character 0 at speed 50.
			if (this.FirstShow)
			{
				this.loreModifier.SetupModifier(this.LoreDescriptionLabel.Text, 0, 50f);
				return;
			}
			// Later shows skip the animation by resetting the modifier to its end and the cursors
			// to -1 before recomputing the text.
			this.loreModifier.GetComponent<AgeModifierTypewriter>().ResetToEnd();
			this.LoreDescriptionLabel.CurrentLine = -1;
			this.LoreDescriptionLabel.CurrentCharInLine = -1;
			this.LoreDescriptionLabel.ComputeText();
		}
	}
