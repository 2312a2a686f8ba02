/*
 * Runs the interactive election as a sequence of panels. Step toggles show progress, and the next
 * button's label and tooltip, plus whether the skip button is visible, depend on whether the
 * current step is the last. ShowElectionPanel picks a panel by its exact runtime type, hides the
 * others, and routes the next button to the chosen panel. On show, the window subscribes to the
 * inspected empire's election-complete event, starts election music, fills in the government title
 * and may preview the next festival. Completion shows the final panel at the last step. Skipping
 * needs confirmation, raises OnClose and switches an interactive election to headless. OnEndHide
 * stops the music, hides every panel and unsubscribes.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;

using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class ElectionModalWindow : GuiModalWindow, IInputHandler
{
	public delegate void CloseEventHandler();

	public delegate void ElectionGuiReadyHandler(params object[] args);

	/// <summary>
	/// Static, so it is shared by every instance. OnEndHide sends the stop event only when this is
	/// true, so a stop always follows a start.
	/// </summary>
	public static bool ElectionMusicPlaying = false;

	public AgePrimitiveLabel GovernmentTitle;

	public AgeControlToggle[] StepToggles;

	public ElectionPanel[] ElectionPanels;

	public AgeControlButton NextStepButton;

	public AgeControlButton SkipElectionButton;

	[Header("Hisshos Festival Panel")]
	public AgeTransform HisshosFestivalPanel;

	public AgeTransform NextFestivalLine;

	public AgePrimitiveImage NextFestivalImage;

	public AgePrimitiveLabel NextFestivalTitle;

	private DepartmentOfDomesticAffairs privateDepartmentOfDomesticAffairs;

	/// <summary>
	/// -1 means no step is active, which leaves every toggle off.
	/// </summary>
	private int privateStep = -1;

	/// <summary>
	/// Filled once from the database in Load and reused on every later show.
	/// </summary>
	private System.Collections.Generic.List<GuiConstructibleElement> festivalGuiConstructibleElements = new System.Collections.Generic.List<GuiConstructibleElement>();

	public DepartmentOfDomesticAffairs DepartmentOfDomesticAffairs
	{
		get
		{
			return privateDepartmentOfDomesticAffairs;
		}
		// Detaches the handler from the old department before attaching it to the new one.
		// Assigning null in OnEndHide therefore unsubscribes, and reassigning the same instance
		// never subscribes twice.
		set
		{
			if (privateDepartmentOfDomesticAffairs != null)
			{
				privateDepartmentOfDomesticAffairs.OnElectionComplete -= new System.EventHandler<ElectionCompletedEventArgs>(this.DepartmentOfDomesticAffairs_OnElectionComplete);
			}
			privateDepartmentOfDomesticAffairs = value;
			if (privateDepartmentOfDomesticAffairs != null)
			{
				privateDepartmentOfDomesticAffairs.OnElectionComplete += new System.EventHandler<ElectionCompletedEventArgs>(this.DepartmentOfDomesticAffairs_OnElectionComplete);
			}
		}
	}

	public int Step
	{
		get
		{
			return privateStep;
		}
		private set
		{
			// Only a real change updates toggles and buttons; OnBeginShow uses this by resetting
			// to -1 on every show.
			if (privateStep != value)
			{
				privateStep = value;
				RefreshStepToggles();
				AgePrimitiveLabel componentInChildren = NextStepButton.GetComponentInChildren<AgePrimitiveLabel>();
				// With three toggles, steps -1, 0 and 1 show "next" with skip visible, and step 2
				// shows "finish" with skip hidden.
				if (Step < StepToggles.Length - 1)
				{
					componentInChildren.Text = "%ElectionNextStepTitle";
					SkipElectionButton.AgeTransform.Visible = true;
					SkipElectionButton.GetComponent<GuiButtonAligner>().Align();
					NextStepButton.AgeTransform.AgeTooltip.Content = "%ElectionNextStepDescription";
				}
				else
				{
					componentInChildren.Text = "%ElectionFinishTitle";
					SkipElectionButton.AgeTransform.Visible = false;
					NextStepButton.AgeTransform.AgeTooltip.Content = "%ElectionFinishDescription";
				}
				NextStepButton.GetComponent<GuiButtonAligner>().Align();
				// Hover and focus are cleared before the interaction reset so the button does not
				// keep its old highlight after the label change. Hover is cleared again if the
				// reset left the button as the hovered transform.
				AgeManager.Instance.OverrolledTransform = null;
				AgeManager.Instance.FocusedControl = null;
				NextStepButton.OnResetInteraction();
				if (AgeManager.Instance.OverrolledTransform == NextStepButton.AgeTransform)
				{
					AgeManager.Instance.OverrolledTransform = null;
				}
			}
		}
	}

	public Empire InspectedEmpire { get; private set; }

	public event CloseEventHandler OnClose;

	public void ShowElectionPanel(System.Type electionPanelType, int step, ElectionGuiReadyHandler onGuiReady, params object[] args)
	{
		// InspectedEmpire is set only by OnPlayerEmpireChanged; until then this call does nothing.
		if (InspectedEmpire == null)
		{
			return;
		}
		Step = step;
		for (int i = 0; i < ElectionPanels.Length; i++)
		{
			// The type must match exactly, so a subclass of electionPanelType is not selected.
			if (ElectionPanels[i].GetType() == electionPanelType)
			{
				ElectionPanels[i].Show(onGuiReady, args);
				// The next button's "OnNextStepCb" method, set in Load, is now invoked on the
				// shown panel. OnEndHide points it back to this window.
				NextStepButton.OnActivateObject = ElectionPanels[i].gameObject;
			}
			else if (ElectionPanels[i].Shown || ElectionPanels[i].Showing)
			{
				ElectionPanels[i].Hide();
			}
		}
	}

	public override bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			if (Step < StepToggles.Length - 1)
			{
				Gui.GuiService.ShowMessage("%SkipInteractiveElectionTitle", MessageBoxType.IMPORTANT, MessageBox_Validation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
			}
			else
			{
				// At the last step, the next-step message goes to the panel at index Step. This
				// assumes ElectionPanels is ordered to match the steps.
				ElectionPanels[Step].SendMessage("OnNextStepCb", base.gameObject);
			}
			return true;
		}
		return false;
	}

	protected override System.Collections.IEnumerator Load()
	{
		yield return base.Load();
		NextStepButton.OnActivateMethod = "OnNextStepCb";
		for (int i = 0; i < ElectionPanels.Length; i++)
		{
			ElectionPanels[i].Load();
		}
		// Guards against adding the festivals again if Load runs more than once.
		if (festivalGuiConstructibleElements.Count == 0)
		{
			Cyrotor.Unity.Framework.IDatabase<IndustryConstructibleElement> database = Databases.GetDatabase<IndustryConstructibleElement>(false);
			foreach (IndustryConstructibleElement constructibleElement in database)
			{
				if (constructibleElement.SubCategory == PanelFeatureHisshosFestival.HisshosFestivalSubCategory)
				{
					festivalGuiConstructibleElements.Add(new GuiConstructibleElement(constructibleElement));
				}
			}
		}
	}

	protected override void Unload()
	{
		base.Unload();
		for (int i = 0; i < ElectionPanels.Length; i++)
		{
			ElectionPanels[i].Unload();
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		Step = -1;
		for (int i = 0; i < ElectionPanels.Length; i++)
		{
			if (ElectionPanels[i].Shown || ElectionPanels[i].Showing)
			{
				ElectionPanels[i].Hide(instant);
			}
		}
		// InspectedEmpire must be set before the window is shown, as it is dereferenced here
		// without a null check.
		DepartmentOfDomesticAffairs = InspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>();
		IAudioModulesService service = Services.GetService<IAudioModulesService>();
		service.SendEventToAudioModules(Audio.ModuleEvents.ElectionStart);
		ElectionMusicPlaying = true;
		// Looks up the wrapper by the senate government's definition name; the title is hidden
		// when no wrapper exists.
		GuiGovernment guiGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(DepartmentOfDomesticAffairs.Senate.Government.Definition.Name);
		if (guiGovernment != null)
		{
			GovernmentTitle.Visible = true;
			GovernmentTitle.Text = guiGovernment.Title;
			AgeTooltip ageTooltip = GovernmentTitle.AgeTransform.AgeTooltip;
			if (ageTooltip != null)
			{
				ageTooltip.Content = guiGovernment.Name;
				ageTooltip.Class = guiGovernment.TooltipClass;
				ageTooltip.Target = guiGovernment;
				// The tooltip context is the player's empire, not InspectedEmpire.
				ageTooltip.Context = Gui.PlayerEmpire;
			}
		}
		else
		{
			GovernmentTitle.Visible = false;
		}
		if (InspectedEmpire.HasHisshosFestivals)
		{
			HisshosFestivalPanel.Visible = true;
			// Modifiers are reset here and started in OnEndShow only if a festival to preview is
			// found.
			HisshosFestivalPanel.ResetAllModifiers();
		}
		else
		{
			HisshosFestivalPanel.Visible = false;
		}
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		if (InspectedEmpire.HasHisshosFestivals)
		{
			GuiConstructibleElement nextFestival = null;
			// Festival prerequisites are checked against the player empire's simulation object,
			// which is also registered under the interpreter's context name.
			PrerequisiteContext prerequisiteContext = new PrerequisiteContext(Gui.PlayerEmpire.SimulationObject);
			prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, Gui.PlayerEmpire.SimulationObject);
			for (int i = 0; i < festivalGuiConstructibleElements.Count; i++)
			{
				GuiConstructibleElement candidateFestival = festivalGuiConstructibleElements[i];
				// The first festival in database order that passes the preview prerequisites wins.
				// If none does, the panel is hidden.
				if (PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, candidateFestival.Constructible, PanelFeatureHisshosFestival.FestivalPreviewFlag))
				{
					nextFestival = candidateFestival;
					break;
				}
			}
			if (nextFestival != null)
			{
				NextFestivalImage.Image = nextFestival.GetImage(Gui.ImageSize.Small);
				NextFestivalTitle.Text = nextFestival.Title;
				NextFestivalLine.AgeTooltip.Class = "ConstructibleHisshosFestival";
				NextFestivalLine.AgeTooltip.Target = nextFestival;
				NextFestivalLine.AgeTooltip.Context = Gui.PlayerEmpire;
				HisshosFestivalPanel.StartAllModifiers();
			}
			else
			{
				HisshosFestivalPanel.Visible = false;
			}
		}
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		if (ElectionMusicPlaying)
		{
			IAudioModulesService service = Services.GetService<IAudioModulesService>();
			service.SendEventToAudioModules(Audio.ModuleEvents.ElectionStop);
			ElectionMusicPlaying = false;
		}
		for (int i = 0; i < ElectionPanels.Length; i++)
		{
			ElectionPanels[i].Hide(true);
		}
		DepartmentOfDomesticAffairs = null;
		// Routes the next button back to this window after the panels are hidden.
		NextStepButton.OnActivateObject = base.gameObject;
	}

	private void RefreshStepToggles()
	{
		for (int i = 0; i < StepToggles.Length; i++)
		{
			// When Step is in range exactly one toggle is on; at -1 none are.
			StepToggles[i].State = (i == Step);
		}
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		if (InspectedEmpire != playerEmpire)
		{
			// A change of empire hides the window instantly if it is visible.
			InspectedEmpire = playerEmpire;
			if (base.Visible)
			{
				Gui.GuiService.HideWindow(this, true);
			}
		}
	}

	private void OnNextStepCb(GameObject obj = null)
	{
		// Calls below step 2 are ignored; from step 2 on, the window hides.
		if (Step < 2)
		{
			return;
		}
		Gui.GuiService.HideWindow(this, true);
	}

	private void DepartmentOfDomesticAffairs_OnElectionComplete(object sender, ElectionCompletedEventArgs e)
	{
		// Shows the final panel at the last toggle index with no ready handler, passing the senate
		// election result as its argument.
		ShowElectionPanel(typeof(ElectionFinalPanel), StepToggles.Length - 1, null, e.SenateElectionResult);
	}

	private void DummyGuiReadyHandler(params object[] args)
	{
		Gui.Log("DummyGuiReadyHandler");
	}

	private void OnCloseScreenCb(GameObject o = null)
	{
		Gui.GuiService.ShowMessage("%SkipInteractiveElectionTitle", MessageBoxType.IMPORTANT, MessageBox_Validation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
	}

	private void MessageBox_Validation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			// Listeners are notified before the election mode changes and the window hides.
			if (OnClose != null)
			{
				OnClose();
			}
			// The election is read from Gui.PlayerEmpire, not InspectedEmpire.
			Election election = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().Election;
			if (election != null && election.Mode == Election.ElectionMode.Interactive)
			{
				// Only an interactive election is switched to headless; one already in another
				// mode is left as it is.
				election.ChangeMode(Election.ElectionMode.Headless);
			}
			Gui.GuiService.HideWindow(this, false);
		}
	}
}
