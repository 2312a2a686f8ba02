/*
 * Non-blocking message box: callers set its properties, then show it. OnBeginShow fills the
 * labels, hides a button whose title is empty, tints the background by Type and, when
 * TimeoutDuration is nonzero, starts a gauge and a countdown coroutine. Validating or cancelling,
 * by button, input or timeout, raises ActiveEventHandler with Ok or Cancel, stops the countdown
 * and hides the window.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using System;
using System.Collections;
using UnityEngine;

public class MessageBoxNonBlockingWindow : GuiWindow, IInputHandler
{
  // Fields
  public AgeTransform BackgroundGroup;

  public AgePrimitiveImage Background;

  public AgeTransform MainContainer;

  public AgePrimitiveLabel TitleLabel;

  public AgePrimitiveLabel MessageLabel;

  public AgeControlScrollView MessageScrollView;

  public AgeControlButton ValidateButton;
  
  public AgeControlButton CancelButton;

  public AgePrimitiveLabel ValidateLabel;

  public AgePrimitiveLabel CancelLabel;

  public AgeTransform TimeoutGroup;

  public AgeModifierSet TimeoutGaugeModifier;

  public Color WarningColor = Color.red;

  public Color ImportantColor = Color.blue;

  public Color InformativeColor = Color.gray;

  // Properties
  public string Message { get; set; }

  public MessageBoxType Type { get; set; }

  public string ValidateMethod { get; set; }

  public GameObject ValidateTarget { get; set; }

  public string Title { get; set; }

  public string ValidateTitle { get; set; }

  public string CancelTitle { get; set; }

  public MessageBoxResultEventArgs.EventHandler ActiveEventHandler { get; set; }

  public int TimeoutDuration { get; set; }

  // Methods
  public bool HandleInput(StaticString inputAction)
  {
    if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
    {
      this.OnCancelCb();
    }
    else if (inputAction == InputAction.Validate)
    {
      this.OnValidateCb();
    }

    // Always reports the input as handled, including actions it ignores.
    return true;
  }

  protected override void OnBeginShow(bool instant)
  {
    base.OnBeginShow(instant);

    TitleLabel.Text = Title;
    MessageLabel.Alignement = AgeTextAnchor.MiddleLeft;
    MessageLabel.Text = Message;

    // Single-line messages are centered; longer ones stay left-aligned.
    if(MessageLabel.TextLines.Count < 2)
    {
      MessageLabel.Alignement = AgeTextAnchor.MiddleCenter;
    }

    MessageScrollView.OnPositionRecomputed();

    if (this.TimeoutDuration != 0)
    {
      this.TimeoutGroup.Visible = true;
      this.TimeoutGaugeModifier.ModifierItems[0].Duration = this.TimeoutDuration;
      this.TimeoutGaugeModifier.StartModifiers(true);
      // Started by name so the string-based StopCoroutine calls in both callbacks can stop it.
      this.StartCoroutine("RefreshTimeout");
    }
    else
    {
      this.TimeoutGroup.Visible = false;
    }

    ValidateLabel.Text = ValidateTitle;
    CancelLabel.Text = CancelTitle;

    // A null or empty title hides its button, so a box can show one, two or no buttons.
    ValidateButton.AgeTransform.Visible = !string.IsNullOrEmpty(ValidateTitle);
    CancelButton.AgeTransform.Visible = !string.IsNullOrEmpty(CancelTitle);

    switch (Type)
    {
      case MessageBoxType.WARNING:
        this.Background.TintColor = this.WarningColor;
        break;
      case MessageBoxType.IMPORTANT:
        this.Background.TintColor = this.ImportantColor;
        break;
      case MessageBoxType.INFORMATIVE:
        this.Background.TintColor = this.InformativeColor;
        break;
    }

    this.MainContainer.ArrangeChildren();
    // Moves the container up by half its arranged height to center it vertically.
    this.MainContainer.PixelOffsetTop = -0.5f * this.MainContainer.Height;
  }

  protected override void OnBeginHide(bool instant)
  {
    base.OnBeginHide(instant);
  }

  /// <summary>
  /// Each frame Message is localized as a format with the remaining seconds as its argument; when
  /// the gauge stops running the box cancels itself.
  /// </summary>
  private IEnumerator RefreshTimeout()
  {
    while (this.TimeoutGaugeModifier.ModifiersRunning)
    {
      float remainingDuration = this.TimeoutGaugeModifier.ModifierItems[0].Duration - this.TimeoutGaugeModifier.ModifierItems[0].CurrentTime;
      this.MessageLabel.Text = Gui.Localize(this.Message, remainingDuration.ToString(0, false, false));
      yield return null;
    }

    this.OnCancelCb();
  }

  private void OnValidateCb()
  {
    if (ActiveEventHandler != null)
    {
      ActiveEventHandler(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
    }

    this.StopCoroutine("RefreshTimeout");
    Gui.GuiService.HideWindow(this, false);
  }

  private void OnCancelCb()
  {
    if (ActiveEventHandler != null)
    {
      ActiveEventHandler(this, new MessageBoxResultEventArgs(MessageBoxResult.Cancel));
    }

    this.StopCoroutine("RefreshTimeout");
    Gui.GuiService.HideWindow(this, false);
  }
}
