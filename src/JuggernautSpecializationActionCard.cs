/*
 * Renders one selectable juggernaut specialization card with a title, image, description, cost
 * line, failure reasons and an optional hint button. Bind asks the specialization's action whether
 * it can run on the given ship, and that answer decides whether the toggle can be used. The
 * failures collected by that check feed both the failure text and the hint button. The toggle,
 * double-click and hint callbacks forward the specialization, or a cancel message, to the client.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class JuggernautSpecializationActionCard : GuiBehaviour
{
        public AgeControlToggle SelectionToggle;
        public AgeTransform ContentTable;
        public AgePrimitiveLabel Title;
        public AgePrimitiveImage Image;
        public AgePrimitiveLabel Description;
        public AgeTransform CostLine;
        public AgePrimitiveLabel Cost;
        public AgePrimitiveLabel Failure;
        public AgeTransform FailureSeparator;

        public AgeTooltip Tooltip;
        public GuiButtonHint HintButton;

        public GuiJuggernautSpecialization GuiSpecialization { get; private set; }
        private GameObject client;

        /// <summary>
        /// This list is reused across binds. Bind clears it before CanBeExecuted fills it, so
        /// failures from a previous ship do not leak into this card.
        /// </summary>
        private List<FailureInfo> failureInfos = new List<FailureInfo>();

        public void Bind(Ship juggernaut, GuiJuggernautSpecialization guiSpecialization, GameObject client)
        {
                this.GuiSpecialization = guiSpecialization;
                this.client = client;

                this.SelectionToggle.State = false;
                this.Title.Text = this.GuiSpecialization.Title;
                this.Image.Image = this.GuiSpecialization.GetImage(Gui.ImageSize.Large);
                this.Description.Text = this.GuiSpecialization.Description;
                this.failureInfos.Clear();
                this.SelectionToggle.Enable = guiSpecialization.SpecializeJuggernautShipActionDefinition.CanBeExecuted(juggernaut, failureInfos);

                string finalCostsString = guiSpecialization.GetFinalCostsString(juggernaut);
                if (!string.IsNullOrEmpty(finalCostsString))
                {
                        this.CostLine.Visible = true;
                        this.Cost.Text = finalCostsString;
                        // Children are rearranged after the cost text changes, so the line's
                        // layout matches the new text.
                        this.CostLine.ArrangeChildren(false);
                }
                else
                {
                        this.CostLine.Visible = false;
                }

                string failureString = Gui.FormatFailureInfos(this.failureInfos, Gui.Rounding.None);
                if (!string.IsNullOrEmpty(failureString))
                {
                        this.Failure.Visible = true;
                        this.FailureSeparator.Visible = true;
                        this.Failure.Text = failureString;
                }
                else
                {
                        this.Failure.Visible = false;
                        this.FailureSeparator.Visible = false;
                }

                Gui.FormatButtonHint(this.HintButton.AgeTransform, failureInfos);
                if (this.HintButton.IsActive())
                {
                        this.HintButton.AgeTransform.Enable = true;
                        // The hint line is appended to whatever the failure text holds, after the
                        // failure block's visibility was already chosen above.
                        this.Failure.Text += "\n" + Gui.Localize("%MissingTechnologyClickDescription");
                }
                else
                {
                        this.HintButton.AgeTransform.Enable = false;
                }

                // The table is arranged last, after every visibility and text change, and the card
                // then takes its height. Arranging earlier would size the card from stale content.
                this.ContentTable.ArrangeChildren(false);

                this.AgeTransform.Height = this.ContentTable.Height;
        }

        public void Unbind()
        {
                this.SelectionToggle.State = false;
                this.GuiSpecialization = null;
                this.client = null;
        }

        private void OnToggleCb(GameObject obj)
        {
                this.SelectionToggle.State = true; // forcing Toggle's state saving, otherwise we won't be able to find out if the user selected this entry in case the card was unselected & selected again
                // Sends the specialization rather than the card, so the client identifies the
                // choice by its data.
                this.client.SendMessage("OnToggleSpecialization", this.GuiSpecialization);
        }

        private void OnDoubleClickCb(GameObject obj)
        {
                this.client.SendMessage("OnDoubleClickSpecialization", this.GuiSpecialization);
        }

        public void OnHintCb()
        {
                // The cancel message goes out only when the hint is active and ActivateHint
                // reports success, and only if a client is bound.
                if (HintButton.IsActive() && HintButton.ActivateHint())
                {
                        if (this.client != null)
                        {
                                this.client.SendMessage("OnCancelCb", this.gameObject);
                        }
                }
        }
}
