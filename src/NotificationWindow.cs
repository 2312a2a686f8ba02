/*
 * Shows one GuiNotification in a window and sends its buttons and keys to GuiNotificationService,
 * always passing the bound notification. Load binds the GUI properties, wires each control to a
 * callback and aligns buttons. OnBeginShow sizes the container, subscribes to collection changes,
 * starts animations and registers a tutorial key. OnBeginHide unsubscribes, and OnEndHide removes
 * the key and clears the images. GuiNotification must be set before the window is shown, since
 * OnBeginShow and Refresh read it without a null check.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion

public class NotificationWindow : GuiWindow, IInputHandler, INotificationWindow
{
    /// <summary>
    /// On a first show these are hidden in OnBeginShow and revealed with their modifiers in
    /// OnEndShow; on later shows they are made visible and reset at once.
    /// </summary>
    public AgeTransform[] AnimateOnEndShowTransforms;

    // To avoid multiple onscreendirection for the same item
    private string tutorialKey;

    #region

    /// <summary>
    /// Base width, scaled in OnBeginShow by the upscale factor divided by 1.5; a factor of 3 gives
    /// 1324 * 2 = 2648.
    /// </summary>
    public static float NotificationImageWidth = 1324f;

    /// <summary>
    /// Base image height, scaled the same way and added to the title group height.
    /// </summary>
    public static float NotificationImageHeight = 712f;

    #endregion

    public NotificationWindow() {}

    public GuiNotification GuiNotification { get; set; }

    /// <summary>
    /// Chooses between the delayed reveal (true) and the immediate reset (false) for
    /// AnimateOnEndShowTransforms; it is read here but never set by this class.
    /// </summary>
    public bool FirstShow
    {
        get { return firstShow; }
        set { firstShow = value; }
    }

    [GuiBoundAttribute] protected AgeControlButton ModalButton { get; set; }

    [GuiBoundAttribute] protected AgeTransform TitleGroup { get; set; }

    [GuiBoundAttribute] protected AgeTransform MainContainer { get; set; }

    [GuiBoundAttribute] protected AgeControlButton NextNotificationButton { get; set; }

    [GuiBoundAttribute] protected AgeControlButton PreviousNotificationButton { get; set; }

    [GuiBoundAttribute] protected AgePrimitiveImage NotificationIcon { get; set; }

    [GuiBoundAttribute] protected AgePrimitiveImage NotificationImage { get; set; }

    [GuiBoundAttribute] protected AgePrimitiveLabel NotificationTitle { get; set; }

    [GuiBoundAttribute] protected AgePrimitiveLabel NotificationDescription { get; set; }

    [GuiBoundAttribute] protected AgeControlToggle AutoPopupToggle { get; set; }

    [GuiBoundAttribute] protected AgeControlButton MinimizeButton { get; set; }

    [GuiBoundAttribute] protected AgeControlButton DismissButton { get; set; }

    [GuiBoundAttribute] protected AgeControlButton ShowLocationButton { get; set; }


    private bool firstShow;

    /// <summary>
    /// Callbacks are given as method-name strings, so they must match the method names below;
    /// ModalButton and MinimizeButton share OnMinimizeCb.
    /// </summary>
    public virtual void BindControls()
    {
        ModalButton.OnActivateObject = base.gameObject;
        ModalButton.OnActivateMethod = "OnMinimizeCb";

        NextNotificationButton.OnActivateObject = base.gameObject;
        NextNotificationButton.OnActivateMethod = "OnNextNotificationCb";

        PreviousNotificationButton.OnActivateObject = base.gameObject;
        PreviousNotificationButton.OnActivateMethod = "OnPreviousNotificationCb";

        AutoPopupToggle.OnSwitchObject = base.gameObject;
        AutoPopupToggle.OnSwitchMethod = "OnSwitchAutoPopupCb";

        MinimizeButton.OnActivateObject = base.gameObject;
        MinimizeButton.OnActivateMethod = "OnMinimizeCb";

        DismissButton.OnActivateObject = base.gameObject;
        DismissButton.OnActivateMethod = "OnDismissCb";

        ShowLocationButton.OnActivateObject = base.gameObject;
        ShowLocationButton.OnActivateMethod = "OnShowLocationCb";
    }

    /// <summary>
    /// Returns true only for right click, exit, up and down; any other action returns false
    /// untouched.
    /// </summary>
    public virtual bool HandleInput(StaticString inputAction)
    {
        // Right click and exit both minimize, the same as the modal and minimize buttons.
        if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
        {
            OnMinimizeCb();
            return true;
        }

        if (inputAction == InputAction.Up)
        {
            OnNextNotificationCb();
            return true;
        }
        else if (inputAction == InputAction.Down)
        {
            OnPreviousNotificationCb();
            return true;
        }

        return false;
    }

    public bool IsBoundTo(GuiNotification guiNotif)
    {
        return this.GuiNotification == guiNotif;
    }

    /// <summary>
    /// The order matters: base loading comes first, and BindAllProperties must run before
    /// BindControls, which dereferences the bound properties.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();
        GuiBoundAttribute.BindAllProperties(this);
        BindControls();

        var buttonAligners = GetComponentsInChildren<GuiButtonAligner>();

        for (int i = 0; i < buttonAligners.Length; i++)
        {
            buttonAligners[i].Align();
        }

        if (this.NotificationImage != null)
        {
            // The OR can only turn CoversMouse on for the image, never off.
            this.NotificationImage.AgeTransform.CoversMouse |= base.AgeTransform.CoversMouse;
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // At an upscale factor of 1.5 this is 1, giving a 1324 wide container that is the title
        // height plus 712 tall.
        float upscaleFactor = AgeUtils.CurrentUpscaleFactor() / 1.5f;
        MainContainer.Width = Mathf.Round(NotificationImageWidth * upscaleFactor);
        MainContainer.Height = TitleGroup.Height + Mathf.Round(NotificationImageHeight * upscaleFactor);

        // The location button is shown and enabled only when the notification has a location,
        // matching the check in OnShowLocationCb.
        var visibility = this.GuiNotification.HasLocation;
        this.ShowLocationButton.AgeTransform.Visible = visibility;
        this.ShowLocationButton.AgeTransform.Enable = visibility;

        // Each show adds this handler and OnBeginHide removes it, so show and hide must stay
        // paired to avoid double calls.
        Gui.GuiNotificationService.PlayerEmpireNotificationsCollectionChanged +=
            GuiNotificationService_PlayerEmpireNotificationsCollectionChanged;
        MainContainer.StartAllModifiers();
        Dirty = true;

        for (int i = 0; i < AnimateOnEndShowTransforms.Length; i++)
        {
            if (FirstShow)
            {
                AnimateOnEndShowTransforms[i].Visible = false;
            }
            else
            {
                AnimateOnEndShowTransforms[i].Visible = true;
                AnimateOnEndShowTransforms[i].ResetAllModifiers(false, true);
            }
        }

        NotifyVisibilityChanged();

        ITutorialManagementService tutorialManagementService =
            Services.GetService<ITutorialManagementService>();

        // Any key from an earlier show is removed first, so at most one key per window is
        // registered; the key is the notification's runtime type name.
        if (tutorialManagementService != null)
        {
            if (!string.IsNullOrEmpty(tutorialKey))
            {
                tutorialManagementService.RemoveKey(tutorialKey);
            }

            // The only suitable key here is the get type
            tutorialKey = this.GuiNotification.GetType().ToString();
            tutorialManagementService.AddKey(tutorialKey);
        }
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();
        // Completes the first-show reveal that OnBeginShow deferred.
        if (FirstShow)
        {
            for (int i = 0; i < AnimateOnEndShowTransforms.Length; i++)
            {
                AnimateOnEndShowTransforms[i].Visible = true;
                AnimateOnEndShowTransforms[i].StartAllModifiers(true, true);
            }
        }
    }

    protected override void OnBeginHide(bool instant)
    {
        // Runs the container modifiers backward and unsubscribes before the base hide begins.
        MainContainer.StartAllModifiers(false);
        Gui.GuiNotificationService.PlayerEmpireNotificationsCollectionChanged -=
            GuiNotificationService_PlayerEmpireNotificationsCollectionChanged;

        base.OnBeginHide(instant);
        NotifyVisibilityChanged();
    }

    protected override void OnEndHide()
    {
        // Removes the key that OnBeginShow registered, when the service is still available.
        if (!string.IsNullOrEmpty(tutorialKey))
        {
            ITutorialManagementService tutorialManagementService =
                Services.GetService<ITutorialManagementService>();
            if (tutorialManagementService != null)
            {
                tutorialManagementService.RemoveKey(tutorialKey);
            }
        }

        // Drops the image references while hidden; Refresh sets them again.
        this.NotificationIcon.Image = null;
        this.NotificationImage.Image = null;
        base.OnEndHide();
    }

    protected virtual void OnDismissCb(GameObject obj = null)
    {
        Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification, true);
    }

    /// <summary>
    /// Does nothing when the notification has no location; otherwise shows it, then toggles the
    /// notification with false.
    /// </summary>
    protected virtual void OnShowLocationCb(GameObject obj = null)
    {
        if (this.GuiNotification.HasLocation)
        {
            this.GuiNotification.ShowLocation();
            Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
        }
    }

    /// <summary>
    /// Hides the window when the game is released so it does not outlive the game.
    /// </summary>
    protected override void OnGameReleasing()
    {
        base.OnGameReleasing();
        Gui.GuiService.HideWindow(this, false);
    }

    protected virtual void OnMinimizeCb(GameObject obj = null)
    {
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, true);
    }

    protected virtual void OnNextNotificationCb(GameObject obj = null)
    {
        Gui.GuiNotificationService.NavigateToNextNotification(this.GuiNotification);
    }

    protected virtual void OnPreviousNotificationCb(GameObject obj = null)
    {
        Gui.GuiNotificationService.NavigateToPreviousNotification(this.GuiNotification);
    }

    protected virtual void OnSwitchAutoPopupCb(GameObject obj = null)
    {
        // Copies the toggle into the notification; Refresh copies it back the other way.
        this.GuiNotification.AutoPopUp = this.AutoPopupToggle.State;
    }

    /// <summary>
    /// The image and description are fetched only when their transforms are visible; the icon,
    /// title, toggle and navigation always update.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        this.NotificationIcon.Image = this.GuiNotification.GetIcon(Gui.ImageSize.Medium);
        if (this.NotificationImage.AgeTransform.Visible)
        {
            this.NotificationImage.Image = this.GuiNotification.GetImage();
        }

        this.NotificationTitle.Text = this.GuiNotification.GetTitle();
        if (this.NotificationDescription.AgeTransform.Visible)
        {
            this.NotificationDescription.Text = this.GuiNotification.GetDescription();
        }

        this.AutoPopupToggle.State = this.GuiNotification.AutoPopUp;
        this.RefreshNavigation();
    }

    /// <summary>
    /// Adding or removing notifications can change which neighbors exist, so only the navigation
    /// buttons are recomputed.
    /// </summary>
    private void GuiNotificationService_PlayerEmpireNotificationsCollectionChanged(object sender,
                                                                                  CollectionChangeEventArgs e)
    {
        this.RefreshNavigation();
    }

    /// <summary>
    /// Each button is enabled only if the service reports a neighbor in that direction.
    /// </summary>
    private void RefreshNavigation()
    {
        this.NextNotificationButton.AgeTransform.Enable =
            Gui.GuiNotificationService.CanNavigateToNextNotification(this.GuiNotification);
        this.PreviousNotificationButton.AgeTransform.Enable =
            Gui.GuiNotificationService.CanNavigateToPreviousNotification(this.GuiNotification);
    }

    #region INotificationWindow Members

    /// <summary>
    /// These explicit members expose the base window's state through INotificationWindow.
    /// </summary>
    AgeTransform INotificationWindow.AgeTransform
    {
        get { return base.AgeTransform; }
    }

    bool INotificationWindow.Visible
    {
        get { return base.Visible; }
    }

    bool INotificationWindow.Showing
    {
        get { return base.Showing; }
    }

    bool INotificationWindow.Hiding
    {
        get { return base.Hiding; }
    }

    #endregion
}
