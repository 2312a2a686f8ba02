/*
 * Shows the loading screen: a background image and caption chosen from the local player's faction
 * or population, a rolling list of recent progress messages with an eased progress bar, one
 * loading tip, and in multiplayer a table of each user's load status. Load fetches the window's
 * GUI element and all tips. OnBeginShow reads the session, picks the image and tip, subscribes to
 * Progress and MultiplayerProgress events and sets the loading audio state, and OnEndHide undoes
 * the subscriptions and audio. Each frame SpecificUpdate moves the bar toward Progress.Current and
 * lists new messages, while UpdateProgressBar, run on each progress event, decides when the bar
 * restarts from zero. Shown tips are remembered in the application registry so later screens
 * prefer tips not yet seen.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Progress = Cyrotor.Diagnostics.Progress;
using MultiplayerProgress = Cyrotor.Diagnostics.MultiplayerProgress;

public class LoadingWindow : GuiWindow
{
  // Fields

  public AgePrimitiveImage LoadingImage;

  public AgePrimitiveLabel Caption;

  public AgeTransform ProgressValue;

  public AgeTransform ProgressItemTable;

  public Transform ProgressItemPrefab;

  public AgePrimitiveLabel TipLabel;

  public AgeTransform PlayerLoadStatusGroup;

  public AgeTransform PlayerLoadStatusTable;

  public Transform PlayerLoadStatusPrefab;

  public Texture2D temporaryImage;

  // Fields
  private const int MaxProgressItems = 5;

  private const float Speed = 2.0f;

  /// <summary>
  /// Newest message first, capped at MaxProgressItems, and rebuilt into ProgressItemTable whenever
  /// the message changes.
  /// </summary>
  private readonly List<string> progressStrings = new List<string>(MaxProgressItems);

  private LoadingWindowGuiElement loadingGuiElement;

  private string lastCaption = string.Empty;

  /// <summary>
  /// Fraction the bar actually displays, eased toward Progress.Current in SpecificUpdate and reset
  /// to zero by UpdateProgressBar.
  /// </summary>
  private float currentProgress;

  /// <summary>
  /// Value and caption seen at the previous progress event, compared in UpdateProgressBar to detect
  /// a new loading phase.
  /// </summary>
  private float lastProgress;

  private StringBuilder format = new StringBuilder();

  private string newItem = string.Empty;

  private string previousItem = string.Empty;

  [NonSerialized]
  private LoadingTipGuiElement[] loadingTips;

  /// <summary>
  /// One entry per tip, indexed like loadingTips: an empty entry marks a tip not yet shown,
  /// otherwise it holds that tip's one-based number. The array is saved in the registry joined by
  /// ';'.
  /// </summary>
  [NonSerialized]
  private string[] excludedLoadingTipNumbers;

  private IDatabase<LoadingTipGuiElement> loadingTipGuiElementsDatabase = Databases.GetDatabase<LoadingTipGuiElement>(false);

  // Properties
  public ISessionService SessionService { get; private set; }

  public ILobbySlotController SlotController { get; private set; }

  public bool DontDisplayAnyLoadingTip { get; set; }

  // Methods
  protected override IEnumerator Load()
  {
    yield return base.Load();

    // The element is looked up by this class's type name; LoadImageAndCaption relies on it and
    // returns with a warning while it is null.
    loadingGuiElement = Gui.GetGuiElement<LoadingWindowGuiElement>(this.GetType().ToString());
    Gui.Assert(!(loadingGuiElement == null));

    this.loadingTipGuiElementsDatabase = Databases.GetDatabase<LoadingTipGuiElement>(false);
    this.loadingTips = this.loadingTipGuiElementsDatabase.GetValues();
  }

  protected override void Unload()
  {
    this.loadingTips = null;
    this.loadingTipGuiElementsDatabase = null;
    this.loadingGuiElement = null;

    base.Unload();
  }

  protected override void OnBeginShow(bool instant)
  {
    base.OnBeginShow(instant);

    this.SessionService = Services.GetService<ISessionService>();
    // The session is cast directly, so it must implement ILobbySlotController or this throws.
    this.SlotController = (ILobbySlotController)SessionService.Session;

    LoadImageAndCaption();

    this.progressStrings.Clear();
    // Clearing previousItem makes the first message of this showing get listed even if it equals
    // the last one from a previous showing.
    this.previousItem = string.Empty;

    // Subscribed before the first UpdateProgressBar call; OnEndHide removes the handler.
    Progress.ProgressChange += this.Progress_ProgressChange;
    this.UpdateProgressBar();

    {
      LoadingTipGuiElement availableLoadingTip = null;
      int loadingTipNumber = 0;
      string loadingTipNumberString = string.Empty;
      if (!this.DontDisplayAnyLoadingTip)
      {
        this.excludedLoadingTipNumbers = Cyrotor.Unity.Framework.Application.Registry.GetArrayValue<string>(GameApplication.Registers.ExcludedLoadingTipNumbers, string.Empty);
        // The stored array is discarded when its length no longer matches the number of tips, or
        // when it has no empty entry, meaning every tip has been shown once.
        if (this.excludedLoadingTipNumbers.Length != this.loadingTips.Length || !this.excludedLoadingTipNumbers.Contains(string.Empty))
        {
          this.ResetExcludedLoadingTipsArray();
        }
        // If every remaining tip is already shown, missing from the database or tied to
        // unavailable DLC, a fresh cycle starts and one more attempt is made; that attempt may
        // still find nothing, leaving the tip hidden.
        if (!this.TryGetLoadingTip(out loadingTipNumber, out loadingTipNumberString, out availableLoadingTip))
        {
          this.ResetExcludedLoadingTipsArray();
          this.TryGetLoadingTip(out loadingTipNumber, out loadingTipNumberString, out availableLoadingTip);
        }
      }
      if (availableLoadingTip != null)
      {
        this.TipLabel.AgeTransform.Visible = true;
        this.TipLabel.Text = availableLoadingTip.Title;
        AgeTransform ageTransform = this.TipLabel.AgeTransform.Parent;

        if (ageTransform)
        {
          ageTransform.Visible = true;
        }

        // Marks the shown tip, e.g. index 2 stores "3", and saves the whole array so the next
        // loading screen skips it.
        this.excludedLoadingTipNumbers[loadingTipNumber] = loadingTipNumberString;
        Cyrotor.Unity.Framework.Application.Registry.SetValue(GameApplication.Registers.ExcludedLoadingTipNumbers, string.Join(";", this.excludedLoadingTipNumbers));
      }
      else
      {
        this.TipLabel.AgeTransform.Visible = false;
        AgeTransform tipParentTransform = this.TipLabel.AgeTransform.Parent;

        if (tipParentTransform)
        {
          tipParentTransform.Visible = false;
        }
      }
    }

    // Hide the player load statuses if I'm not playing a multiplayer game.
    if (this.SessionService != null && this.SessionService.Session != null && this.SessionService.Session.SessionMode != SessionMode.Single)
    {
      this.PlayerLoadStatusGroup.Visible = true;
      // Each user status change rebuilds the table. OnEndHide removes this handler even in single
      // player, where removing an absent handler has no effect.
      MultiplayerProgress.ProgressChange += this.MultiplayerProgress_ProgressChange;
      this.UpdatePlayerLoadStatus();
    }
    else
    {
      this.PlayerLoadStatusGroup.Visible = false;
    }

    // Start loading sound
    IAudioService audioService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Audio.IAudioService>();
    audioService.SetState(985442775, 3573931707);

    if (Gui.ChromaService.SdkAvailable)
    {
      // Tints the chroma lighting with the empire color of the local player's lobby slot.
      Gui.ChromaService.UpdateDefaultChromaColor(Gui.ChromaService.EmpireChromaColors[this.GetLobbySlot().ColorIndex], true);
    }
  }

  protected override void OnEndHide()
  {
    // Stop sound
    IAudioService audioService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Audio.IAudioService>();
    audioService.SetState(985442775, 782826392);

    Progress.ProgressChange -= this.Progress_ProgressChange;
    MultiplayerProgress.ProgressChange -= this.MultiplayerProgress_ProgressChange;

    base.OnEndHide();
  }

  protected override void SpecificUpdate()
  {
    base.SpecificUpdate();

    if (this.Visible && Progress.IsProgressing)
    {
      // we have to slow down the speed of the progress bar to more match the "Load" message.
      if (this.currentProgress != Progress.Current)
      {
        // Example: at Speed 2 and a 0.016 s frame the bar gains 0.032, so from 0.48 with
        // Progress.Current at 0.5 it reaches 0.512 and is clamped back to 0.5.
        this.currentProgress += Time.deltaTime * Speed;
        this.currentProgress = Mathf.Min(Progress.Current, this.currentProgress);
      }

      // The builder is reused by truncating it rather than allocating a new one each frame.
      this.format.Length = 0;

      if (Progress.Message != null)
      {
        this.format.Append(Progress.Message);

        // A trailing carriage return is dropped so the same message with and without it does not
        // count as a new item.
        if ((this.format.Length > 0) && (this.format[this.format.Length - 1] == '\r'))
        {
          this.format.Remove(this.format.Length - 1, 1);
        }
      }

      this.newItem = format.ToString();
      // Only a changed message reshuffles the table; an unchanged one leaves it untouched every
      // frame.
      if (this.newItem != this.previousItem)
      {
        this.progressStrings.Insert(0, this.newItem);
        this.previousItem = this.newItem;

        // Drops the oldest entries from the end until at most five remain.
        while (this.progressStrings.Count > MaxProgressItems)
        {
          this.progressStrings.RemoveAt(this.progressStrings.Count - 1);
        }

        this.ProgressItemTable.ReserveChildren(this.progressStrings.Count, this.ProgressItemPrefab, "Item");
        this.ProgressItemTable.RefreshChildrenIList(this.progressStrings, this.RefreshProgressItem);
        this.ProgressItemTable.ArrangeChildren();
      }

      // The fraction is scaled to a percentage: 0.5 gives 50.
      this.ProgressValue.PercentRight = (100.0f * this.currentProgress);
    }
  }

  /// <summary>
  /// Picks the image in priority order: the affinity visual of the slot's known faction, then the
  /// affinity named in its population description, then a random texture from the element's paths.
  /// The caption is set only when one of these succeeds.
  /// </summary>
  private void LoadImageAndCaption()
  {
    if (loadingGuiElement == null)
    {
      Gui.LogWarning("loadingGuiElement is null. We are calling this method before the Load of after the Unload.");
      return;
    }

    LobbySlot lobbySlot = this.GetLobbySlot();
    if (lobbySlot == null)
    {
      Gui.LogWarning("LobbySlot is null. Something went wrong.");
      return;
    }

    #region Known player's faction/population

    AffinityGuiElement affinityVisual = null;

    // A random faction is not resolved yet, so the placeholder is shown and the coroutine reruns
    // this method once the faction is definite; the caption waits for that rerun.
    if (lobbySlot.FactionName != Faction.RandomFaction)
    {
      GuiFaction guiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(lobbySlot.FactionName, false);

      if (guiFaction != null)
      {
        affinityVisual = guiFaction.AffinityVisualGuiElement;
      }
    }
    else
    {
      this.LoadingImage.Image = this.temporaryImage;
      this.StartCoroutine(this.WaitForDefiniteFactionCoroutine());
      return;
    }

    if (affinityVisual == null && !string.IsNullOrEmpty(lobbySlot.PopulationDescription))
    {
      StaticString affinityName = PopulationDefinition.ExtractAffinityMapping(lobbySlot.PopulationDescription);

      affinityVisual = Gui.GetGuiElement<AffinityGuiElement>(affinityName);
    }

    if (affinityVisual != null)
    {
      this.LoadingImage.Image = AgeManager.Instance.FindDynamicTexture(affinityVisual.Icons[Gui.ImageSize.Loading], false, false);
    }
    else
    {
      if (this.loadingGuiElement.TexturePaths == null || this.loadingGuiElement.TexturePaths.Length == 0)
      {
        Gui.LogError("No textures paths provided in '{0}'.", this.loadingGuiElement.Name);
        return;
      }

      // Find a matching texture
      Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)DateTime.Now.Ticks);
      string path = this.loadingGuiElement.TexturePaths[random.Next(this.loadingGuiElement.TexturePaths.Length)];
      Gui.Assert(!string.IsNullOrEmpty(path));

      Texture2D texture = AgeManager.Instance.FindDynamicTexture(path, false, false);
      if (texture == null)
      {
        Gui.LogError("Texture '{0}' could not be loaded.", path);
        return;
      }

      this.LoadingImage.Image = texture;
    }

    this.Caption.Text = this.loadingGuiElement.Title;

    #endregion Known player's faction/population
  }

  private void MultiplayerProgress_ProgressChange(SteamID steamIDUser, int empireIndex, string status)
  {
    Diagnostics.Log("[MP_Progress] Empire#{0} {1} {2}", empireIndex, steamIDUser, status);
    this.UpdatePlayerLoadStatus();
  }

  private void Progress_ProgressChange(object sender, EventArgs e)
  {
    this.UpdateProgressBar();
  }

  /// <summary>
  /// Older messages fade by 0.2 per position: index 0 is fully opaque and index 4, the oldest kept,
  /// has alpha 0.2.
  /// </summary>
  private void RefreshProgressItem(AgeTransform item, string text, int index)
  {
    AgePrimitiveLabel label = item.GetComponent<AgePrimitiveLabel>();
    label.Text = text;
    item.Alpha = 1.0f - (0.2f * index);
  }

  /// <summary>
  /// Restarts the eased bar from zero when a new phase begins: the caption changed, the value went
  /// backwards, or the previous value had reached 1. Otherwise currentProgress is kept and keeps
  /// easing toward the new value.
  /// </summary>
  private void UpdateProgressBar()
  {
    if (this.lastCaption != Progress.Caption)
    {
      this.currentProgress = 0;
    }
    else if (this.lastProgress > Progress.Current)
    {
      this.currentProgress = 0;
    }
    else if (this.lastProgress == 1)
    {
      this.currentProgress = 0;
    }

    this.lastProgress = Progress.Current;
    this.lastCaption = Progress.Caption;
  }

  private void UpdatePlayerLoadStatus()
  {
    var usernameProgresses = MultiplayerProgress.UserProgresses;
    this.PlayerLoadStatusTable.ReserveChildren(usernameProgresses.Length, this.PlayerLoadStatusPrefab, "Item");
    this.PlayerLoadStatusTable.RefreshChildrenIList(usernameProgresses, this.UpdatePlayerLoadStatusItem);
    this.PlayerLoadStatusTable.ArrangeChildren();
    // Shifts left by half the table's width so the table stays centered however many users it
    // lists.
    this.PlayerLoadStatusTable.PixelOffsetLeft = -0.5f * this.PlayerLoadStatusTable.Width;
  }

  private void UpdatePlayerLoadStatusItem(AgeTransform tableItem, MultiplayerProgress.UserProgress userProgress, int index)
  {
    PlayerLoadStatus playerLoadStatus = tableItem.GetComponent<PlayerLoadStatus>();
    playerLoadStatus.PlayerStatus.Text = string.Empty;
    if (!string.IsNullOrEmpty(userProgress.Status))
    {
      // The status is formatted into a text prefixed with %LoadingUserStatus_; an empty status
      // leaves the label blank.
      playerLoadStatus.PlayerStatus.Text = string.Format("%LoadingUserStatus_{0}", userProgress.Status);
    }
    // Without Steam running no user name is looked up, so the fixed title is kept.
    playerLoadStatus.PlayerTitle.Text = "Default";
    if (SteamAPI.IsSteamRunning)
    {
      playerLoadStatus.PlayerTitle.Text = LobbySlot.FindUsername(this.SlotController, userProgress.SteamIDUser);
    }
  }

  /// <summary>
  /// When the session's Steam user is not valid, slot 0 is taken as the local player's; otherwise
  /// the slot matching that Steam ID.
  /// </summary>
  private LobbySlot GetLobbySlot()
  {
    ILobbySlotProvider lobbySlotProvider = this.SessionService.Session as ILobbySlotProvider;
    LobbySlot lobbySlot = null;
    if (!this.SessionService.Session.SteamIDUser.IsValid)
    {
      lobbySlot = lobbySlotProvider[0];
    }
    else
    {
      lobbySlot = lobbySlotProvider.GetBySteamID(this.SessionService.Session.SteamIDUser);
    }

    return lobbySlot;
  }

  /// <summary>
  /// Polls once per frame until the slot's faction is neither empty nor random, then reruns
  /// LoadImageAndCaption, which now takes the known-faction path.
  /// </summary>
  private IEnumerator WaitForDefiniteFactionCoroutine()
  {
    LobbySlot slot = this.GetLobbySlot();
    while (StaticString.IsNullOrEmpty(slot.FactionName) || slot.FactionName == Faction.RandomFaction)
    {
      yield return null;
    }

    this.LoadImageAndCaption();
  }

  private void ResetExcludedLoadingTipsArray()
  {
    // All entries empty makes every tip eligible again.
    this.excludedLoadingTipNumbers = Enumerable.Repeat(string.Empty, this.loadingTips.Length).ToArray();
  }

  /// <summary>
  /// Tries tip indices in random order without repeats, one try per tip. Each pick is looked up as
  /// LoadingTipN and skipped when already shown, missing from the database, or tied to DLC that is
  /// neither Available nor Shared. Returns true with the first usable tip, otherwise false with
  /// tipGuiElement null.
  /// </summary>
  private bool TryGetLoadingTip(out int tipNumber, out string tipNumberString, out LoadingTipGuiElement tipGuiElement)
  {
    tipGuiElement = null;
    tipNumber = 0;
    tipNumberString = string.Empty;
    IDownloadableContentService dlcService = Services.GetService<IDownloadableContentService>();
    List<int> tryedNumber = new List<int>();

    for (int i = 0; i < this.loadingTips.Length; i++)
    {
      bool found = false;
      while (!found)
      {
        // Redraws until an untried index comes up; pass i has tried only i indices, fewer than the
        // tip count, so one always remains.
        int random = UnityEngine.Random.Range(0, this.loadingTips.Length);

        if (tryedNumber.Contains(random))
        {
          continue;
        }

        tipNumber = random;

        tryedNumber.Add(random);
        found = true;
      }

      // Database names are one-based: index 0 is looked up as LoadingTip1.
      tipNumberString = (tipNumber + 1).ToString();

      if (!string.IsNullOrEmpty(this.excludedLoadingTipNumbers[tipNumber]))
      {
        continue;
      }

      tipGuiElement = this.loadingTipGuiElementsDatabase.GetValue("LoadingTip" + tipNumberString);
      if (tipGuiElement == null)
      {
        continue;
      }

      if (!string.IsNullOrEmpty(tipGuiElement.DLCName))
      {
        DownloadableContentAccessibility accessibility = dlcService.GetAccessibility(tipGuiElement.DLCName);
        // Either flag is enough for the tip to be shown.
        if ((accessibility & DownloadableContentAccessibility.Available) != DownloadableContentAccessibility.Available && (accessibility & DownloadableContentAccessibility.Shared) != DownloadableContentAccessibility.Shared)
        {
          tipGuiElement = null;
          continue;
        }
      }

      return true;
    }

    return false;
  }
}
