/*
 * Provides a galaxy-map cursor that aims a hacking program at a hovered star system. Activation
 * resolves the program definition from the first parameter and caches four services. Deactivation
 * releases them, clears failure text and closes the operation picker prompt. Hovering
 * (OnCursorEnter, ValidateHighlight) runs CheckTarget, which fills the shared failureInfos list
 * that the GUI displays. A left click first lets HandleTargetSelection open a picker when several
 * operations pass through the node. Otherwise it takes the first launchable target from GetTargets
 * and either hands off to HackingOperationCursor or posts a start order. Activation must run
 * before any hover or click handler, since all of them use the cached services and definition.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class HackingProgramCursor : GalaxyCursor
{
	/// <summary>
	/// Name of the contextual prompt used to choose among several hacking operations. The shown
	/// prompt is compared against it, so this cursor only closes its own prompt.
	/// </summary>
	public static readonly StaticString PickHackingOperationPromptName = new StaticString("PickHackingOperation");

	private static readonly PathfindingRequestSettings PathfindingRequestSettings = new PathfindingRequestSettings(PathfindingFlags.Hacking, 0L);

	/// <summary>
	/// Set on activation from the definitions database and nulled on deactivation. Every hover and
	/// click path dereferences it.
	/// </summary>
	private HackingProgramDefinition hackingProgramDefinition;

	private IHackingService hackingService;

	private IGuiService guiService;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private IColonizedStarSystemRepositoryService systemRepositoryService;

	private GameEntityGUID cachedTargetGUID;

	/// <summary>
	/// Shared scratch list of reasons the program cannot launch. CheckTarget and OnCursorClick
	/// clear it before filling it, and OnCursorEnter passes it to the GUI.
	/// </summary>
	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	/// <summary>
	/// One-slot array that ValidateHighlight reuses to pass a single target to CheckTarget without
	/// allocating on each call. The slot keeps the last target after the call returns.
	/// </summary>
	private CursorTarget[] cursorTargetArrayCache = new CursorTarget[1];

	public override bool HasUserInstructions
	{
		get
		{
			return true;
		}
	}

	public override string UserInstructions
	{
		get
		{
			// Inserts the program's localized title into the pick-target instruction, so it needs
			// hackingProgramDefinition to be set.
			return Gui.Localize("%HackingProgramCursorPickTargetInstruction", Gui.GetLocalizedTitle(this.hackingProgramDefinition.Name, false));
		}
	}

	public HackingProgramDefinition HackingProgramDefinition
	{
		get
		{
			return this.hackingProgramDefinition;
		}
	}

	public override bool ValidateHighlight(CursorTarget cursorTarget)
	{
		if (!base.ValidateHighlight(cursorTarget))
		{
			return false;
		}
		// Only star systems can be highlighted; every other target kind is rejected before
		// CheckTarget runs.
		if (cursorTarget is GalaxyStarSystemCursorTarget)
		{
			this.cursorTargetArrayCache[0] = cursorTarget;
			return this.CheckTarget(this.cursorTargetArrayCache);
		}
		return false;
	}

	public override bool ValidateSelection(CursorTarget cursorTarget)
	{
		// Selection is always refused; a target is chosen through OnCursorClick instead.
		return false;
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
		{
			// Without a StaticString first parameter the definition is left unchanged, which means
			// null after a prior deactivation.
			if (parameters.Length >= 1 && parameters[0] is StaticString)
			{
				IDatabase<HackingProgramDefinition> database = Databases.GetDatabase<HackingProgramDefinition>(false);
				View.AssertNotNull<IDatabase<HackingProgramDefinition>>(database);
				this.hackingProgramDefinition = database.GetValue((StaticString)parameters[0]);
			}
			this.hackingService = Services.GetService<IHackingService>();
			View.AssertNotNull<IHackingService>(this.hackingService);
			this.playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			View.AssertNotNull<IPlayerControllerRepositoryService>(this.playerControllerRepositoryService);
			this.systemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			View.AssertNotNull<IColonizedStarSystemRepositoryService>(this.systemRepositoryService);
			this.guiService = Services.GetService<IGuiService>();
			View.AssertNotNull<IGuiService>(this.guiService);
			return;
		}
		this.hackingService = null;
		this.playerControllerRepositoryService = null;
		this.systemRepositoryService = null;
		// guiService is still used here before it is nulled, so the hover text is cleared on the
		// way out. This relies on a previous activation having set it.
		this.guiService.ClearFailureInfos();
		this.guiService = null;
		this.hackingProgramDefinition = null;
		this.failureInfos.Clear();
		// The prompt is closed only when its element name matches the picker name, so other
		// contextual prompts stay open.
		ContextualPromptWindow window = Gui.GuiService.GetWindow<ContextualPromptWindow>(true);
		if (window.Shown && window.PromptGuiElement.Name == HackingProgramCursor.PickHackingOperationPromptName)
		{
			window.OnCloseCb();
		}
	}

	protected override void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
	{
		// A right click only dismisses the picker prompt if it is showing, and does nothing else.
		if (mouseButton == MouseButton.Right)
		{
			ContextualPromptWindow window = Gui.GuiService.GetWindow<ContextualPromptWindow>(true);
			if (window != null && window.Shown && window.PromptGuiElement.Name == HackingProgramCursor.PickHackingOperationPromptName)
			{
				window.OnCloseCb();
			}
			return;
		}
		if (mouseButton != MouseButton.Left)
		{
			return;
		}
		// When the picker opened, the click is consumed; the player finishes the choice in the
		// prompt.
		if (this.HandleTargetSelection(cursorTargets))
		{
			return;
		}
		Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		this.failureInfos.Clear();
		IHackingProgramTarget target = null;
		// Candidates arrive in GetTargets order, so the player's own systems are tried before the
		// single fallback system. The first one that CanBeLaunched accepts wins, and the reasons
		// left by earlier candidates are discarded.
		foreach (IHackingProgramTarget next in this.GetTargets(this.hackingProgramDefinition, cursorTargets))
		{
			if (this.hackingProgramDefinition.CanBeLaunched(empire, next, null, false, this.failureInfos))
			{
				target = next;
				this.failureInfos.Clear();
				break;
			}
		}
		// If no candidate can launch, the click is ignored and failureInfos keeps the reasons from
		// the last candidate tried.
		if (target == null)
		{
			return;
		}
		// Reroute-offense programs need a second pick, so control passes to HackingOperationCursor
		// with the target and the definition as parameters. Every other program is ordered
		// immediately.
		if (this.hackingProgramDefinition is RerouteOffenseHackingProgramDefinition)
		{
			CursorService.ChangeCursor(typeof(HackingOperationCursor), new object[]
			{
				target,
				this.hackingProgramDefinition
			});
		}
		else
		{
			OrderStartHackingProgram order = new OrderStartHackingProgram(empire.GUID, this.hackingProgramDefinition.Name, target.GUID, null);
			// OnOrderProcessed runs when the order's ticket is raised and switches the hacking
			// dashboard mode off.
			empire.PlayerControllers.Client.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
		}
	}

	protected override void OnCursorEnter(CursorTarget[] cursorTargets)
	{
		base.OnCursorEnter(cursorTargets);
		// Old text is cleared first. If the target is invalid and produced no reasons, for example
		// when nothing is hovered, nothing is shown. Otherwise the click-to-launch caption is
		// shown together with whatever reasons CheckTarget left, which may be none.
		this.guiService.ClearFailureInfos();
		if (!this.CheckTarget(cursorTargets))
		{
			if (this.failureInfos.Count == 0)
			{
				return;
			}
		}
		this.guiService.SetFailureInfos(Gui.Localize("%HackingProgramClickToLaunchDescription", Gui.GetLocalizedTitle(this.hackingProgramDefinition.Name, true)), this.failureInfos);
	}

	protected override void OnCursorExit(CursorTarget[] cursorTargets)
	{
		base.OnCursorExit(cursorTargets);
		// Leaving the target clears both the local reasons and the GUI text.
		this.failureInfos.Clear();
		this.guiService.ClearFailureInfos();
	}

	/// <summary>
	/// Only applies to operation-targeting programs. It counts the player empire's operations that
	/// pass through the hovered node. With two or more, it binds the picker prompt to the node's
	/// GUID, anchored on the scan overlay, shows it and returns true to consume the click. With
	/// zero or one operation it returns false and normal launching proceeds.
	/// </summary>
	private bool HandleTargetSelection(CursorTarget[] cursorTargets)
	{
		if (this.hackingProgramDefinition.TargetType == HackingProgramDefinition.HackingTargetType.HackingOperation)
		{
			// Get node
			GameNode node = null;
			GalaxyStarSystemCursorTarget system = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
			if (system != null)
			{
				node = system.GalaxyStarSystem.StarSystemNode;
			}

			if (node != null)
			{
				// Count operations
				int count = 0;
				// The sequence is enumerated only to count it. For example, two operations through
				// the node give count 2, which opens the picker.
				foreach (HackingOperation operation in this.hackingService.GetEmpireHackingOperationsThroughNode(Gui.PlayerEmpire, node.NodePosition, true))
				{
					count++;
				}

				// Show hacking backdoors picking window
				if (count > 1)
				{
					// Get prompt window and gui element
					ContextualPromptWindow window = Gui.GuiService.GetWindow<ContextualPromptWindow>(true);
					ContextualPromptGuiElement promptGuiElement = Gui.GetGuiElement<ContextualPromptGuiElement>(HackingProgramCursor.PickHackingOperationPromptName);
					// The program definition is passed as the last bind argument so the prompt
					// carries which program to launch.
					window.Bind(
						((Component)Gui.GuiService.GetWindow<ScanOverlayWindow>(true)).gameObject,
						promptGuiElement,
						node.GUID,
						AgeTooltipAnchorMode.MIDDLE_RIGHT,
						true,
						this.hackingProgramDefinition);
					Gui.GuiService.ShowWindow<ContextualPromptWindow>(false);


					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns whether the hovered targets allow a launch and leaves any reasons in failureInfos,
	/// which it clears on entry.
	/// </summary>
	private bool CheckTarget(CursorTarget[] cursorTargets)
	{
		this.failureInfos.Clear();
		switch (this.hackingProgramDefinition.TargetType)
		{
		case HackingProgramDefinition.HackingTargetType.ColonizedStarSystem:
		{
			Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			IHackingProgramTarget target = null;
			foreach (IHackingProgramTarget current in this.GetTargets(this.hackingProgramDefinition, cursorTargets))
			{
				if (this.hackingProgramDefinition.CanBeLaunched(empire, current, null, false, this.failureInfos))
				{
					target = current;
					this.failureInfos.Clear();
					break;
				}
			}
			// The must-be-a-colony reason is added only when something was under the cursor. For
			// an empty array the list stays as CanBeLaunched left it.
			if (cursorTargets.Length > 0 && target == null)
			{
				FailureInfo.Add(FailureFlags.ProgramTargetMustBeAColony, this.failureInfos);
			}
			return target != null;
		}
		case HackingProgramDefinition.HackingTargetType.HackingOperation:
		{
			GalaxyStarSystemCursorTarget first = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
			if (first == null)
			{
				return false;
			}
			// The result reports whether any operation passes through the node, not whether one
			// can launch. For example, a single operation that fails CanBeLaunched yields true,
			// with its reasons still in failureInfos.
			bool hasOperationThroughNode = false;
			foreach (HackingOperation current2 in this.hackingService.GetEmpireHackingOperationsThroughNode(Gui.PlayerEmpire, first.GalaxyStarSystem.Node.NodePosition, true))
			{
				hasOperationThroughNode = true;
				if (this.hackingProgramDefinition.CanBeLaunched(Gui.PlayerEmpire, current2, null, false, this.failureInfos))
				{
					this.failureInfos.Clear();
					return true;
				}
			}
			if (cursorTargets.Length > 0 && !hasOperationThroughNode)
			{
				FailureInfo.Add(FailureFlags.ProgramTargetMustBeAHackingOperation, this.failureInfos);
			}
			return hasOperationThroughNode;
		}
		default:
			// Any target type other than the two handled above throws, so such programs cannot be
			// used with this cursor.
			throw new NotImplementedException(this.hackingProgramDefinition.TargetType + " is not supported");
		}
	}

	/// <summary>
	/// Lazy iterator over launch candidates for the first hovered star system. For colonized-system
	/// programs it skips Lost systems and yields the player's own non-outpost systems immediately.
	/// It keeps only the last outpost or foreign system as a fallback and yields that after the
	/// loop. For example, a node with the player's colony A and foreign colonies B and C yields A,
	/// then C.
	/// </summary>
	private IEnumerable<IHackingProgramTarget> GetTargets(HackingProgramDefinition definition, CursorTarget[] cursorTargets)
	{
		if (definition.TargetType == HackingProgramDefinition.HackingTargetType.ColonizedStarSystem)
		{
			GalaxyStarSystemCursorTarget starSystem = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
			if (starSystem != null)
			{
				ColonizedStarSystem secondChoice = null;
				foreach (ColonizedStarSystem target in this.systemRepositoryService.GetValues(starSystem.GalaxyStarSystem.Node.NodePosition))
				{
					if (target.State == StarSystemState.Lost)
					{
						continue;
					}
					if (target.State == StarSystemState.Outpost || target.Empire != Gui.PlayerEmpire)
					{
						secondChoice = target;
					}
					else
					{
						yield return target;
					}
				}
				if (secondChoice != null)
				{
					yield return secondChoice;
				}
			}
			yield break;
		}
		if (definition.TargetType == HackingProgramDefinition.HackingTargetType.HackingOperation)
		{
			GalaxyStarSystemCursorTarget starSystem = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
			if (starSystem != null)
			{
				// For operation programs only the first operation reaching the node is offered.
				HackingOperation operation = this.hackingService.FindFirstOperationReachingNode(Gui.PlayerEmpire, starSystem.GalaxyStarSystem.Node.NodePosition);
				if (operation != null)
				{
					yield return operation;
				}
			}
			yield break;
		}
	}

	private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		// Resets the dashboard mode to None without inspecting the ticket result.
		ScanOverlayWindow window = Gui.GuiService.GetWindow<ScanOverlayWindow>(true);
		window.HackingDashboard.OnToggleMode(ScanViewWindowHackingDashboard.HackingMode.None);
	}

	private void OnConfirmStartBackdoor(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			OrderStartHackingProgram order = new OrderStartHackingProgram(empire.GUID, this.hackingProgramDefinition.Name, this.cachedTargetGUID, null);
			empire.PlayerControllers.Client.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
		}
	}
}
