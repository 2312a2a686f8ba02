/*
 * Shows an empire's identity: its leader portrait, its leader title under the current government,
 * its faction, affinity, major population and a scrollable list of active faction traits. Bind
 * wraps the empire in a new GuiEmpire. The portrait is loaded when the panel starts showing, or at
 * bind time if the panel is already visible, and released on hide or on unbind while visible. The
 * portrait prefers a 3D model in PortraitDisplay and falls back to the faction's leader image.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;

public class EmpireDescriptionSidePanel : SidePanel
{
   #region Unity Fields

   public AgePrimitiveImage PortraitImage;

   public AnimatedPortraitDisplay PortraitDisplay;

   public AgeTransform LeaderGroup;

   public AgePrimitiveLabel LeaderLabel;

   public AgePrimitiveLabel FactionLabel;

   public AgePrimitiveLabel AffinityLabel;

   public AgePrimitiveLabel MajorPopulationLabel;

   public Transform FactionTraitItemPrefab;

   public AgeControlScrollView TraitsScrollView;

   public AgeTransform TraitsList;

   #endregion

   #region Properties

   public Empire InspectedEmpire { get; private set; }
   private GuiEmpire GuiEmpire { get; set; }

   #endregion

   #region Fields

   /// <summary>
   /// True only after ShowPortrait has bound a 3D model, so HidePortrait unbinds the display only
   /// then.
   /// </summary>
   private bool portraitLoaded;

   #endregion

   #region Methods

   /// <summary>
   /// Shows the portrait at once when the panel is already visible, since no show callback will
   /// follow.
   /// </summary>
   public void Bind(Empire empire)
   {
      this.InspectedEmpire = empire;
      this.GuiEmpire = new GuiEmpire(this.InspectedEmpire);

      if (this.AgeTransform.Visible)
      {
         this.ShowPortrait();
      }
   }

   /// <summary>
   /// Releases the portrait before clearing the empire, while the references are still set.
   /// </summary>
   public void Unbind()
   {
      if (this.AgeTransform.Visible)
      {
         this.HidePortrait();
      }

      this.GuiEmpire = null;
      this.InspectedEmpire = null;
   }

   protected override void OnBeginShow(bool instant)
   {
      base.OnBeginShow(instant);
      this.ShowPortrait();
   }

   /// <summary>
   /// The portrait is released after the base hide completes.
   /// </summary>
   protected override void OnEndHide()
   {
      base.OnEndHide();
      this.HidePortrait();
   }

   /// <summary>
   /// Has no null guard, so Bind must have run first. It fills every label and tooltip, rebuilds
   /// the trait list and sizes the panel to its content.
   /// </summary>
   protected override void Refresh()
   {
      base.Refresh();

      ActiveGovernment activeGovernment = this.InspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>().Senate.Government;
      GuiGovernment guiGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(activeGovernment.Definition.Name);
      // The government's leader format is localized with the leader name as its argument.
      this.LeaderLabel.Text = Gui.Localize(guiGovernment.LeaderFormat(activeGovernment), this.GuiEmpire.GetLeaderName(this.GuiEmpire.Empire, false, true, false));
      // The leader group fits the label plus twice its top margin; for example 40 + 2 × 5 = 50.
      this.LeaderGroup.Height = this.LeaderLabel.AgeTransform.Height + 2.0f * this.LeaderLabel.AgeTransform.PixelMarginTop;

      AgeTooltip ageTooltip = this.LeaderGroup.AgeTooltip;
      ageTooltip.Class = guiGovernment.TooltipClass;
      ageTooltip.Content = guiGovernment.Name;
      ageTooltip.Target = guiGovernment;
      ageTooltip.Context = this.InspectedEmpire;

      this.FactionLabel.Text = this.GuiEmpire.GuiFaction.LocalizedName;
      this.FactionLabel.AgeTransform.AgeTooltip.Content = this.GuiEmpire.GuiFaction.Description;

      GuiFactionTrait guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(this.InspectedEmpire.Faction.Affinity.Name);
      this.AffinityLabel.Text = guiFactionTrait.Title;

      ageTooltip = this.AffinityLabel.AgeTransform.AgeTooltip;
      ageTooltip.Class = guiFactionTrait.TooltipClass;
      // The affinity tooltip gets no text content, only its class and target.
      ageTooltip.Content = string.Empty;
      ageTooltip.Target = guiFactionTrait;

      GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(this.InspectedEmpire.Faction.FindMajorPopulation().Name);
      this.MajorPopulationLabel.Text = guiPopulationDefinition.GetFullTitle();
      this.MajorPopulationLabel.AgeTransform.AgeTooltip.Content = guiPopulationDefinition.Description;

      List<GuiFactionTrait> traits = this.GuiEmpire.GetActiveTraits();
      // One "TraitItem" child is reserved per active trait, each is filled through
      // GuiFaction.CommonRefreshFactionTrait, and the list scrolls back to the top.
      this.TraitsList.ReserveChildren(traits.Count, this.FactionTraitItemPrefab, "TraitItem");
      this.TraitsList.RefreshChildrenIList(traits, this.RefreshFactionTraitItem);
      this.TraitsScrollView.ResetUp();

      this.ContentGroup.ArrangeChildren(false);
      this.AgeTransform.Height = this.ContentGroup.Height;
   }

   private void RefreshFactionTraitItem(AgeTransform tableItem, GuiFactionTrait factionTrait, int index)
   {
       GuiFaction.CommonRefreshFactionTrait(tableItem, factionTrait, index, this.AgeTransform, this.InspectedEmpire);
   }

   /// <summary>
   /// Asserts the bound empire and its faction. It sets the leader image first, then, if a display
   /// exists and LoadModel returns an object, binds it, shows the display instead of the image and
   /// records the load. Otherwise the image stays visible and any display is hidden.
   /// </summary>
   private void ShowPortrait()
   {
      Gui.Assert(this.InspectedEmpire != null);
      Gui.Assert(this.GuiEmpire != null);
      Gui.Assert(this.GuiEmpire.GuiFaction != null);

      this.PortraitImage.Image = this.GuiEmpire.GuiFaction.GetImage(Gui.ImageSize.Leader);

      if (this.PortraitDisplay != null)
      {
         GameObject faction3DObject = this.GuiEmpire.GuiFaction.LoadModel(false);
         if (faction3DObject != null)
         {
            this.PortraitDisplay.Bind(faction3DObject);
            this.PortraitDisplay.AgeTransform.Visible = true;
            this.PortraitImage.AgeTransform.Visible = false;
            this.portraitLoaded = true;
            return;
         }
      }

      this.PortraitImage.AgeTransform.Visible = true;
      if (this.PortraitDisplay != null)
      {
         this.PortraitDisplay.AgeTransform.Visible = false;
      }
   }

   /// <summary>
   /// Unbinds the display only when a model was loaded, then resets the flag so a repeated call
   /// does nothing.
   /// </summary>
   private void HidePortrait()
   {
      if (this.portraitLoaded)
      {
         if (this.PortraitDisplay != null)
         {
            this.PortraitDisplay.Unbind();
         }
         this.portraitLoaded = false;
      }
   }
   #endregion
}
