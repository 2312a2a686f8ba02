/*
 * Drives one floating galaxy-map label for a single star system or special node.
 * BindStarSystemNode attaches it to a GameNode and, through property setters, subscribes to that
 * node, its colonized systems, the main system's construction queue and hangar, docked fleets and
 * any ground battle; UnbindStarSystemNode detaches all of it. Most event handlers only set the
 * inherited Dirty flag, often just while the label is shown. Refresh, the override of the base
 * panel's refresh, rebuilds each row in a fixed order and reads the per-empire visibility values
 * that ShowOrHideIfVisibleByEmpire caches. Layout per zoom layer is left to LabelMetaModifier
 * components: RefreshModifierTargets recomputes their targets from base values cached in Awake,
 * and the dirtyModifierTargets and dirtyMetaModifiers flags defer that work to the end of Refresh.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Application = Cyrotor.Unity.Framework.Application;


/// <summary>
/// The public fields grouped under Header attributes are the child widgets that the refresh methods
/// show, hide, tint and fill. Everything else below belongs to the one node currently bound.
/// </summary>
public class StarSystemLabel : GuiPanel
{
	/// <summary>
	/// The left and right groups hold the small status icons that RefreshContextualIcons sets up.
	/// Both groups are re-arranged after every icon has been updated.
	/// </summary>
	[UnityEngine.HeaderAttribute("Left Contextual Icons")]
	public AgeTransform LeftContextualIconGroup;


	public AgeTransform ContextualIconBattle;


	public AgeTransform ContextualIconPortal;


	public AgeTransform ContextualIconBlockedFleetPortal;


	public AgeTransform ContextualIconHonorZone;


	public AgePrimitiveImage ContextualIconHonorIcon;


	public AgeTransform ContextualIconWonder;


	public AgeTransform ContextualIconWonderMask;


	public AgeTransform ContextualIconDetectionProbe;


	[UnityEngine.HeaderAttribute("Right Contextual Icons")]
	public AgeTransform RightContextualIconGroup;


	public AgeTransform PirateMarkGroup;


	public AgeControlButton PirateMarkBuyoutButton;


	public AgeControlHoverArea PirateMarkBuyoutHoverArea;


	public AgePrimitiveImage PirateMarkIcon;


	public AgeModifierColor PirateMarkIconColorModifier;


	public AgeControlButton PacificConversionButton;


	public AgeTransform ContextualIconInvasion;


	public AgeTransform ContextualIconSiege;


	public AgeTransform ContextualIconJuggernautEffects;


	public AgeTransform ContextualIconBlackout;


	public AgeModifierSet ContextualIconBlackoutAnimation;


	[UnityEngine.HeaderAttribute("Global Structure")]
	public AgeTransform StarPole;


	public AgeTooltip StarTooltip;


	public AgeTransform MainLinesContainer;


	public GuiHighlightBaseTarget HighlightTarget;


	public AgeTransform BottomButtonsGroup;


	[UnityEngine.HeaderAttribute("Planets")]
	public AgeTransform PlanetsLine;


	public AgeTransform PlanetCirclesTable;


	public Transform PlanetCircleItemPrefab;


	[UnityEngine.HeaderAttribute("Haunts")]
	public AgeTransform HauntsLine;


	public AgeTransform HauntCirclesTable;


	public Transform HauntCircleItemPrefab;


	[UnityEngine.HeaderAttribute("Empire Color Bar")]
	public Transform EmpireColoredBarPrefab;


	public AgeTransform EmpireColoredBarsTable;


	[UnityEngine.HeaderAttribute("System Name & Level")]
	public AgeTransform StarSystemNameLine;


	public AgeTransform StarSystemNameGroup;


	public AgePrimitiveLabel StarSystemNameLabel;


	public AgePrimitiveImage StarSystemNameBackground;


	public AgeTransform RequestManagementViewButton;


	public AgePrimitiveImage StarSystemNameLevelFrame;


	public AgePrimitiveImage PacificConversionGauge;


	[UnityEngine.HeaderAttribute("Population And Queue")]
	public AgeTransform PopulationAndQueueLine;


	public AgeTransform PopulationAndQueueContainer;


	public AgeTransform PopulationCountGroup;


	public AgePrimitiveLabel PopulationCountLabel;


	public AgeTransform TraitorCountGroup;


	public AgePrimitiveLabel TraitorCountLabel;


	public AgeTransform QueuedConstructionGroup;


	public AgeTransform SubConstructionGroup;


	public AgePrimitiveImage ConstructionImage;


	public AgePrimitiveLabel ConstructionTurnsLabel;


	public AgePrimitiveImage NoConstructionCross;


	[UnityEngine.HeaderAttribute("Rebellion")]
	public RebellionGroup RebellionGroup;


	[UnityEngine.HeaderAttribute("Resources")]
	public AgeTransform DepositsMainLine;


	public AgeTransform DepositsMainTable;


	public AgeTransform DepositsSecondaryLine;


	public AgeTransform DepositsSecondaryTable;


	[UnityEngine.HeaderAttribute("Home System")]
	public AgeTransform HomeAndTradingLine;


	public AgeTransform HomeAndTradingTable;


	public AgeTransform HomeSystemIconGroup;


	public AgePrimitiveImage HomeSystemIcon;


	[UnityEngine.HeaderAttribute("Minor Relation")]
	public AgeTransform MinorRelationPraiseGroup;


	public AgeTransform MinorRelationPraiseIcon;


	public AgeTransform MinorRelationQuestStartedGroup;


	[UnityEngine.HeaderAttribute("Golden Age")]
	public AgeTransform GoldenAgeIconGroup;


	public AgePrimitiveImage GoldenAgeIcon;


	[UnityEngine.HeaderAttribute("Academy")]
	public AgeTransform AcademyIconGroup;


	public AgePrimitiveImage AcademyIcon;


	[UnityEngine.HeaderAttribute("Marketplace")]
	public AgeTransform MarketplaceIconGroup;


	public AgePrimitiveImage MarketplaceIcon;


	[UnityEngine.HeaderAttribute("Trading Company")]
	public AgeTransform TradingCompanyIconGroup;


	public AgePrimitiveImage TradingCompanyIcon;


	[UnityEngine.HeaderAttribute("Decaying System")]
	public AgeTransform DecayingSystemGroup;


	[UnityEngine.HeaderAttribute("Honor Actions")]
	public AgeTransform HonorActionSystemBonusesIconGroup;


	public AgeTransform HonorActionSystemDefenseIconGroup;


	[UnityEngine.HeaderAttribute("Citadel")]
	public AgeTransform JuggernautCitadelIconGroup;


	[UnityEngine.HeaderAttribute("Garrisons")]
	public DualGarrisonsLabelButtons DualGarrisonsButtons;


	[UnityEngine.HeaderAttribute("Diplomacy")]
	public AgeTransform DiplomacyButton;


	public AgeModifierSet DiplomacyArcModifierSet;


	public AgePrimitiveImage DiplomacyFactionIcon;


	public ProgressCircularDiffGauge MinorRelationGauge;


	public PirateGroup PirateGroup;


	[UnityEngine.HeaderAttribute("Meta Plot")]
	public AgeTransform MetaplotBattleRulesGroup;


	public Transform ExplorationWinnerPrefab;


	public AgeTransform ExplorationWinnerGroup;


	public Transform KingOfTheHillScoreLinePrefab;


	public AgeTransform KingOfTheHillTable;


	[UnityEngine.HeaderAttribute("Hacking")]
	public AgeTransform LatentHackingBeaconIcon;


	public Transform HackingBeaconButtonPrefab;


	public static readonly Cyrotor.StaticString GroundBattleInProgressTag = new Cyrotor.StaticString("GroundBattleInProgress");


	public static readonly Cyrotor.StaticString GuardedColonizedStarSystem = new Cyrotor.StaticString("GuardedColonizedStarSystem");


	public static readonly Cyrotor.StaticString BlockadedColonizedStarSystem = new Cyrotor.StaticString("BlockadedColonizedStarSystem");


	public static readonly Cyrotor.StaticString ProtectedColonizedStarSystem = new Cyrotor.StaticString("ProtectedColonizedStarSystem");


	public static readonly Cyrotor.StaticString FrozenColonizedStarSystem = new Cyrotor.StaticString("TimeBubbleFreezeTime");


	/// <summary>
	/// Matched against TemporaryEffect.Definition.Name in RefreshHomeSystemLine to find the
	/// golden-age effect whose tooltip and remaining turns drive the golden-age icon.
	/// </summary>
	public static readonly Cyrotor.StaticString GoldenAgeInProgressTag = new Cyrotor.StaticString("GoldenAge");


	/// <summary>
	/// Color key for the name background when no owner color applies: nodes that are not
	/// identified, nodes without a visible main system, or while the conversion button is hovered.
	/// </summary>
	public static readonly Cyrotor.StaticString StarSystemNameBackgroundNeutralColorName = new Cyrotor.StaticString("StarSystemNameBackgroundNeutralColor");


	/// <summary>
	/// This and the next name are database keys that BindStarSystemNode resolves into honor action
	/// definitions. RefreshHomeSystemLine then matches the owner's active honor actions against
	/// those definitions.
	/// </summary>
	public static readonly Cyrotor.StaticString HonorActionSystemBonusesDefinitionName = new Cyrotor.StaticString("HonorActionSystemBonuses");


	public static readonly Cyrotor.StaticString HonorActionSystemDefenseDefinitionName = new Cyrotor.StaticString("HonorActionSystemDefense");


	public static readonly Cyrotor.StaticString JuggernautCitadelSpecializationName = new Cyrotor.StaticString("JuggernautSpecializationCitadel");


	/// <summary>
	/// Fleets whose composition and hero events are currently subscribed. CollectPresentFleets
	/// keeps this list equal to the live, non-destroyed fleets docked at the node, and
	/// UnbindStarSystemNode unsubscribes and clears it.
	/// </summary>
	private readonly System.Collections.Generic.List<Fleet> dockedFleets = new System.Collections.Generic.List<Fleet>();


	/// <summary>
	/// Scratch lists used only inside CollectPresentFleets to compute the difference with the
	/// node's docked entities. Both are cleared before that method returns, so they are empty
	/// between calls.
	/// </summary>
	private readonly System.Collections.Generic.List<Fleet> newlyDockedFleets = new System.Collections.Generic.List<Fleet>();


	private readonly System.Collections.Generic.List<Fleet> newlyUndockedFleets = new System.Collections.Generic.List<Fleet>();


	/// <summary>
	/// Garrisons handed to DualGarrisonsButtons: docked fleets without an attached mothership, plus
	/// the main system's hangar when the player owns that system.
	/// </summary>
	private readonly System.Collections.Generic.List<Garrison> labeledGarrisons = new System.Collections.Generic.List<Garrison>();


	/// <summary>
	/// Displayed empire of each docked fleet that is in an encounter, one entry per fleet, so one
	/// empire can appear several times. A non-empty list is what shows the battle icon.
	/// </summary>
	private readonly System.Collections.Generic.List<Empire> fightingEmpires = new System.Collections.Generic.List<Empire>();


	/// <summary>
	/// Every colonized system registered at this node position, not only the main one.
	/// RebuildColonizedStarSystemsList attaches the state, descriptor and visibility handlers to
	/// each entry and removes them before clearing.
	/// </summary>
	private readonly System.Collections.Generic.List<ColonizedStarSystem> colonizedStarSystems = new System.Collections.Generic.List<ColonizedStarSystem>();


	/// <summary>
	/// Shared scratch list for failure reasons. It is cleared before each CanEmpireCancelMark or
	/// CanBuyout call that fills it, and then read to format tooltips.
	/// </summary>
	private readonly System.Collections.Generic.List<FailureInfo> failureInfos = new System.Collections.Generic.List<FailureInfo>();


	/// <summary>
	/// The parser and the string builder below are reused by the juggernaut and honor-zone
	/// tooltips. The builder is reset by setting its Length to zero.
	/// </summary>
	private readonly SimulationEffectParser simulationEffectParser = new SimulationEffectParser();


	private readonly System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();


	/// <summary>
	/// Slot arrays found under the two deposit tables in Awake. Their lengths cap how many distinct
	/// deposits each row can show.
	/// </summary>
	private StarSystemLabelDepositItem[] mainDepositItems;


	private StarSystemLabelDepositItem[] secondaryDepositItems;


	/// <summary>
	/// All LabelMetaModifier components under the label. The array is collected again whenever a
	/// child carrying such a component is instantiated at runtime, so that new children also follow
	/// layer changes.
	/// </summary>
	private LabelMetaModifier[] metaModifiers;


	private GameNode privateGameNode;


	private ColonizedStarSystem privateMainColonizedStarSystem;


	private DepartmentOfTheInterior departmentOfTheInterior;


	private ConstructionQueue privateMainConstructionQueue;


	private Hangar privateMainHangar;


	private AgeModifierAlpha privateNameLabelModifierAlpha;


	/// <summary>
	/// Unscaled base values copied from the main-lines and pole modifiers in Awake.
	/// RefreshModifierTargets rebuilds the live targets from these copies on every call, so added
	/// offsets never pile up across calls.
	/// </summary>
	private float[] privateMainContainerTargetPositionY;


	private float[] privatePoleTargetAnchorsTopOffset;


	/// <summary>
	/// Scratch lists shared by the juggernaut-effects and honor-zone refreshes. Each of those
	/// methods clears them before use.
	/// </summary>
	private System.Collections.Generic.List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> simulationEffectDescriptions = new System.Collections.Generic.List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();


	private System.Collections.Generic.List<Cyrotor.Unity.Simulation.SimulationDescriptor> simulationDescriptors = new System.Collections.Generic.List<Cyrotor.Unity.Simulation.SimulationDescriptor>();


	/// <summary>
	/// Planet circle components recorded by BindPlanetCircleItem. They are kept so that each pass
	/// can refresh them and so they can be unbound before the table is rebuilt.
	/// </summary>
	private System.Collections.Generic.List<PlanetCircleItem> planetCircleItems = new System.Collections.Generic.List<PlanetCircleItem>();


	/// <summary>
	/// Held as a weak reference. The EndTurnService setter moves the turn-state subscription from
	/// the old target to the new one.
	/// </summary>
	private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;


	private IPiratesManagementService pirateService;


	private GroundBattle privateCurrentGroundBattle;


	private HonorActionDefinition honorActionSystemBonusesDefinition;


	private HonorActionDefinition honorActionSystemDefenseDefinition;


	private SpecializeJuggernautShipActionDefinition citadelJuggernautSpecializationDefinition;


	/// <summary>
	/// Set by refresh steps that change which rows or buttons are visible. Refresh consumes it at
	/// its end by recomputing the layer targets, and OnBeginShow sets it so that every show
	/// recomputes them.
	/// </summary>
	private bool dirtyModifierTargets;


	private System.Collections.Generic.List<GuiPlanet> hauntedGuiPlanets = new System.Collections.Generic.List<GuiPlanet>();


	/// <summary>
	/// Created the first time a hacking beacon button is needed. After that it is only hidden or
	/// shown.
	/// </summary>
	private StarSystemLabelHackingBeaconButton hackingBeaconButton;


	/// <summary>
	/// Set when an element appears whose LabelMetaModifier has not yet moved to the current layer.
	/// Refresh then replays OnLayerDescriptorChanged once and clears the flag.
	/// </summary>
	private bool dirtyMetaModifiers;


	/// <summary>
	/// This reads pirateService, so BindStarSystemNode fetches the service before calling it. The
	/// pirate-mark color animation is given the pirate empire's color as its end color and then
	/// started.
	/// </summary>
	private void BindContextualIcons()
	{
		UnityEngine.Color color = this.pirateService.PirateEmpire.Color;
		this.PirateMarkIconColorModifier.EndColor = color;
		this.PirateMarkIconColorModifier.StartAnimation();
		this.LeftContextualIconGroup.StrictVisibility = true;
		this.RightContextualIconGroup.StrictVisibility = true;
	}


	/// <summary>
	/// Each Refresh*ContextualIcon call hides its own icon first and shows it again only when its
	/// conditions hold. The two groups are arranged only after every icon has settled.
	/// </summary>
	private void RefreshContextualIcons()
	{
		this.RefreshPirateMarkContextualIcon();
		this.RefreshPortalContextualIcon();
		this.RefreshBattleContextualIcon();
		this.RefreshInvasionContextualIcon();
		this.RefreshSiegeContextualIcon();
		this.RefreshPacificConversionContextualIcon();
		this.RefreshJuggernautEffectsContexualIcon();
		this.RefreshHonorZoneContextualIcon();
		this.RefreshWonderContextualIcon();
		this.RefreshBlackoutContextualIcon();
		this.RefreshDetectionProbeContextualIcon();
		this.LeftContextualIconGroup.ArrangeChildren(false);
		this.RightContextualIconGroup.ArrangeChildren(false);
	}


	/// <summary>
	/// Visible only when the node is at least Known, its planets are visible and a pirate mark is
	/// active. CanEmpireCancelMark decides whether the buyout button is enabled, and its failure
	/// reasons go into the tooltip.
	/// </summary>
	private void RefreshPirateMarkContextualIcon()
	{
		this.PirateMarkGroup.Visible = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Known && this.PlanetsVisibility && this.StarSystemNode != null && this.StarSystemNode.ActivePirateMark != null)
		{
			this.PirateMarkGroup.Visible = true;
			this.failureInfos.Clear();
			float cancelCost;
			// failureInfos is cleared first because CanEmpireCancelMark adds to it. Only the first
			// failure is inspected below: CannotAfford shows the extra hover area, and
			// MarkAlreadyInterrupted picks the inverted small icon.
			bool canCancelMark = this.StarSystemNode.ActivePirateMark.CanEmpireCancelMark(Gui.PlayerEmpire, out cancelCost, this.failureInfos);
			string text = Gui.Localize("%StarSystemLabelPirateMarkDescription");
			// Empires flagged as pirate haters get no buyout paragraph appended to the
			// description.
			if (!Gui.PlayerEmpire.IsPirateHater)
			{
				text = text + "\n" + Gui.Localize("%StarSystemLabelPirateMarkBuyoutDescription");
			}
			this.PirateMarkBuyoutButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(text, this.failureInfos, Gui.Rounding.None);
			this.PirateMarkBuyoutButton.Enable = canCancelMark;
			this.PirateMarkBuyoutHoverArea.AgeTransform.Visible = (this.failureInfos.Count > 0 && this.failureInfos[0].Flag == FailureFlags.CannotAfford);
			Cyrotor.StaticString image = (this.failureInfos.Count <= 0 || this.failureInfos[0].Flag != FailureFlags.MarkAlreadyInterrupted) ? Gui.ImageSize.Small : Gui.ImageSize.SmallInverted;
			this.PirateMarkIcon.Image = Gui.GetTexture("PirateMark", image);
			// An interrupted mark resets the color animation. Otherwise the animation is restarted
			// only when it has stopped and the button is not hovered, because
			// OnPirateMarkButtonHoveredCb controls the color while the button is hovered.
			if (this.StarSystemNode.ActivePirateMark.HasBeenInterrupted)
			{
				this.PirateMarkIconColorModifier.ResetAndUpdate();
			}
			else if (!this.PirateMarkIconColorModifier.IsRunning && !this.PirateMarkBuyoutButton.Hovered)
			{
				this.PirateMarkIconColorModifier.StartAnimation();
			}
		}
	}


	/// <summary>
	/// Both portal icons need the node at least Known and its planets visible.
	/// CanShowBlockedFleetPortal returns false whenever CanShowPortal is true, so at most one of
	/// the two icons shows.
	/// </summary>
	private void RefreshPortalContextualIcon()
	{
		this.ContextualIconPortal.Visible = false;
		this.ContextualIconBlockedFleetPortal.Visible = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Known && this.PlanetsVisibility)
		{
			this.ContextualIconPortal.Visible = this.CanShowPortal;
			this.ContextualIconBlockedFleetPortal.Visible = this.CanShowBlockedFleetPortal;
		}
	}


	/// <summary>
	/// Needs the Visible layer, which is stricter than Known. fightingEmpires must already have
	/// been filled by CollectPresentFleets earlier in the same Refresh.
	/// </summary>
	private void RefreshBattleContextualIcon()
	{
		this.ContextualIconBattle.Visible = (this.VisibilityLayer >= EntityVisibility.Layer.Visible && this.fightingEmpires.Count > 0);
	}


	/// <summary>
	/// Only systems the player sees above Known count, and the first invaded one is enough to show
	/// the icon. The ground battle on the node is then stored in CurrentGroundBattle, whose setter
	/// subscribes to its finish and report events.
	/// </summary>
	private void RefreshInvasionContextualIcon()
	{
		this.ContextualIconInvasion.Visible = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Visible && this.PlanetsVisibility)
		{
			bool isAnySystemInvaded = false;
			for (int i = 0; i < this.colonizedStarSystems.Count; i++)
			{
				ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystems[i];
				if (colonizedStarSystem.Visibility[Gui.PlayerEmpire] > EntityVisibility.Layer.Known && colonizedStarSystem.IsBeingInvaded)
				{
					isAnySystemInvaded = true;
					break;
				}
			}
			if (isAnySystemInvaded)
			{
				this.ContextualIconInvasion.Visible = true;
				IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
				Gui.AssertNotNull(groundBattleRepositoryService);
				this.CurrentGroundBattle = groundBattleRepositoryService.GetGroundBattleOnNode(this.GameNode.NodePosition);
				if (this.CurrentGroundBattle != null)
				{
					this.ContextualIconInvasion.AgeTooltip.Class = "GroundBattle";
					this.ContextualIconInvasion.AgeTooltip.Target = new GuiGroundBattle(this.CurrentGroundBattle);
					// Pending hacking outcomes take precedence over pending trace outcomes. Each
					// adds its own failure line under the same base description.
					if (this.CurrentGroundBattle.DefenderNode.HackingOperationsWaitingForOutcome.Count > 0)
					{
						this.ContextualIconInvasion.AgeTooltip.Content = Gui.FormatFailure("%StarSystemLabelInvasionDescription", FailureFlags.HackingOutcomeIsBeingSelectedOnSystem, null, null, null, Gui.Rounding.None);
					}
					else if (this.CurrentGroundBattle.DefenderNode.TraceOperationsWaitingForOutcome.Count > 0)
					{
						this.ContextualIconInvasion.AgeTooltip.Content = Gui.FormatFailure("%StarSystemLabelInvasionDescription", FailureFlags.TraceOutcomeIsBeingSelectedOnSystem, null, null, null, Gui.Rounding.None);
					}
					else
					{
						this.ContextualIconInvasion.AgeTooltip.Content = "%StarSystemLabelInvasionDescription";
					}
				}
				else
				{
					// Without a ground battle the tooltip loses its class and target, but Content
					// keeps whatever was set before.
					this.ContextualIconInvasion.AgeTooltip.Class = string.Empty;
					this.ContextualIconInvasion.AgeTooltip.Target = null;
				}
			}
		}
	}


	/// <summary>
	/// Builds one tooltip block for each visible system under siege, with blank lines between
	/// blocks. visibleSystemCount counts every system the player sees above Known, besieged or not;
	/// when it exceeds one, each block also names the owner and system type so the blocks can be
	/// told apart. The icon is enabled if any listed system was not invaded this turn.
	/// </summary>
	private void RefreshSiegeContextualIcon()
	{
		this.ContextualIconSiege.Visible = false;
		this.ContextualIconSiege.Enable = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Visible && this.PlanetsVisibility)
		{
			Game game = Gui.Game;
			Gui.AssertNotNull(game);
			int visibleSystemCount = 0;
			for (int i = 0; i < this.colonizedStarSystems.Count; i++)
			{
				ColonizedStarSystem countedSystem = this.colonizedStarSystems[i];
				if (countedSystem.Visibility[Gui.PlayerEmpire] > EntityVisibility.Layer.Known)
				{
					visibleSystemCount++;
				}
			}
			string text = string.Empty;
			for (int j = 0; j < this.colonizedStarSystems.Count; j++)
			{
				ColonizedStarSystem besiegedSystem = this.colonizedStarSystems[j];
				if (besiegedSystem.Visibility[Gui.PlayerEmpire] <= EntityVisibility.Layer.Known)
				{
					continue;
				}
				if (!besiegedSystem.IsUnderSiege)
				{
					continue;
				}
				this.ContextualIconSiege.Visible = true;
				if (!string.IsNullOrEmpty(text))
				{
					text += "\n\n\n";
				}
				// Stock and maximum are rounded, while net manpower is floored and then capped by
				// the stock. Example: stock 12.6 and net 15.7 give 13 and min(15, 13) = 13; a net
				// of -3.2 becomes -4.
				int manpowerStock = (int)UnityEngine.Mathf.Round(besiegedSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock));
				int maximumManpower = (int)UnityEngine.Mathf.Round(besiegedSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower));
				int netManpower = (int)Math.Floor((double)besiegedSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemManpower));
				netManpower = Math.Min(netManpower, manpowerStock);
				// Only docked fleets of the system's own empire add to the fleet manpower. The
				// total is truncated to int before the zero test, so a total of 0.8 adds no line.
				float fleetManpowerTotal = 0f;
				for (int k = 0; k < besiegedSystem.Node.DockedEntities.Count; k++)
				{
					Fleet fleet = besiegedSystem.Node.DockedEntities[k] as Fleet;
					if (fleet != null)
					{
						if (fleet.Empire == besiegedSystem.Empire)
						{
							fleetManpowerTotal += fleet.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
						}
					}
				}
				if (visibleSystemCount > 1)
				{
					GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(besiegedSystem.Empire);
					string systemTypeTitle = Gui.Localize(string.Format("%StarSystemLabelSystemType{0}Title", besiegedSystem.State));
					text = text + Gui.Localize("%StarSystemLabelUnderSiegeDescriptionWithEmpireName", new object[]
					{
						manpowerStock,
						maximumManpower,
						netManpower,
						guiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true),
						systemTypeTitle
					});
				}
				else
				{
					text += Gui.Localize("%StarSystemLabelUnderSiegeDescription", new object[]
					{
						manpowerStock,
						maximumManpower,
						netManpower
					});
				}
				int fleetManpower = (int)fleetManpowerTotal;
				if (fleetManpower > 0)
				{
					text = text + "\n" + Gui.Localize("%StarSystemLabelUnderSiegeManpowerFromFleetsDescription", new object[]
					{
						fleetManpower
					});
				}
				if (besiegedSystem.Citadel != null)
				{
					int citadelManpower = (int)besiegedSystem.Citadel.GetPropertyValue(SimulationProperties.Citadel.CitadelManpowerStock);
					if (citadelManpower > 0)
					{
						text = text + "\n" + Gui.Localize("%StarSystemLabelUnderSiegeWithCitadel", new object[]
						{
							citadelManpower
						});
					}
				}
				// Ghost systems at the same node add their bonus limit when their empire holds the
				// bonus-deployment-limit ability toward the defender. The besieged entry itself is
				// skipped.
				float manpowerLimitBonusTotal = 0f;
				for (int l = 0; l < this.colonizedStarSystems.Count; l++)
				{
					if (j != l)
					{
						ColonizedStarSystem ghostSystem = this.colonizedStarSystems[l];
						if (ghostSystem.State == StarSystemState.Ghost && ghostSystem.Visibility[Gui.PlayerEmpire] > EntityVisibility.Layer.Known)
						{
							if (DepartmentOfForeignAffairs.HasDiplomaticAbility(ghostSystem.Empire, besiegedSystem.Empire, DiplomaticAbilityDefinition.Names.ProvideBonusDeploymentLimit))
							{
								manpowerLimitBonusTotal += ghostSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleManpowerLimitBonusForDefendingAllies);
							}
						}
					}
				}
				int manpowerLimitBonus = (int)manpowerLimitBonusTotal;
				if (manpowerLimitBonus > 0)
				{
					text = text + "\n" + Gui.Localize("%StarSystemLabelUnderSiegeManpowerLimitBonusFromOtherSystemsDescription", new object[]
					{
						manpowerLimitBonus
					});
				}
				// A system invaded this turn keeps its text, but the text is wrapped with the
				// NoSiegeBecauseSystemAttackedThisTurn failure and Enable is left as it is.
				if (besiegedSystem.GetLastInvasionTurn() == game.Turn)
				{
					text = Gui.FormatFailure(text, FailureFlags.NoSiegeBecauseSystemAttackedThisTurn, null, null, null, Gui.Rounding.None);
				}
				else
				{
					this.ContextualIconSiege.Enable = true;
				}
			}
			this.ContextualIconSiege.AgeTooltip.Content = text;
		}
	}


	/// <summary>
	/// Handles two situations: the main system is being converted by influence, or it belongs to an
	/// Unfallen-affinity empire that another empire's influence reaches. Every branch that shows
	/// the button also sets Enable, so no state from an earlier refresh carries over.
	/// </summary>
	private void RefreshPacificConversionContextualIcon()
	{
		this.PacificConversionButton.Visible = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Visible && this.PlanetsVisibility && this.MainColonizedStarSystem != null)
		{
			if (this.MainColonizedStarSystem.IsBeingConverted)
			{
				this.PacificConversionButton.Visible = true;
				// A system that cannot be converted gets only the CannotConvertSystem failure and
				// no progress text.
				if (!this.MainColonizedStarSystem.CanBeConverted)
				{
					this.PacificConversionButton.Enable = false;
					this.PacificConversionButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(string.Empty, FailureFlags.CannotConvertSystem, null, null, null, Gui.Rounding.None);
				}
				else
				{
					IPlayerControllerRepositoryService playerControllerService = Services.GetService<IPlayerControllerRepositoryService>();
					Game.AssertNotNull(playerControllerService);
					Empire empire = playerControllerService.ActivePlayerController.Empire as Empire;
					DepartmentOfTheInterior interiorDepartment = this.MainColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
					Gui.AssertNotNull(interiorDepartment);
					float influenceConversionProgress = this.MainColonizedStarSystem.GetInfluenceConversionProgress(this.MainColonizedStarSystem.SystemWhichInfluences.Empire);
					float influenceConversionGain = interiorDepartment.GetInfluenceConversionGain(this.MainColonizedStarSystem, this.MainColonizedStarSystem.SystemWhichInfluences.Empire);
					string text;
					float lifeforceAmount = 0f;
					string populationSymbol = string.Empty;
					// The text key depends on the influencing empire. Root-capable empires are
					// checked first, then mothership empires. With a mothership empire, the
					// consumed-population symbol is shown to the converting player and to the
					// owner; any other viewer sees a generic population tag.
					if (this.MainColonizedStarSystem.SystemWhichInfluences.Empire.CanRootSystems)
					{
						text = "%StarSystemLabelPacificConversionUnfallenDescription";
					}
					else if (this.MainColonizedStarSystem.SystemWhichInfluences.Empire.HasMotherships)
					{
						Cyrotor.StaticString image;
						interiorDepartment.GetPopulationConsumptionValues(this.MainColonizedStarSystem, this.MainColonizedStarSystem.SystemWhichInfluences, out lifeforceAmount, out image);
						if (this.MainColonizedStarSystem.SystemWhichInfluences.Empire == empire)
						{
							text = "%StarSystemLabelPacificConversionVampirilisDescription";
							populationSymbol = Gui.GetSymbolString(image, false, false);
						}
						else
						{
							if (this.MainColonizedStarSystem.Empire == empire)
							{
								populationSymbol = Gui.GetSymbolString(image, false, false);
							}
							else
							{
								populationSymbol = "[population]";
							}
							text = "%StarSystemLabelPacificConversionVampirilisVictimDescription";
						}
					}
					else
					{
						text = "%StarSystemLabelPacificConversionDescription";
					}
					DepartmentOfTheTreasury departmentOfTheTreasury = this.MainColonizedStarSystem.SystemWhichInfluences.Empire.GetAgency<DepartmentOfTheTreasury>();
					this.failureInfos.Clear();
					float buyoutCost;
					bool canBuyout = departmentOfTheTreasury.CanBuyout(this.MainColonizedStarSystem, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, out buyoutCost, this.failureInfos);
					// The arguments fill the localized text in order: progress with no decimals,
					// gain, population symbol, then lifeforce amount.
					this.PacificConversionButton.AgeTransform.AgeTooltip.Content = Gui.Localize(text, new object[]
					{
						influenceConversionProgress.ToString(0, true, false),
						influenceConversionGain.ToString(0, true, true),
						populationSymbol,
						lifeforceAmount.ToString(0, false, false)
					});
					// Only the influencing empire can buy out; anyone else sees the text with the
					// button disabled. For that empire the cost is rounded up. When the buyout is
					// refused, the line is replaced by the failure reasons, or colored with a tag
					// when no reason was given.
					if (this.MainColonizedStarSystem.SystemWhichInfluences.Empire.Index != empire.Index)
					{
						this.PacificConversionButton.Enable = false;
					}
					else
					{
						this.PacificConversionButton.Enable = canBuyout;
						this.PacificConversionButton.AgeTransform.AgeTooltip.Content += "\n";
						string buyoutDescription = Gui.Localize("%StarSystemLabelSystemBuyoutDescription", new object[]
						{
							UnityEngine.Mathf.Ceil(buyoutCost)
						});
						if (!canBuyout)
						{
							if (this.failureInfos.Count > 0)
							{
								buyoutDescription = Gui.FormatFailureInfos(string.Empty, this.failureInfos, Gui.Rounding.None);
							}
							else
							{
								buyoutDescription = Gui.ColorizeText(buyoutDescription, "#E73C3C#");
							}
						}
						this.PacificConversionButton.AgeTransform.AgeTooltip.Content += buyoutDescription;
					}
					// Checked last, so it overrides any Enable set above. Without the
					// CaptureSystemsWithInfluence ability toward the owner, the button is disabled
					// and the tooltip gets the CannotDoThisWhenAtWar failure.
					if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(Gui.PlayerEmpire, this.MainColonizedStarSystem.Empire, DiplomaticAbilityDefinition.Names.CaptureSystemsWithInfluence))
					{
						this.PacificConversionButton.Enable = false;
						this.PacificConversionButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(this.PacificConversionButton.AgeTransform.AgeTooltip.Content, FailureFlags.CannotDoThisWhenAtWar, null, null, null, Gui.Rounding.None);
					}
				}
			}
			else if (this.MainColonizedStarSystem.Empire.Faction.Affinity.Name == FactionTrait.AffinityGameplayUnfallen)
			{
				IInfluenceService influenceService = Services.GetService<IInfluenceService>();
				Game.AssertNotNull(influenceService);
				ColonizedStarSystem influencingSystem;
				// The influence found must belong to a different empire that has a positive
				// CanConvertSystem property. The button then only explains, disabled, that roots
				// block conversion.
				if (influenceService.TryGetInfluence(this.GameNode.GalaxyPosition, out influencingSystem, true) && influencingSystem.Empire.Index != this.MainColonizedStarSystem.Empire.Index)
				{
					if (influencingSystem.Empire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.CanConvertSystem) > 0f)
					{
						this.PacificConversionButton.Visible = true;
						this.PacificConversionButton.Enable = false;
						this.PacificConversionButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(string.Empty, FailureFlags.CannotConvertRoots, null, null, null, Gui.Rounding.None);
					}
				}
			}
		}
	}


	/// <summary>
	/// Collects the bonus effects that the player's own docked fleets get here from destroyed
	/// planets, planet depletion and orbiting a special node, plus the main system's orbiting-fleet
	/// effects. simulationEffectDescriptions is cleared once at the start and passed by ref to
	/// every parse call, so one tooltip covers all sources. The icon shows only when a source was
	/// found and descriptions exist.
	/// </summary>
	private void RefreshJuggernautEffectsContexualIcon()
	{
		this.ContextualIconJuggernautEffects.Visible = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Visible && this.PlanetsVisibility)
		{
			bool hasJuggernautEffects = false;
			this.simulationEffectDescriptions.Clear();
			if (this.StarSystemNode != null && this.StarSystemNode.DestroyedPlanetsCount > 0)
			{
				for (int i = 0; i < this.GameNode.DockedEntities.Count; i++)
				{
					Fleet destroyedPlanetsFleet = this.GameNode.DockedEntities[i] as Fleet;
					if (!(destroyedPlanetsFleet.Empire != Gui.PlayerEmpire))
					{
						if (destroyedPlanetsFleet.HasBonusesFromDestroyedPlanets)
						{
							this.simulationDescriptors.Clear();
							this.simulationDescriptors.Add(destroyedPlanetsFleet.JuggernautFleetDestroyedPlanetsEffect);
							this.simulationEffectParser.ParseSimulationDescriptors(this.simulationDescriptors, ref this.simulationEffectDescriptions, null, null, destroyedPlanetsFleet, false, false, 0, 1f);
							hasJuggernautEffects = (this.simulationEffectDescriptions.Count > 0);
						}
					}
				}
			}
			if (this.StarSystemNode != null && this.StarSystemNode.SimulationObject.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPoints) > 0f)
			{
				for (int j = 0; j < this.GameNode.DockedEntities.Count; j++)
				{
					Fleet depletionFleet = this.GameNode.DockedEntities[j] as Fleet;
					if (!(depletionFleet.Empire != Gui.PlayerEmpire))
					{
						if (depletionFleet.HasBonusesFromDepletion)
						{
							this.simulationDescriptors.Clear();
							this.simulationDescriptors.Add(depletionFleet.JuggernautFleetDepletionPlanetsEffect);
							this.simulationEffectParser.ParseSimulationDescriptors(this.simulationDescriptors, ref this.simulationEffectDescriptions, null, null, depletionFleet, false, false, 0, 1f);
							hasJuggernautEffects = (this.simulationEffectDescriptions.Count > 0);
						}
					}
				}
			}
			if (this.SpecialNode != null)
			{
				for (int k = 0; k < this.GameNode.DockedEntities.Count; k++)
				{
					Fleet orbitBonusFleet = this.GameNode.DockedEntities[k] as Fleet;
					if (!(orbitBonusFleet.Empire != Gui.PlayerEmpire))
					{
						if (orbitBonusFleet.HasBonusesFromOrbit)
						{
							hasJuggernautEffects = true;
							this.simulationEffectParser.ParseSimulationDescriptors(this.SpecialNode.SpecialNodeDefinition.DockedFleetsSimulationDescriptors, ref this.simulationEffectDescriptions, null, SpecialNodeDefinition.DockedDescriptorsIgnoreContextTags, orbitBonusFleet, false, false, 0, 1f);
						}
					}
				}
			}
			// This source does not depend on which fleets are docked. It is parsed without a fleet
			// context.
			if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.HasOrbitingFleetEffects)
			{
				hasJuggernautEffects = true;
				this.simulationDescriptors.Clear();
				this.MainColonizedStarSystem.FillDescriptorListFromType(SystemSupportModuleDefinition.DescriptorType, ref this.simulationDescriptors);
				this.simulationEffectParser.ParseSimulationDescriptors(this.simulationDescriptors, ref this.simulationEffectDescriptions, null, null, null, true, false, 0, 1f);
			}
			this.ContextualIconJuggernautEffects.Visible = (hasJuggernautEffects && this.simulationEffectDescriptions.Count > 0);
			if (this.ContextualIconJuggernautEffects.Visible)
			{
				// The builder is reused, so its Length is reset first. OptimizeEffects runs before
				// output and each description is then simplified. Every line except the last ends
				// with a newline, so the tooltip has no trailing empty line.
				this.stringBuilder.Length = 0;
				this.stringBuilder.AppendLine(Gui.Localize("%StarSystemLabelBonusesFromJuggernautsDescription"));
				GuiEffectMapper.OptimizeEffects(this.simulationEffectDescriptions, false);
				for (int l = 0; l < this.simulationEffectDescriptions.Count; l++)
				{
					this.simulationEffectDescriptions[l].SimplifyEffect();
					if (l < this.simulationEffectDescriptions.Count - 1)
					{
						this.stringBuilder.AppendLine(Gui.HighlightText(this.simulationEffectDescriptions[l].ToString()));
					}
					else
					{
						this.stringBuilder.Append(Gui.HighlightText(this.simulationEffectDescriptions[l].ToString()));
					}
				}
				this.ContextualIconJuggernautEffects.AgeTooltip.Content = this.stringBuilder.ToString();
			}
		}
	}


	/// <summary>
	/// Only for the player's own main system. Zone-effect descriptors are gathered from the system
	/// and formatted the same way as the juggernaut tooltip. An empty descriptor list leaves the
	/// icon hidden.
	/// </summary>
	private void RefreshHonorZoneContextualIcon()
	{
		this.ContextualIconHonorZone.Visible = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Visible && this.PlanetsVisibility && this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.EmpireIndex == Gui.PlayerEmpire.Index)
		{
			this.simulationDescriptors.Clear();
			this.MainColonizedStarSystem.FillDescriptorListFromType(ZoneEffectDefinition_ApplyDescriptors.ZoneEffectDescriptorType, ref this.simulationDescriptors);
			if (this.simulationDescriptors.Count > 0)
			{
				this.ContextualIconHonorZone.Visible = true;
				this.simulationEffectDescriptions.Clear();
				this.simulationEffectParser.ParseSimulationDescriptors(this.simulationDescriptors, ref this.simulationEffectDescriptions, null, null, null, true, false, 0, 1f);
				this.stringBuilder.Length = 0;
				this.stringBuilder.AppendLine(Gui.Localize("%StarSystemLabelBonusesFromHonorZoneDescription"));
				GuiEffectMapper.OptimizeEffects(this.simulationEffectDescriptions, false);
				for (int i = 0; i < this.simulationEffectDescriptions.Count; i++)
				{
					this.simulationEffectDescriptions[i].SimplifyEffect();
					if (i < this.simulationEffectDescriptions.Count - 1)
					{
						this.stringBuilder.AppendLine(Gui.HighlightText(this.simulationEffectDescriptions[i].ToString()));
					}
					else
					{
						this.stringBuilder.Append(Gui.HighlightText(this.simulationEffectDescriptions[i].ToString()));
					}
				}
				this.ContextualIconHonorZone.AgeTooltip.Content = this.stringBuilder.ToString();
			}
		}
	}


	/// <summary>
	/// Content is cleared first because both cases append to it. Building a victory wonder starts
	/// the mask animation; owning one or more wonders resets it, and that reset runs after the
	/// start when both hold. Example: 3 owned wonders use the plural key with 3, while exactly 1
	/// uses the singular key.
	/// </summary>
	private void RefreshWonderContextualIcon()
	{
		this.ContextualIconWonder.Visible = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Visible && this.PlanetsVisibility && this.MainColonizedStarSystem != null)
		{
			this.ContextualIconWonder.AgeTooltip.Content = string.Empty;
			if (this.MainColonizedStarSystem.IsBuildingVictoryWonder)
			{
				this.ContextualIconWonder.Visible = true;
				this.ContextualIconWonder.AgeTooltip.Content = Gui.Localize("%StarSystemLabelBuildingVictoryWonderDescription");
				this.ContextualIconWonderMask.StartAllModifiers(true, false);
			}
			int victoryWonderCount = this.MainColonizedStarSystem.VictoryWonderCount;
			if (victoryWonderCount > 0)
			{
				this.ContextualIconWonder.Visible = true;
				if (!string.IsNullOrEmpty(this.ContextualIconWonder.AgeTooltip.Content))
				{
					this.ContextualIconWonder.AgeTooltip.Content += "\n\n";
				}
				if (victoryWonderCount == 1)
				{
					this.ContextualIconWonder.AgeTooltip.Content += Gui.Localize("%StarSystemLabelHasVictoryWonderDescription");
				}
				else
				{
					this.ContextualIconWonder.AgeTooltip.Content += Gui.Localize("%StarSystemLabelHasMultipleVictoryWondersDescription", new object[]
					{
						victoryWonderCount
					});
				}
				this.ContextualIconWonderMask.ResetAllModifiers(false, false, true);
			}
		}
	}


	/// <summary>
	/// Unlike most icons here, the Known layer is enough. The owner sees the icon animated. Another
	/// player sees it without animation, and only when they own a ghost system at this node or have
	/// traitors in the system. The tooltip adds the remaining blackout turns.
	/// </summary>
	private void RefreshBlackoutContextualIcon()
	{
		this.ContextualIconBlackout.Visible = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Known && this.PlanetsVisibility && this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.IsBlackedOut)
		{
			if (this.MainColonizedStarSystem.Empire == Gui.PlayerEmpire)
			{
				this.ContextualIconBlackout.Visible = true;
				this.ContextualIconBlackoutAnimation.StartModifiers(true);
			}
			else
			{
				bool hasOwnGhostSystem = false;
				for (int i = 0; i < this.colonizedStarSystems.Count; i++)
				{
					ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystems[i];
					if (colonizedStarSystem.State == StarSystemState.Ghost && colonizedStarSystem.Empire == Gui.PlayerEmpire)
					{
						hasOwnGhostSystem = true;
						break;
					}
				}
				bool hasTraitors = this.MainColonizedStarSystem.HasTraitors(Gui.PlayerEmpire);
				if (hasOwnGhostSystem || hasTraitors)
				{
					this.ContextualIconBlackout.Visible = true;
					this.ContextualIconBlackoutAnimation.ResetModifiers(false, true);
				}
			}
			if (this.ContextualIconBlackout.Visible)
			{
				string text = Gui.Localize("%StarSystemLabelBlackoutDescription");
				text = text + string.Format("\n{0} {1} [turn]", Gui.Localize("%PanelFeatureRemainingTurnsTitle"), Gui.HighlightText(this.MainColonizedStarSystem.GetBlackoutRemainingTurns().ToString()));
				this.ContextualIconBlackout.AgeTooltip.Content = text;
			}
		}
	}


	/// <summary>
	/// The tooltip joins, with commas, the leader name of each empire index keyed in the node's
	/// DetectionProbes.
	/// </summary>
	private void RefreshDetectionProbeContextualIcon()
	{
		this.ContextualIconDetectionProbe.Visible = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Known && this.GameNode.DetectionProbes.Count > 0)
		{
			string text = string.Empty;
			foreach (int index in this.StarSystemNode.DetectionProbes.Keys)
			{
				if (!string.IsNullOrEmpty(text))
				{
					text += ", ";
				}
				text += Gui.GuiWrapperProviderService.GetGuiEmpire(index).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
			}
			this.ContextualIconDetectionProbe.Visible = true;
			this.ContextualIconDetectionProbe.AgeTooltip.Content = Gui.Localize("%StarSystemUnderDetectionProbeDescription", new object[]
			{
				text
			});
		}
	}

	
	/// <summary>
	/// Layer names compared with each LabelMetaModifier's LayerDescriptorNames and with the
	/// parent's CurrentLayerDescriptor. RebuildLabelSize and OnLayerDescriptorChanged refer to
	/// specific ones by name.
	/// </summary>
	public class LayerDescriptorNames
	{
		public static readonly Cyrotor.StaticString PaintingLayer = new Cyrotor.StaticString("PaintingLayer");


		public static readonly Cyrotor.StaticString GalaxyMapLayer = new Cyrotor.StaticString("GalaxyMapLayer");


		public static readonly Cyrotor.StaticString InformativeGalaxyLayer = new Cyrotor.StaticString("InformativeGalaxyLayer");


		public static readonly Cyrotor.StaticString ConstellationLayer = new Cyrotor.StaticString("ConstellationLayer");


		public static readonly Cyrotor.StaticString SystemsLayer = new Cyrotor.StaticString("SystemsLayer");


		public static readonly Cyrotor.StaticString SystemLayer = new Cyrotor.StaticString("SystemLayer");


		public static readonly Cyrotor.StaticString SystemOverviewLayer = new Cyrotor.StaticString("SystemOverviewLayer");


		public static readonly Cyrotor.StaticString SystemManagementLayer = new Cyrotor.StaticString("SystemManagementLayer");


		public static readonly Cyrotor.StaticString PlanetOverviewLayer = new Cyrotor.StaticString("PlanetOverviewLayer");
	}

	
	/// <summary>
	/// Puts the player's empire before all others and orders the rest by ascending Index. Example:
	/// with the player at index 3, indexes sort as 3, 0, 1, 5.
	/// </summary>
	private class PlayerEmpireFirst : System.Collections.Generic.IComparer<Empire>
	{
		public int Compare(Empire x, Empire y)
		{
			if (x == Gui.PlayerEmpire)
			{
				return -1;
			}
			if (y == Gui.PlayerEmpire)
			{
				return 1;
			}
			return x.Index.CompareTo(y.Index);
		}
	}


	/// <summary>
	/// The setter moves every node subscription from the old node to the new one, including the
	/// star-system-only events when the node is a StarSystemNode. This way a label bound to a new
	/// node stops reacting to the old one. Modifier targets are recomputed only for a non-null
	/// node, because RefreshModifierTargets reads it.
	/// </summary>
	public GameNode GameNode
	{
		get
		{
			return this.privateGameNode;
		}
		set
		{
			if (this.privateGameNode != null)
			{
				this.privateGameNode.Exploration.OnStateChanged -= this.Exploration_OnStateChanged;
				this.privateGameNode.Visibility.OnLayerChanged -= this.Visibility_OnLayerChanged;
				this.privateGameNode.OnDockedEntitiesCollectionChanged -= this.GameNode_OnDockedEntitiesCollectionChanged;
				this.privateGameNode.EncounterFinalized -= this.GameNode_EncounterFinalized;
				this.privateGameNode.SystemWhichInfluencesChanged -= this.GameNode_SystemWhichInfluencesChanged;
				this.privateGameNode.FleetPortalsModified -= this.GameNode_FleetPortalsModified;
				this.privateGameNode.HackingBeaconsCollectionChanged -= this.GameNode_HackingBeaconsCollectionChanged;
				this.privateGameNode.DetectionProbeChanged -= this.GameNode_DetectionProbeChanged;
				StarSystemNode starSystemNode = this.privateGameNode as StarSystemNode;
				if (starSystemNode != null)
				{
					starSystemNode.OnColonizationChanged -= this.StarSystemNode_OnColonizationChanged;
					starSystemNode.OnNameChanged -= this.StarSystemNode_OnNameChanged;
					starSystemNode.Refreshed -= this.StarSystemNode_Refreshed;
					starSystemNode.PlanetsChanged -= this.StarSystemNode_PlanetsChanged;
					starSystemNode.OnPlanetsVisibilityChanged -= this.StarSystemNode_OnPlanetsVisibilityChanged;
					starSystemNode.OnPlanetConstructonStatusChanged -= this.StarSystemNode_OnPlanetConstructionStatusChanged;
				}
			}
			this.privateGameNode = value;
			if (this.privateGameNode != null)
			{
				this.privateGameNode.Exploration.OnStateChanged += this.Exploration_OnStateChanged;
				this.privateGameNode.Visibility.OnLayerChanged += this.Visibility_OnLayerChanged;
				this.privateGameNode.OnDockedEntitiesCollectionChanged += this.GameNode_OnDockedEntitiesCollectionChanged;
				this.privateGameNode.EncounterFinalized += this.GameNode_EncounterFinalized;
				this.privateGameNode.SystemWhichInfluencesChanged += this.GameNode_SystemWhichInfluencesChanged;
				this.privateGameNode.FleetPortalsModified += this.GameNode_FleetPortalsModified;
				this.privateGameNode.HackingBeaconsCollectionChanged += this.GameNode_HackingBeaconsCollectionChanged;
				this.privateGameNode.DetectionProbeChanged += this.GameNode_DetectionProbeChanged;
				StarSystemNode starSystemNode = this.privateGameNode as StarSystemNode;
				if (starSystemNode != null)
				{
					starSystemNode.OnColonizationChanged += this.StarSystemNode_OnColonizationChanged;
					starSystemNode.OnNameChanged += this.StarSystemNode_OnNameChanged;
					starSystemNode.Refreshed += this.StarSystemNode_Refreshed;
					starSystemNode.PlanetsChanged += this.StarSystemNode_PlanetsChanged;
					starSystemNode.OnPlanetsVisibilityChanged += this.StarSystemNode_OnPlanetsVisibilityChanged;
					starSystemNode.OnPlanetConstructonStatusChanged += this.StarSystemNode_OnPlanetConstructionStatusChanged;
				}
				this.RefreshModifierTargets();
			}
		}
	}


	/// <summary>
	/// This and SpecialNode are typed views of GameNode, and each is null when the node is of the
	/// other kind. That is why many refresh paths test them before use.
	/// </summary>
	public StarSystemNode StarSystemNode
	{
		get
		{
			return this.GameNode as StarSystemNode;
		}
	}


	public SpecialNode SpecialNode
	{
		get
		{
			return this.GameNode as SpecialNode;
		}
	}


	/// <summary>
	/// The colonized system whose owner colors the label and fills most of its rows. The setter
	/// first detaches the queue, hangar, interior-department and system events from the previous
	/// value, then attaches them for the new one. The construction queue and hangar are looked up
	/// through the owner's agencies, and the setter calls RefreshModifierTargets.
	/// </summary>
	public ColonizedStarSystem MainColonizedStarSystem
	{
		get
		{
			return this.privateMainColonizedStarSystem;
		}
		private set
		{
			if (this.privateMainColonizedStarSystem != null)
			{
				this.MainConstructionQueue = null;
				this.MainHangar = null;
				if (this.privateMainColonizedStarSystem is ExploitedStarSystem)
				{
					(this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached -= this.ExploitedStarSystemNode_MothershipAttached;
				}
				if (this.departmentOfTheInterior != null)
				{
					this.departmentOfTheInterior.OnPopulationCountChanged -= this.DepartmentOfTheInterior_OnPopulationCountChanged;
					this.departmentOfTheInterior.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
					this.departmentOfTheInterior = null;
				}
				this.privateMainColonizedStarSystem.OnInfluenceConversionChanged -= this.ColonizedStarSystem_OnInfluenceConversionChanged;
				this.privateMainColonizedStarSystem.OnSiegeStateChanged -= this.ColonizedStarSystem_OnSiegeStateChanged;
				this.privateMainColonizedStarSystem.OnHonorEffectsChanged -= this.ColonizedStarSystem_OnHonorEffectsChanged;
				this.privateMainColonizedStarSystem.TraitorCollectionChange -= this.ColonizedStarSystem_TraitorCollectionChange;
			}
			this.privateMainColonizedStarSystem = value;
			if (this.privateMainColonizedStarSystem != null)
			{
				DepartmentOfIndustry departmentOfIndustry = this.privateMainColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
				if (departmentOfIndustry != null)
				{
					this.MainConstructionQueue = departmentOfIndustry.GetConstructionQueue(this.privateMainColonizedStarSystem);
				}
				Hangar mainHangar;
				DepartmentOfDefense departmentOfDefense = this.privateMainColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
				// The hangar is found by the system's GUID in the defense agency. Without an
				// entry, MainHangar is not assigned here.
				if (departmentOfDefense != null && departmentOfDefense.HangarsByGameEntityGUID.TryGetValue(this.MainColonizedStarSystem.GUID, out mainHangar))
				{
					this.MainHangar = mainHangar;
				}
				this.departmentOfTheInterior = (this.privateMainColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>() as DepartmentOfTheInterior);
				if (this.departmentOfTheInterior != null)
				{
					this.departmentOfTheInterior.OnPopulationCountChanged += this.DepartmentOfTheInterior_OnPopulationCountChanged;
					this.departmentOfTheInterior.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
				}
				if (this.privateMainColonizedStarSystem is ExploitedStarSystem)
				{
					(this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached += this.ExploitedStarSystemNode_MothershipAttached;
				}
				this.privateMainColonizedStarSystem.OnInfluenceConversionChanged += this.ColonizedStarSystem_OnInfluenceConversionChanged;
				this.privateMainColonizedStarSystem.OnSiegeStateChanged += this.ColonizedStarSystem_OnSiegeStateChanged;
				this.privateMainColonizedStarSystem.OnHonorEffectsChanged += this.ColonizedStarSystem_OnHonorEffectsChanged;
				this.privateMainColonizedStarSystem.TraitorCollectionChange += this.ColonizedStarSystem_TraitorCollectionChange;
				this.RefreshModifierTargets();
			}
		}
	}


	/// <summary>
	/// The reference changes only when the new value differs. Assigning the same battle on every
	/// refresh therefore does not subscribe to it twice.
	/// </summary>
	public GroundBattle CurrentGroundBattle
	{
		get
		{
			return this.privateCurrentGroundBattle;
		}
		set
		{
			if (value != this.privateCurrentGroundBattle)
			{
				if (this.privateCurrentGroundBattle != null)
				{
					this.privateCurrentGroundBattle.OnGroundBattleFinished -= this.CurrentInvasion_OnGroundBattleFinished;
					this.privateCurrentGroundBattle.OnGroundBattleSpawnReportReceived -= this.CurrentInvasion_OnGroundBattleSpawnReportReceived;
					this.privateCurrentGroundBattle.OnGroundBattleBattleReportReceived -= this.CurrentInvasion_OnGroundBattleBattleReportReceived;
				}
				this.privateCurrentGroundBattle = value;
				if (this.privateCurrentGroundBattle != null)
				{
					this.privateCurrentGroundBattle.OnGroundBattleFinished += this.CurrentInvasion_OnGroundBattleFinished;
					this.privateCurrentGroundBattle.OnGroundBattleSpawnReportReceived += this.CurrentInvasion_OnGroundBattleSpawnReportReceived;
					this.privateCurrentGroundBattle.OnGroundBattleBattleReportReceived += this.CurrentInvasion_OnGroundBattleBattleReportReceived;
				}
			}
		}
	}


	/// <summary>
	/// Its composition changes lead to a garrison recollection through Hangar_CompositionChanged.
	/// </summary>
	public Hangar MainHangar
	{
		get
		{
			return this.privateMainHangar;
		}
		private set
		{
			if (this.privateMainHangar != null)
			{
				this.privateMainHangar.CompositionChanged -= this.Hangar_CompositionChanged;
			}
			this.privateMainHangar = value;
			if (this.privateMainHangar != null)
			{
				this.privateMainHangar.CompositionChanged += this.Hangar_CompositionChanged;
			}
		}
	}


	public ConstructionQueue MainConstructionQueue
	{
		get
		{
			return this.privateMainConstructionQueue;
		}
		set
		{
			if (this.privateMainConstructionQueue != null)
			{
				this.privateMainConstructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
			}
			this.privateMainConstructionQueue = value;
			if (this.privateMainConstructionQueue != null)
			{
				this.privateMainConstructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
			}
		}
	}


	public bool CulledIn { get; set; }


	/// <summary>
	/// Owning window. It supplies the current layer descriptor, the looking empire and the scaled
	/// size factors that the layout code reads.
	/// </summary>
	public StarSystemLabelsWindow Parent { get; set; }


	/// <summary>
	/// A weak reference whose Target can be null. The handler is detached from the old target and
	/// attached to the new one only when a target is present.
	/// </summary>
	private Cyrotor.WeakReference<IEndTurnService> EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
			}
		}
	}


	/// <summary>
	/// This and the next two are per-empire values cached by ShowOrHideIfVisibleByEmpire. The
	/// refresh methods read them instead of querying the node each time.
	/// </summary>
	private EntityVisibility.Layer VisibilityLayer { get; set; }


	private EntityExploration.State ExplorationState { get; set; }


	private bool PlanetsVisibility { get; set; }


	/// <summary>
	/// Reads MainColonizedStarSystem without a null test; both callers test it first. It is true
	/// for a foreign major empire when this is its main system.
	/// </summary>
	private bool ShowMajorDiplomacyButton
	{
		get
		{
			return this.MainColonizedStarSystem.Empire is MajorEmpire && this.MainColonizedStarSystem.Empire != Gui.PlayerEmpire && this.MainColonizedStarSystem.IsMainSystemOfCurrentOwner;
		}
	}


	/// <summary>
	/// Reads MainColonizedStarSystem without a null test, like the property above.
	/// </summary>
	private bool ShowMinorDiplomacyButton
	{
		get
		{
			return this.MainColonizedStarSystem.Empire is MinorEmpire;
		}
	}


	private bool CanShowPirateLairGroup
	{
		get
		{
			return this.MainColonizedStarSystem != null && this.MainColonizedStarSystem is PirateLair;
		}
	}


	/// <summary>
	/// True when, outside an encounter, some fleet portal at the node belongs to the player or to
	/// an empire sharing portals with them. SharePortals also needs the player's own CanUsePortals,
	/// while SharePortalsEvenWithoutTrait does not. It is also true when the main system has a
	/// portal that is owned or shared on the same terms, and that test applies even during an
	/// encounter.
	/// </summary>
	private bool CanShowPortal
	{
		get
		{
			Empire playerEmpire = Gui.PlayerEmpire;
			if (!this.GameNode.IsInEncounter && this.GameNode.FleetPortalEmpireIndexes.Count > 0)
			{
				for (int i = 0; i < this.GameNode.FleetPortalEmpireIndexes.Count; i++)
				{
					int portalEmpireIndex = this.GameNode.FleetPortalEmpireIndexes[i];
					if (portalEmpireIndex == playerEmpire.Index || ((DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, portalEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortals) && playerEmpire.CanUsePortals) || DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, portalEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortalsEvenWithoutTrait)))
					{
						return true;
					}
				}
			}
			return this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.HasPortal() && (playerEmpire == this.MainColonizedStarSystem.Empire || ((DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, this.MainColonizedStarSystem.Empire, DiplomaticAbilityDefinition.Names.SharePortals) && playerEmpire.CanUsePortals) || DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, this.MainColonizedStarSystem.Empire, DiplomaticAbilityDefinition.Names.SharePortalsEvenWithoutTrait)));
		}
	}


	/// <summary>
	/// Covers the case that the portal test skips. During an encounter, a fleet portal the player
	/// could otherwise use gives the blocked-portal icon instead.
	/// </summary>
	private bool CanShowBlockedFleetPortal
	{
		get
		{
			if (this.CanShowPortal)
			{
				return false;
			}
			if (!this.GameNode.IsInEncounter)
			{
				return false;
			}
			if (this.GameNode.FleetPortalEmpireIndexes.Count == 0)
			{
				return false;
			}
			Empire playerEmpire = Gui.PlayerEmpire;
			for (int i = 0; i < this.GameNode.FleetPortalEmpireIndexes.Count; i++)
			{
				int portalEmpireIndex = this.GameNode.FleetPortalEmpireIndexes[i];
				if (portalEmpireIndex == playerEmpire.Index || ((DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, portalEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortals) && playerEmpire.CanUsePortals) || DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, portalEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortalsEvenWithoutTrait)))
				{
					return true;
				}
			}
			return false;
		}
	}


	/// <summary>
	/// Call order matters. GameNode is set first because the colonized-system rebuild, the planet
	/// items and the label size all read it. pirateService is fetched before BindContextualIcons,
	/// which reads the pirate empire color. Meta modifiers are reset to their first layer so the
	/// label starts from a known layout.
	/// </summary>
	public void BindStarSystemNode(GameNode gameNode)
	{
		this.GameNode = gameNode;
		Gui.AssertNotNull(this.GameNode);
		this.RebuildColonizedStarSystemsList();
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].ResetToFirstLayer();
		}
		this.RefreshPlanetItems();
		this.RebuildLabelSize();
		this.EndTurnService = Services.GetServiceWeakRef<IEndTurnService>();
		this.pirateService = Services.GetService<IPiratesManagementService>();
		this.PirateGroup.Bind(this.GameNode);
		this.BindContextualIcons();
		// A minor empire's localized name is passed to the highlight target.
		if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire is MinorEmpire)
		{
			this.HighlightTarget.Specify(this.MainColonizedStarSystem.Empire.LocalizedName);
		}
		if (this.StarSystemNode != null && this.StarSystemNode.Roots != null)
		{
			// The rooting subscription depends on the accessibility version. UnbindStarSystemNode
			// tests the same condition, so adding and removing the handler stay paired.
			if (Application.Version.Accessibility == Application.Versions.Accessibility.Disabled || Application.Version.Accessibility == Application.Versions.Accessibility.Versus)
			{
				this.StarSystemNode.Roots.OnRootingChanged += this.OnIsDirty;
			}
		}
		// Action definitions are looked up by name on each bind. The citadel one uses TryGetValue
		// and stays null when absent, which RefreshHomeSystemLine checks before showing the
		// citadel icon.
		Cyrotor.Unity.Framework.IDatabase<EntityActionDefinition> database = Databases.GetDatabase<EntityActionDefinition>(false);
		this.honorActionSystemBonusesDefinition = (database.GetValue(StarSystemLabel.HonorActionSystemBonusesDefinitionName) as HonorActionDefinition);
		this.honorActionSystemDefenseDefinition = (database.GetValue(StarSystemLabel.HonorActionSystemDefenseDefinitionName) as HonorActionDefinition);
		EntityActionDefinition entityActionDefinition;
		if (database.TryGetValue(StarSystemLabel.JuggernautCitadelSpecializationName, out entityActionDefinition))
		{
			this.citadelJuggernautSpecializationDefinition = (entityActionDefinition as SpecializeJuggernautShipActionDefinition);
		}
	}


	/// <summary>
	/// Reverses BindStarSystemNode. MainColonizedStarSystem is cleared before GameNode, and the
	/// roots handler is removed while StarSystemNode can still be reached. The label is hidden and
	/// its Dirty flag reset at the end.
	/// </summary>
	public void UnbindStarSystemNode()
	{
		this.EndTurnService = null;
		this.pirateService = null;
		this.PirateGroup.Unbind();
		for (int i = 0; i < this.planetCircleItems.Count; i++)
		{
			this.planetCircleItems[i].Unbind();
		}
		this.planetCircleItems.Clear();
		for (int j = 0; j < this.dockedFleets.Count; j++)
		{
			this.dockedFleets[j].CompositionChanged -= this.Fleet_CompositionChanged;
			this.dockedFleets[j].AssignedHeroChanged -= this.Fleet_AssignedHeroChanged;
		}
		this.UnbindLabelTooltip(this.StarSystemNameLabel.AgeTransform.AgeTooltip);
		this.UnbindLabelTooltip(this.PopulationCountGroup.AgeTooltip);
		this.UnbindLabelTooltip(this.StarTooltip);
		this.dockedFleets.Clear();
		this.labeledGarrisons.Clear();
		this.fightingEmpires.Clear();
		this.MainColonizedStarSystem = null;
		for (int k = 0; k < this.colonizedStarSystems.Count; k++)
		{
			this.colonizedStarSystems[k].OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
			this.colonizedStarSystems[k].DescriptorCollectionChanged -= this.ColonizedStarSystem_DescriptorCollectionChanged;
			this.colonizedStarSystems[k].OnVisibilityLayerChanged -= this.ColonizedStarSystem_OnVisibilityLayerChanged;
		}
		this.colonizedStarSystems.Clear();
		this.CurrentGroundBattle = null;
		if (this.StarSystemNode != null && this.StarSystemNode.Roots != null)
		{
			if (Application.Version.Accessibility == Application.Versions.Accessibility.Disabled || Application.Version.Accessibility == Application.Versions.Accessibility.Versus)
			{
				this.StarSystemNode.Roots.OnRootingChanged -= this.OnIsDirty;
			}
		}
		this.GameNode = null;
		base.Hide();
		this.HighlightTarget.Unregister();
		this.honorActionSystemBonusesDefinition = null;
		this.honorActionSystemDefenseDefinition = null;
		this.citadelJuggernautSpecializationDefinition = null;
		base.Dirty = false;
	}


	/// <summary>
	/// Points a tooltip at the given wrapper, using it both as target and as context.
	/// </summary>
	public void BindLabelTooltip(AgeTooltip tooltip, GuiStarSystem guiStarSystem)
	{
		tooltip.Class = guiStarSystem.TooltipClass;
		tooltip.Content = guiStarSystem.TooltipContent;
		tooltip.Target = guiStarSystem;
		tooltip.Context = guiStarSystem;
	}


	/// <summary>
	/// Clears content, target and context but leaves Class as it is.
	/// </summary>
	public void UnbindLabelTooltip(AgeTooltip tooltip)
	{
		tooltip.Content = string.Empty;
		tooltip.Target = null;
		tooltip.Context = null;
	}


	/// <summary>
	/// A modifier counts as visible in a layer when its alpha target for that layer is above zero.
	/// The two lists are index-aligned, so a length mismatch is treated as having no alpha targets
	/// and returns false. Example: layers [A, B, C] with alphas [0, 1, 0.5] are visible in B and C.
	/// </summary>
	public bool IsVisibleAtCurrentLayer(LabelMetaModifier metaModifier)
	{
		if (metaModifier.TargetAlphas.Count != metaModifier.LayerDescriptorNames.Count)
		{
			Gui.LogWarning("This LabelMetaModifier doesn't target Alpha.");
			return false;
		}
		List<Cyrotor.StaticString> list = new List<Cyrotor.StaticString>();
		for (int i = 0; i < metaModifier.LayerDescriptorNames.Count; i++)
		{
			if (metaModifier.TargetAlphas[i] > 0f)
			{
				list.Add(metaModifier.LayerDescriptorNames[i]);
			}
		}
		return list.Contains(this.Parent.CurrentLayerDescriptor);
	}


	/// <summary>
	/// The name label fades in with no delay on the galaxy map layer and after a 0.15 delay on any
	/// other layer. The delay is set before each meta modifier animates to the target layer.
	/// </summary>
	public void OnLayerDescriptorChanged(Cyrotor.StaticString targetLayerDescriptor)
	{
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			if (targetLayerDescriptor == StarSystemLabel.LayerDescriptorNames.GalaxyMapLayer)
			{
				this.privateNameLabelModifierAlpha.StartDelay = 0f;
			}
			else
			{
				this.privateNameLabelModifierAlpha.StartDelay = 0.15f;
			}
			this.metaModifiers[i].AnimateToLayer(targetLayerDescriptor);
		}
	}


	/// <summary>
	/// cameraDepth is the node's distance along the camera's forward axis, and both pole offset and
	/// label height scale with its inverse. The pole takes the larger of its scaled value and
	/// RealMaximumPoleHeight. The label is centered on the node's screen point with its top
	/// labelHeight above it; Screen.height minus y converts from screen space, whose origin is
	/// bottom-left. Example: height 1080, point y 700 and labelHeight 30 give y 350.
	/// </summary>
	public void RefreshPositionAndSize(Camera camera)
	{
		Vector3 galaxyPosition = this.GameNode.GalaxyPosition;
		float cameraDepth = Vector3.Dot(camera.transform.forward, galaxyPosition - camera.transform.position);
		StarSystemLabelsWindow parent = this.Parent;
		this.StarPole.PixelOffsetBottom = Mathf.Max(parent.RealStarPoleBottomOffsetFactor / cameraDepth, parent.RealMaximumPoleHeight);
		Vector3 vector = camera.WorldToScreenPoint(galaxyPosition);
		float labelHeight = parent.RealLabelHeightFactor / cameraDepth;
		Rect position = base.AgeTransform.Position;
		position.x = vector.x - position.width * 0.5f;
		position.y = (float)Screen.height - vector.y - labelHeight;
		position.height = labelHeight;
		Rect roundedPosition = position;
		roundedPosition.x = Mathf.Round(position.x);
		roundedPosition.y = Mathf.Round(position.y);
		roundedPosition.width = Mathf.Round(position.width);
		roundedPosition.height = Mathf.Round(position.height);
		base.AgeTransform.Position = roundedPosition;
	}


	/// <summary>
	/// Caches the empire's visibility, exploration state and planet visibility. The label is shown
	/// only when the node is at least Identified and its layer is exactly Known or at least
	/// Visible; otherwise a showing or visible label is hidden. A fresh show replays the current
	/// layer so the meta modifiers start in the right place.
	/// </summary>
	public void ShowOrHideIfVisibleByEmpire(Empire lookingEmpire)
	{
		Gui.AssertNotNull(this.GameNode);
		this.VisibilityLayer = this.GameNode.Visibility[lookingEmpire];
		this.ExplorationState = this.GameNode.Exploration[lookingEmpire];
		this.PlanetsVisibility = this.StarSystemNode.PlanetsVisibility[lookingEmpire.Index];
		if (this.ExplorationState >= EntityExploration.State.Identified)
		{
			if (this.VisibilityLayer == EntityVisibility.Layer.Known || this.VisibilityLayer >= EntityVisibility.Layer.Visible)
			{
				if (base.Hiding || !base.Visible)
				{
					base.Show();
					this.OnLayerDescriptorChanged(this.Parent.CurrentLayerDescriptor);
				}
			}
			else if (base.Showing || base.Visible)
			{
				base.Hide();
			}
		}
		else if (base.Showing || base.Visible)
		{
			base.Hide();
		}
	}


	/// <summary>
	/// Rebuilds only for a bound node, and then marks the label dirty whether or not it is shown.
	/// </summary>
	public void RebuildColonizedStarSystemsListIFN()
	{
		if (this.GameNode != null)
		{
			this.RebuildColonizedStarSystemsList();
			base.Dirty = true;
		}
	}


	/// <summary>
	/// dirtyModifierTargets is set before RefreshNow so the immediate refresh recomputes the layout
	/// targets. The exploration winner is then snapped to the current layer without animating.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.dirtyModifierTargets = true;
		this.RefreshNow();
		LabelMetaModifier explorationWinnerModifier = this.ExplorationWinnerGroup.GetComponent<LabelMetaModifier>();
		explorationWinnerModifier.AnimateToLayerInstant(this.Parent.CurrentLayerDescriptor);
	}


	/// <summary>
	/// Every meta modifier returns to its first layer as the label starts hiding.
	/// </summary>
	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].ResetToFirstLayer();
		}
	}


	/// <summary>
	/// Caches components found under the label once. The base Y positions and pole offsets are
	/// copied into arrays, so later scaling in RefreshModifierTargets always starts from the
	/// authored values.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
		this.mainDepositItems = this.DepositsMainTable.GetComponentsInChildren<StarSystemLabelDepositItem>();
		this.secondaryDepositItems = this.DepositsSecondaryTable.GetComponentsInChildren<StarSystemLabelDepositItem>();
		this.privateNameLabelModifierAlpha = this.StarSystemNameLabel.GetComponent<AgeModifierAlpha>();
		this.privateMainContainerTargetPositionY = this.MainLinesContainer.GetComponent<LabelMetaModifier>().TargetPositionsY.ToArray();
		this.privatePoleTargetAnchorsTopOffset = this.StarPole.GetComponent<LabelMetaModifier>().TargetAnchorsTopOffset.ToArray();
		this.PlanetCirclesTable.StrictVisibility = true;
	}


	/// <summary>
	/// Garrison clicks are hooked only after the base start has completed.
	/// </summary>
	protected override System.Collections.IEnumerator Start()
	{
		yield return base.Start();
		this.DualGarrisonsButtons.OnClick += this.OnGarrisonClicked;
		yield break;
	}


	/// <summary>
	/// Order matters. CollectPresentFleets fills fightingEmpires and labeledGarrisons, which the
	/// name line and the garrison buttons read. The minigame rows are refreshed before
	/// RefreshHomeSystemLine, which checks their visibility. The deferred modifier and layer work
	/// runs last, after the rows are arranged, because RefreshModifierTargets reads the arranged
	/// children's positions.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		if (this.GameNode == null)
		{
			return;
		}
		this.CollectPresentFleets();
		this.RefreshPlanetsLine();
		this.RefreshHauntsLine();
		this.RefreshStarSystemNameLine();
		this.RefreshPopulationAndQueueLine();
		this.RefreshDepositsLine();
		this.RefreshRebellion();
		this.RefreshExplorationMinigame();
		this.RefreshKingOfTheHill();
		this.RefreshHomeSystemLine();
		// MainLinesContainer is treated as a table only while it arranges its children, and is
		// switched back afterwards.
		this.MainLinesContainer.IsTable = true;
		this.MainLinesContainer.StrictVisibility = true;
		this.MainLinesContainer.ArrangeChildren(false);
		this.MainLinesContainer.IsTable = false;
		this.RefreshLozengeFleetItems();
		this.RefreshDiplomacyInformation();
		this.RefreshPirateInformations();
		this.RefreshHackingInformations();
		if (this.dirtyModifierTargets)
		{
			this.RefreshModifierTargets();
			this.dirtyModifierTargets = false;
		}
		if (this.dirtyMetaModifiers)
		{
			this.OnLayerDescriptorChanged(this.Parent.CurrentLayerDescriptor);
			this.dirtyMetaModifiers = false;
		}
	}


	/// <summary>
	/// Resubscribes to every colonized system at the node and picks the main one. A known colony
	/// becomes main unless a player-owned one was already picked, so the player's own colony wins
	/// and otherwise the last foreign colony in the list does. Example: foreign A, player B,
	/// foreign C yields B; foreign A and foreign C yield C.
	/// </summary>
	private void RebuildColonizedStarSystemsList()
	{
		ColonizedStarSystem mainColonizedStarSystem = this.MainColonizedStarSystem;
		// Cleared first so the setter detaches from the previous main system. The old value is
		// kept to detect a change at the end.
		this.MainColonizedStarSystem = null;
		for (int i = 0; i < this.colonizedStarSystems.Count; i++)
		{
			this.colonizedStarSystems[i].OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
			this.colonizedStarSystems[i].DescriptorCollectionChanged -= this.ColonizedStarSystem_DescriptorCollectionChanged;
			this.colonizedStarSystems[i].OnVisibilityLayerChanged -= this.ColonizedStarSystem_OnVisibilityLayerChanged;
		}
		this.colonizedStarSystems.Clear();
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		IEnumerable<ColonizedStarSystem> values = colonizedStarSystemRepositoryService.GetValues(this.GameNode.NodePosition);
		if (values != null)
		{
			this.colonizedStarSystems.AddRange(values);
		}
		for (int j = 0; j < this.colonizedStarSystems.Count; j++)
		{
			ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystems[j];
			colonizedStarSystem.OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
			colonizedStarSystem.DescriptorCollectionChanged += this.ColonizedStarSystem_DescriptorCollectionChanged;
			colonizedStarSystem.OnVisibilityLayerChanged += this.ColonizedStarSystem_OnVisibilityLayerChanged;
			if (colonizedStarSystem.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Known)
			{
				if (this.MainColonizedStarSystem == null || this.MainColonizedStarSystem.Empire != Gui.PlayerEmpire)
				{
					if (colonizedStarSystem.State == StarSystemState.Colony)
					{
						this.MainColonizedStarSystem = colonizedStarSystem;
					}
				}
			}
		}
		// The name, population and star tooltips share one wrapper built from the node and the
		// chosen main system.
		if (this.StarSystemNode != null)
		{
			GuiStarSystem guiStarSystem = GuiStarSystem.Instantiate(this.StarSystemNode, this.MainColonizedStarSystem, false);
			this.BindLabelTooltip(this.StarSystemNameLabel.AgeTransform.AgeTooltip, guiStarSystem);
			this.BindLabelTooltip(this.PopulationCountGroup.AgeTooltip, guiStarSystem);
			this.BindLabelTooltip(this.StarTooltip, guiStarSystem);
		}
		else
		{
			this.UnbindLabelTooltip(this.StarSystemNameLabel.AgeTransform.AgeTooltip);
			this.UnbindLabelTooltip(this.PopulationCountGroup.AgeTooltip);
			this.UnbindLabelTooltip(this.StarTooltip);
		}
		// A different main system changes which elements are shown, so the meta modifiers are
		// replayed to the current layer.
		if (this.MainColonizedStarSystem != mainColonizedStarSystem)
		{
			this.OnLayerDescriptorChanged(this.Parent.CurrentLayerDescriptor);
		}
	}


	/// <summary>
	/// Measures the localized name plus the label's margins and offsets, clamps the result between
	/// the parent's minimum and maximum widths, and writes it as the target width for the
	/// informative-galaxy and constellation layers. The left offset of minus half the width keeps
	/// the label centered. Example: text 120 plus 16 of margins, clamped to 80..200, gives 136 and
	/// an offset of -68.
	/// </summary>
	private void RebuildLabelSize()
	{
		LabelMetaModifier starSystemNameModifier = this.StarSystemNameGroup.GetComponent<LabelMetaModifier>();
		float labelWidth = this.StarSystemNameLabel.Font.ComputeTextWidth(this.GameNode.LocalizedName, this.StarSystemNameLabel.UsedSize, this.StarSystemNameLabel.ForceCaps, false) + this.StarSystemNameLabel.AgeTransform.PixelMarginLeft + this.StarSystemNameLabel.AgeTransform.PixelMarginRight + this.StarSystemNameLabel.AgeTransform.PixelOffsetLeft + this.StarSystemNameLabel.AgeTransform.PixelOffsetRight;
		labelWidth = Mathf.Clamp(labelWidth, this.Parent.RealMinimumLabelWidth, this.Parent.RealMaximumLabelWidth);
		starSystemNameModifier.TargetPositionsWidth[starSystemNameModifier.LayerDescriptorNames.IndexOf(StarSystemLabel.LayerDescriptorNames.InformativeGalaxyLayer)] = labelWidth;
		starSystemNameModifier.TargetPositionsWidth[starSystemNameModifier.LayerDescriptorNames.IndexOf(StarSystemLabel.LayerDescriptorNames.ConstellationLayer)] = labelWidth;
		starSystemNameModifier.TargetAnchorsLeftOffset[starSystemNameModifier.LayerDescriptorNames.IndexOf(StarSystemLabel.LayerDescriptorNames.InformativeGalaxyLayer)] = labelWidth * -0.5f;
		starSystemNameModifier.TargetAnchorsLeftOffset[starSystemNameModifier.LayerDescriptorNames.IndexOf(StarSystemLabel.LayerDescriptorNames.ConstellationLayer)] = labelWidth * -0.5f;
		this.StarSystemNameLabel.AgeTransform.Width = labelWidth;
	}


	/// <summary>
	/// The planet circles need the node at least Identified and its planets visible. Each circle is
	/// refreshed with the current exploration state.
	/// </summary>
	private void RefreshPlanetsLine()
	{
		if (this.ExplorationState >= EntityExploration.State.Identified && this.PlanetsVisibility)
		{
			this.PlanetCirclesTable.Visible = true;
			for (int i = 0; i < this.planetCircleItems.Count; i++)
			{
				this.planetCircleItems[i].Refresh(this.ExplorationState);
			}
		}
		else
		{
			this.PlanetCirclesTable.Visible = false;
		}
	}


	/// <summary>
	/// A planet counts as haunted when it has a ghost colonized planet whose system the player
	/// knows. A new GuiPlanet wrapper is built for every planet on each refresh.
	/// </summary>
	private void RefreshHauntsLine()
	{
		this.hauntedGuiPlanets.Clear();
		if (this.StarSystemNode != null)
		{
			for (int i = 0; i < this.StarSystemNode.Planets.Count; i++)
			{
				GuiPlanet guiPlanet = new GuiPlanet(this.StarSystemNode.Planets[i]);
				if (guiPlanet.Planet.GhostColonizedPlanet != null && guiPlanet.Planet.GhostColonizedPlanet.ColonizedStarSystem.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Known)
				{
					this.hauntedGuiPlanets.Add(guiPlanet);
				}
			}
		}
		if (this.hauntedGuiPlanets.Count > 0)
		{
			this.HauntsLine.Visible = true;
			// Child prefabs are reserved for the haunted count, bound through BindHauntCircleItem,
			// then arranged.
			this.HauntCirclesTable.ReserveChildren(this.hauntedGuiPlanets.Count, this.HauntCircleItemPrefab, "HauntCirleItem");
			this.HauntCirclesTable.RefreshChildrenIList<GuiPlanet>(this.hauntedGuiPlanets, new AgeTransform.RefreshTableItem<GuiPlanet>(this.BindHauntCircleItem));
			this.HauntCirclesTable.ArrangeChildren(false);
		}
		else
		{
			this.HauntsLine.Visible = false;
		}
	}


	/// <summary>
	/// Called by the table for each planet. It binds by node and index and records the item so
	/// RefreshPlanetsLine and later unbinds can reach it.
	/// </summary>
	private void BindPlanetCircleItem(AgeTransform tableItem, Planet planet, int index)
	{
		PlanetCircleItem planetCircleItem = tableItem.GetComponent<PlanetCircleItem>();
		if (planetCircleItem != null)
		{
			planetCircleItem.Bind(planet.StarSystemNode, index);
			this.planetCircleItems.Add(planetCircleItem);
		}
	}


	/// <summary>
	/// A table child without a HauntCircleItem component is left unbound.
	/// </summary>
	private void BindHauntCircleItem(AgeTransform tableItem, GuiPlanet guiPlanet, int index)
	{
		HauntCircleItem hauntCircleItem = tableItem.GetComponent<HauntCircleItem>();
		if (hauntCircleItem != null)
		{
			hauntCircleItem.Bind(guiPlanet);
		}
	}


	/// <summary>
	/// The contextual icons are refreshed here because they sit on the name line. The
	/// management-view button is enabled only when the parent's looking empire owns the main
	/// system.
	/// </summary>
	private void RefreshStarSystemNameLine()
	{
		this.RefreshContextualIcons();
		this.RefreshEmpireColoredBar();
		this.RefreshEmpireNameLabel();
		this.RefreshSystemLevelFrame();
		this.RequestManagementViewButton.Enable = (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire == this.Parent.LookingEmpire);
	}


	/// <summary>
	/// The group is shown only for pirate lairs. When it turns visible, dirtyMetaModifiers is set
	/// so the end of Refresh animates it to the current layer.
	/// </summary>
	private void RefreshPirateInformations()
	{
		bool visible = this.PirateGroup.AgeTransform.Visible;
		this.PirateGroup.AgeTransform.Visible = this.CanShowPirateLairGroup;
		if (this.PirateGroup.AgeTransform.Visible)
		{
			GuiStarSystem guiStarSystem = GuiStarSystem.Instantiate(this.StarSystemNode, this.MainColonizedStarSystem, true);
			this.BindLabelTooltip(this.PirateGroup.AgeTransform.AgeTooltip, guiStarSystem);
			this.RefreshPirateFleetTimerLabel();
		}
		this.PirateGroup.Refresh();
		if (!visible && this.CanShowPirateLairGroup)
		{
			this.dirtyMetaModifiers = true;
		}
	}


	/// <summary>
	/// Shows the beacon button only when the player has a hacking beacon here and the node has no
	/// main system whose planets the player can see. In that other case RefreshHomeSystemLine shows
	/// the latent beacon icon instead. The beacon's empire must also have a home system. Any change
	/// in the button's visibility sets both dirty flags so layout offsets and layer animations
	/// follow.
	/// </summary>
	private void RefreshHackingInformations()
	{
		bool wasButtonVisible = false;
		if (this.hackingBeaconButton != null)
		{
			wasButtonVisible = this.hackingBeaconButton.AgeTransform.Visible;
			this.hackingBeaconButton.AgeTransform.Visible = false;
		}
		HackingBeacon hackingBeacon = this.GameNode.GetHackingBeacon(Gui.PlayerEmpire);
		if ((this.MainColonizedStarSystem != null && this.VisibilityLayer >= EntityVisibility.Layer.Known && this.PlanetsVisibility) || hackingBeacon == null)
		{
			if (wasButtonVisible)
			{
				this.dirtyModifierTargets = true;
				this.dirtyMetaModifiers = true;
			}
			return;
		}
		DepartmentOfTheInterior interiorDepartment = hackingBeacon.Empire.GetAgency<DepartmentOfTheInterior>();
		if (interiorDepartment == null || interiorDepartment.HomeSystem == null)
		{
			if (wasButtonVisible)
			{
				this.dirtyModifierTargets = true;
				this.dirtyMetaModifiers = true;
			}
			return;
		}
		GuiHackingBeacon guiHackingBeacon = new GuiHackingBeacon(hackingBeacon);
		if (this.hackingBeaconButton == null)
		{
			// Created once. The meta-modifier array is collected again because the new button
			// carries its own LabelMetaModifier.
			this.hackingBeaconButton = this.BottomButtonsGroup.InstantiateChild<StarSystemLabelHackingBeaconButton>(this.HackingBeaconButtonPrefab, "HackingBeaconButton");
			this.hackingBeaconButton.AgeTransform.Visible = false;
			this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
		}
		this.hackingBeaconButton.AgeTransform.Visible = true;
		this.hackingBeaconButton.Refresh(guiHackingBeacon);
		if (!wasButtonVisible)
		{
			this.dirtyModifierTargets = true;
			this.dirtyMetaModifiers = true;
		}
	}


	private void RefreshPirateFleetTimerLabel()
	{
		if (this.CanShowPirateLairGroup)
		{
			this.PirateGroup.RefreshTimerLabel();
		}
	}


	/// <summary>
	/// One bar per known colonized system that is neither lost nor a ghost, with the player's own
	/// color moved to the front. A neutral bar is appended when there is at most one color and no
	/// main system, and an unidentified node shows one unknown-color bar. Example: a single known
	/// foreign system that did not become main gives its color plus neutral. Surplus bars are made
	/// transparent rather than removed.
	/// </summary>
	private void RefreshEmpireColoredBar()
	{
		this.EmpireColoredBarsTable.Visible = true;
		List<UnityEngine.Color> list = new List<UnityEngine.Color>();
		if (this.ExplorationState >= EntityExploration.State.Identified)
		{
			for (int i = 0; i < this.colonizedStarSystems.Count; i++)
			{
				ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystems[i];
				if (colonizedStarSystem.State != StarSystemState.Lost && colonizedStarSystem.State != StarSystemState.Ghost)
				{
					if (colonizedStarSystem.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Known)
					{
						if (colonizedStarSystem.Empire == Gui.PlayerEmpire)
						{
							list.Insert(0, colonizedStarSystem.Empire.Color);
						}
						else
						{
							list.Add(colonizedStarSystem.Empire.Color);
						}
					}
				}
			}
			if (list.Count <= 1 && this.MainColonizedStarSystem == null)
			{
				list.Add(Gui.GetColor("StarSystemEmpireNeutral", false));
			}
		}
		else
		{
			list.Add(Gui.GetColor("StarSystemEmpireUnknown", false));
		}
		this.EmpireColoredBarsTable.ReserveChildren(list.Count, this.EmpireColoredBarPrefab, "EmpireColoredBar");
		for (int j = 0; j < list.Count; j++)
		{
			this.EmpireColoredBarsTable.Children[j].Alpha = 1f;
			AgePrimitiveImage agePrimitiveImage = this.EmpireColoredBarsTable.Children[j].GetComponent<AgePrimitiveImage>();
			if (agePrimitiveImage != null)
			{
				agePrimitiveImage.TintColor = list[j];
			}
		}
		for (int k = list.Count; k < this.EmpireColoredBarsTable.Children.Count; k++)
		{
			this.EmpireColoredBarsTable.Children[k].Alpha = 0f;
			this.EmpireColoredBarsTable.DirtyPosition = true;
		}
	}


	/// <summary>
	/// The text depends on hover state. While the conversion button is hovered it shows conversion
	/// progress. While the pirate-mark button or its hover area is hovered it shows the cancel cost
	/// rounded up with the currency tag, colored with a tag when the mark cannot be cancelled; 12.3
	/// shows as 13. Otherwise it shows the node name, and unidentified nodes show ???.
	/// </summary>
	private void RefreshEmpireNameLabel()
	{
		if (this.ExplorationState >= EntityExploration.State.Identified)
		{
			if (this.PacificConversionButton.Hovered && this.MainColonizedStarSystem != null && this.PlanetsVisibility && this.MainColonizedStarSystem.IsBeingConverted)
			{
				float influenceConversionProgress = this.MainColonizedStarSystem.GetInfluenceConversionProgress(this.MainColonizedStarSystem.SystemWhichInfluences.Empire);
				this.StarSystemNameLabel.Text = influenceConversionProgress.ToString(0, true, false);
			}
			else if ((this.PirateMarkBuyoutButton.Hovered || this.PirateMarkBuyoutHoverArea.Hovered) && this.StarSystemNode.ActivePirateMark != null && this.PlanetsVisibility)
			{
				float cancelCost;
				bool canCancelMark = this.StarSystemNode.ActivePirateMark.CanEmpireCancelMark(Gui.PlayerEmpire, out cancelCost, null);
				string text = Gui.FormatAmount(Mathf.Ceil(cancelCost), true, false, false);
				if (!canCancelMark)
				{
					text = "#E73C3C#" + text + "#REVERT#";
				}
				this.StarSystemNameLabel.Text = text + "[dustColored]";
			}
			else
			{
				this.StarSystemNameLabel.Text = this.GameNode.LocalizedName;
			}
		}
		else
		{
			this.StarSystemNameLabel.Text = "???";
		}
		this.StarSystemNameLabel.AgeTransform.CenterOnParentHorizontally();
		this.StarSystemNameLabel.AgeTransform.CenterOnParentVertically();
	}


	/// <summary>
	/// Sets the name background and level frame from the same hover states as
	/// RefreshEmpireNameLabel. For a visible main system with no hover, the owner supplies the
	/// tint, and the extended GUI element named after the system level supplies the alpha and frame
	/// image. Special nodes under influence take the influencer's color. All other cases fall
	/// through to the neutral color with the level-0 alpha.
	/// </summary>
	private void RefreshSystemLevelFrame()
	{
		if (this.ExplorationState >= EntityExploration.State.Identified)
		{
			if (this.MainColonizedStarSystem != null && this.PlanetsVisibility)
			{
				if (this.PacificConversionButton.Hovered && this.MainColonizedStarSystem.IsBeingConverted)
				{
					this.StarSystemNameLevelFrame.Visible = false;
					this.StarSystemNameBackground.TintColor = Gui.GetColor(StarSystemLabel.StarSystemNameBackgroundNeutralColorName, false);
					float influenceConversionProgress = this.MainColonizedStarSystem.GetInfluenceConversionProgress(this.MainColonizedStarSystem.SystemWhichInfluences.Empire);
					// PercentRight is progress times 100, so a progress of 0.4 sets 40. Zero
					// progress hides the gauge.
					this.PacificConversionGauge.Visible = (influenceConversionProgress > 0f);
					this.PacificConversionGauge.TintColor = this.MainColonizedStarSystem.SystemWhichInfluences.Empire.Color;
					this.PacificConversionGauge.AgeTransform.PercentRight = influenceConversionProgress * 100f;
				}
				else
				{
					if ((this.PirateMarkBuyoutButton.Hovered || this.PirateMarkBuyoutHoverArea.Hovered) && this.StarSystemNode.ActivePirateMark != null)
					{
						this.StarSystemNameLevelFrame.Visible = false;
						this.StarSystemNameBackground.TintColor = this.pirateService.PirateEmpire.Color;
						return;
					}
					this.PacificConversionGauge.Visible = false;
					this.StarSystemNameBackground.TintColor = this.MainColonizedStarSystem.Empire.Color;
					this.StarSystemNameLevelFrame.TintColor = this.MainColonizedStarSystem.Empire.Color;
					// The key is the type name followed by SystemLevel and the level; for a
					// level-2 system it ends in SystemLevel2. A missing element is logged.
					Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement((Cyrotor.StaticString)(base.GetType().ToString() + "SystemLevel" + this.MainColonizedStarSystem.Level));
					if (extendedGuiElement != null)
					{
						this.StarSystemNameBackground.AgeTransform.Alpha = extendedGuiElement.Color.a;
						if (!string.IsNullOrEmpty(extendedGuiElement.Icons[Gui.ImageSize.Small]))
						{
							this.StarSystemNameLevelFrame.Visible = true;
							this.StarSystemNameLevelFrame.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small);
							return;
						}
						this.StarSystemNameLevelFrame.Visible = false;
						this.StarSystemNameLevelFrame.Image = null;
						return;
					}
					else
					{
						Gui.LogError("Missing Gui Element for : " + base.GetType().ToString() + "SystemLevel" + this.MainColonizedStarSystem.Level);
					}
				}
				return;
			}
			if (this.GameNode is SpecialNode && this.GameNode.SystemWhichInfluences != null)
			{
				this.StarSystemNameBackground.TintColor = this.GameNode.SystemWhichInfluences.Empire.Color;
				this.StarSystemNameBackground.AgeTransform.Alpha = Gui.GetColor((Cyrotor.StaticString)(base.GetType().ToString() + "SystemLevel0"), false).a;
				this.StarSystemNameLevelFrame.Visible = false;
				this.StarSystemNameLevelFrame.Image = null;
				this.PacificConversionGauge.Visible = false;
				return;
			}
		}
		this.StarSystemNameBackground.TintColor = Gui.GetColor(StarSystemLabel.StarSystemNameBackgroundNeutralColorName, false);
		this.StarSystemNameBackground.AgeTransform.Alpha = Gui.GetColor((Cyrotor.StaticString)(base.GetType().ToString() + "SystemLevel0"), false).a;
		this.StarSystemNameLevelFrame.Visible = false;
		this.StarSystemNameLevelFrame.Image = null;
		this.PacificConversionGauge.Visible = false;
	}


	/// <summary>
	/// Hidden unless the node is at least Known, its planets are visible and a main system exists
	/// that is not a pirate lair. Systems exploited by a mothership show the mothership's
	/// population instead of the system's.
	/// </summary>
	private void RefreshPopulationAndQueueLine()
	{
		if (this.VisibilityLayer >= EntityVisibility.Layer.Known && this.PlanetsVisibility && this.MainColonizedStarSystem != null && !(this.MainColonizedStarSystem is PirateLair))
		{
			this.PopulationAndQueueLine.Visible = true;
			if (this.MainColonizedStarSystem is ExploitedStarSystem)
			{
				this.PopulationCountLabel.Text = (this.MainColonizedStarSystem as ExploitedStarSystem).Mothership.PopulationCount.ToString();
			}
			else
			{
				this.PopulationCountLabel.Text = this.MainColonizedStarSystem.PopulationCount.ToString();
			}
			// Centers the count in its group, shifted right by 6 scaled pixels. Example: group
			// width 40, label width 10 and upscale 1 give 6 + 20 - 5 = 21.
			this.PopulationCountLabel.AgeTransform.X = 6f * AgeUtils.CurrentUpscaleFactor() + this.PopulationCountGroup.Width * 0.5f - this.PopulationCountLabel.AgeTransform.Width * 0.5f;
			this.PopulationCountLabel.AgeTransform.Y = this.PopulationCountGroup.Height * 0.5f - this.PopulationCountLabel.AgeTransform.Height * 0.5f;
			int traitorsCount = this.MainColonizedStarSystem.GetTraitorsCount(Gui.PlayerEmpire);
			this.TraitorCountGroup.Visible = (traitorsCount > 0);
			if (this.TraitorCountGroup.Visible)
			{
				this.TraitorCountLabel.Text = traitorsCount.ToString();
				this.TraitorCountLabel.AgeTransform.X = 6f * AgeUtils.CurrentUpscaleFactor() + this.TraitorCountGroup.Width * 0.5f - this.TraitorCountLabel.AgeTransform.Width * 0.5f;
				this.TraitorCountLabel.AgeTransform.Y = this.TraitorCountGroup.Height * 0.5f - this.TraitorCountLabel.AgeTransform.Height * 0.5f;
			}
			// The queue is shown only when the looking empire owns the system, and only the head
			// of the queue, taken with Peek, is displayed.
			if (this.MainColonizedStarSystem.Empire == this.Parent.LookingEmpire && this.MainConstructionQueue != null)
			{
				this.QueuedConstructionGroup.Visible = true;
				Construction construction = this.MainConstructionQueue.Peek();
				if (construction != null)
				{
					this.NoConstructionCross.Visible = false;
					this.SubConstructionGroup.Visible = true;
					IGuiConstructible iguiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(construction.ConstructibleElement);
					iguiConstructible.Construction = construction;
					this.ConstructionImage.Image = iguiConstructible.GetImage(Gui.ImageSize.Small);
					this.QueuedConstructionGroup.AgeTooltip.Class = iguiConstructible.TooltipClass;
					this.QueuedConstructionGroup.AgeTooltip.Target = iguiConstructible;
					this.QueuedConstructionGroup.AgeTooltip.Anchor = null;
					this.QueuedConstructionGroup.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.Target;
					// A construction that targets a colonized planet uses that planet as the
					// tooltip context. Anything else uses the raw construction context.
					CustomSerializableConstructionContext customSerializableConstructionContext = construction.ConstructionContext as CustomSerializableConstructionContext;
					if (customSerializableConstructionContext != null && customSerializableConstructionContext.Target is ColonizedPlanet)
					{
						this.QueuedConstructionGroup.AgeTooltip.Context = customSerializableConstructionContext.Target;
					}
					else
					{
						this.QueuedConstructionGroup.AgeTooltip.Context = construction.ConstructionContext;
					}
					int worstNumberOfTurn;
					float worstStock;
					float worstCost;
					bool checkPrerequisites;
					List<IStock> list = new List<IStock>();
					// Only the worst turn count among the required stocks is displayed.
					DepartmentOfTheTreasury.GetRemainingTurns(this.MainColonizedStarSystem.Empire, construction.ConstructionContext, construction.ConstructibleElement, construction.ConstructibleElement, construction, list, out worstNumberOfTurn, out worstStock, out worstCost, out checkPrerequisites, ConstructionFlags.PrerequisiteAsArray);
					this.ConstructionTurnsLabel.Text = ConstructionLine.FormatNumberOfTurns(worstNumberOfTurn);
					// The turns label is centered in the space to the right of the image. Example:
					// image 20, sub-group 60 and label 10 give 20 + 20 - 5 = 35.
					this.ConstructionTurnsLabel.AgeTransform.X = this.ConstructionImage.AgeTransform.Width + (this.SubConstructionGroup.Width - this.ConstructionImage.AgeTransform.Width) * 0.5f - this.ConstructionTurnsLabel.AgeTransform.Width * 0.5f;
					this.ConstructionTurnsLabel.AgeTransform.Y = this.QueuedConstructionGroup.Height * 0.5f - this.ConstructionTurnsLabel.AgeTransform.Height * 0.5f;
				}
				else
				{
					this.NoConstructionCross.Visible = true;
					this.SubConstructionGroup.Visible = false;
					this.QueuedConstructionGroup.AgeTooltip.Content = "%StarSystemLabelNoConstructionDescription";
					this.QueuedConstructionGroup.AgeTooltip.Class = string.Empty;
					this.QueuedConstructionGroup.AgeTooltip.Anchor = this.QueuedConstructionGroup;
					this.QueuedConstructionGroup.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.Bottom;
				}
			}
			else
			{
				this.QueuedConstructionGroup.Visible = false;
			}
			this.MinorRelationPraiseGroup.Visible = false;
			this.MinorRelationQuestStartedGroup.Visible = false;
			// For minor empires, praise is read from the minor empire's active temporary effects
			// once the relation is no longer Unknown, with the icon animating when one turn or
			// less remains. The quest marker appears when any in-progress minor-faction quest has
			// this minor empire's GUID as its context.
			if (this.MainColonizedStarSystem.Empire is MinorEmpire)
			{
				DepartmentOfForeignAffairs departmentOfForeignAffairs = this.MainColonizedStarSystem.Empire.GetAgency<DepartmentOfForeignAffairs>();
				MinorDiplomaticRelation minorDiplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(Gui.PlayerEmpire as MajorEmpire) as MinorDiplomaticRelation;
				if (minorDiplomaticRelation != null && minorDiplomaticRelation.State.Name != DiplomaticRelationState.Names.Minor.Unknown)
				{
					DepartmentOfDevelopment departmentOfDevelopment = this.MainColonizedStarSystem.Empire.GetAgency<DepartmentOfDevelopment>();
					for (int i = 0; i < departmentOfDevelopment.ActiveTemporaryEffects.Count; i++)
					{
						TemporaryEffect temporaryEffect = departmentOfDevelopment.ActiveTemporaryEffects[i];
						if (temporaryEffect.Definition.Name == MinorFactionDiplomacyModalWindow.MinorRelationWithMajorPraise)
						{
							this.MinorRelationPraiseGroup.Visible = true;
							this.MinorRelationPraiseGroup.AgeTooltip.Content = Gui.Localize(Gui.GetDescription(temporaryEffect.Definition.Name), new object[]
							{
								temporaryEffect.RemainingTurns
							});
							if (temporaryEffect.RemainingTurns <= 1)
							{
								if (!this.MinorRelationPraiseIcon.ModifiersRunning)
								{
									this.MinorRelationPraiseIcon.StartAllModifiers(true, false);
								}
							}
							else
							{
								this.MinorRelationPraiseIcon.ResetAllModifiers(true, false, true);
							}
						}
					}
				}
				if (this.Parent.PlayerDepartmentOfInternalAffairs != null)
				{
					ReadOnlyCollection<Quest> quests = this.Parent.PlayerDepartmentOfInternalAffairs.QuestJournal.Read(QuestState.InProgress);
					for (int j = 0; j < quests.Count; j++)
					{
						Quest quest = quests[j];
						GameEntityGUID contextGUID = quest.ContextGUID;
						if (quest.QuestDefinition.Category == QuestDefinition.CategoryMinorFaction && contextGUID == this.MainColonizedStarSystem.Empire.GUID)
						{
							this.MinorRelationQuestStartedGroup.Visible = true;
							break;
						}
					}
				}
			}
			this.PopulationAndQueueContainer.StrictVisibility = true;
			this.PopulationAndQueueContainer.ArrangeChildren(false);
			this.PopulationAndQueueContainer.CenterOnParentHorizontally();
		}
		else
		{
			this.PopulationAndQueueLine.Visible = false;
		}
	}


	/// <summary>
	/// The rebellion status is shown and refreshed only for the player's own main system.
	/// </summary>
	private void RefreshRebellion()
	{
		bool isPlayerSystem = this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire.Index == Gui.PlayerEmpire.Index;
		this.RebellionGroup.RebellionStatusGroup.Visible = isPlayerSystem;
		if (isPlayerSystem)
		{
			this.RebellionGroup.Refresh(this.MainColonizedStarSystem);
		}
	}


	/// <summary>
	/// Uses the first exploration objective on the node. The winner child is instantiated on first
	/// use and the meta modifiers are collected again. dirtyModifierTargets is set every time the
	/// row shows, because RefreshModifierTargets places this row relative to the others.
	/// </summary>
	private void RefreshExplorationMinigame()
	{
		if (this.ExplorationWinnerGroup == null)
		{
			return;
		}
		if (!this.GameNode.ContainsMinigameObjectiveType<ExplorationMinigameObjective>())
		{
			this.ExplorationWinnerGroup.Visible = false;
			return;
		}
		ExplorationMinigameObjective minigameObjective = null;
		ReadOnlyCollection<MinigameObjective> relatedMinigameObjectives = this.GameNode.RelatedMinigameObjectives;
		for (int i = 0; i < relatedMinigameObjectives.Count; i++)
		{
			minigameObjective = (relatedMinigameObjectives[i] as ExplorationMinigameObjective);
			if (minigameObjective != null)
			{
				break;
			}
		}
		StarSystemLabelExplorationWinner starSystemLabelExplorationWinner = null;
		if (this.ExplorationWinnerGroup.Children.Count == 0)
		{
			starSystemLabelExplorationWinner = this.ExplorationWinnerGroup.InstantiateChild<StarSystemLabelExplorationWinner>(this.ExplorationWinnerPrefab, "Child");
			this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
		}
		else
		{
			starSystemLabelExplorationWinner = this.ExplorationWinnerGroup.Children[0].GetComponent<StarSystemLabelExplorationWinner>();
		}
		starSystemLabelExplorationWinner.Refresh(minigameObjective);
		this.ExplorationWinnerGroup.Visible = true;
		this.dirtyModifierTargets = true;
	}


	/// <summary>
	/// Builds one score line per team of each king-of-the-hill objective at this node; two
	/// objectives with three teams each give six lines. Showing the table flags the modifier
	/// targets for recomputation.
	/// </summary>
	private void RefreshKingOfTheHill()
	{
		if (!this.GameNode.ContainsMinigameObjectiveType<KingOfTheHillMinigameObjective>())
		{
			this.KingOfTheHillTable.Visible = false;
			return;
		}
		this.KingOfTheHillTable.Visible = true;
		this.dirtyModifierTargets = true;
		List<KeyValuePair<KingOfTheHillMinigameObjective, Cyrotor.StaticString>> list = new List<KeyValuePair<KingOfTheHillMinigameObjective, Cyrotor.StaticString>>();
		for (int i = 0; i < this.GameNode.RelatedMinigameObjectives.Count; i++)
		{
			KingOfTheHillMinigameObjective kingOfTheHillMinigameObjective = this.GameNode.RelatedMinigameObjectives[i] as KingOfTheHillMinigameObjective;
			if (kingOfTheHillMinigameObjective != null)
			{
				foreach (KeyValuePair<Cyrotor.StaticString, float> keyValuePair in kingOfTheHillMinigameObjective.ScoreByTeam)
				{
					list.Add(new KeyValuePair<KingOfTheHillMinigameObjective, Cyrotor.StaticString>(kingOfTheHillMinigameObjective, keyValuePair.Key));
				}
			}
		}
		this.KingOfTheHillTable.ReserveChildren(list.Count, this.KingOfTheHillScoreLinePrefab, "KingOfTheHillScoreLine");
		this.KingOfTheHillTable.RefreshChildrenIList<KeyValuePair<KingOfTheHillMinigameObjective, Cyrotor.StaticString>>(list, new AgeTransform.RefreshTableItem<KeyValuePair<KingOfTheHillMinigameObjective, Cyrotor.StaticString>>(this.RefreshKingOfTheHillScoreLine));
		this.KingOfTheHillTable.ArrangeChildren(false);
	}


	/// <summary>
	/// Each line receives its objective and team name from the pair.
	/// </summary>
	private void RefreshKingOfTheHillScoreLine(AgeTransform tableItem, KeyValuePair<KingOfTheHillMinigameObjective, Cyrotor.StaticString> kvp, int index)
	{
		KingOfTheHillScoreLine kingOfTheHillScoreLine = tableItem.GetComponent<KingOfTheHillScoreLine>();
		if (kingOfTheHillScoreLine != null)
		{
			kingOfTheHillScoreLine.Refresh(kvp.Key, kvp.Value);
		}
	}


	/// <summary>
	/// Deduplicates deposits across all planets by definition name, keeping the first one seen. It
	/// then fills the main row and spills the rest into the secondary row. Every slot is unbound
	/// first, so entries from a previous state disappear. Example: 4 main slots, 3 secondary slots
	/// and 9 distinct deposits bind 4, then min(3, 5) = 3, and the last two are not shown.
	/// </summary>
	private void RefreshDepositsLine()
	{
		if (this.StarSystemNode != null && this.VisibilityLayer >= EntityVisibility.Layer.Known && this.PlanetsVisibility)
		{
			List<ResourceDeposit> distinctDeposits = new List<ResourceDeposit>();
			for (int i = 0; i < this.StarSystemNode.Planets.Count; i++)
			{
				Planet planet = this.StarSystemNode.Planets[i];
				for (int j = 0; j < planet.ResourceDeposits.Count; j++)
				{
					if (!distinctDeposits.Any((ResourceDeposit match) => match.Definition.Name == planet.ResourceDeposits[j].Definition.Name))
					{
						distinctDeposits.Add(planet.ResourceDeposits[j]);
					}
				}
			}
			for (int k = 0; k < this.mainDepositItems.Length; k++)
			{
				this.mainDepositItems[k].Unbind();
			}
			for (int l = 0; l < this.secondaryDepositItems.Length; l++)
			{
				this.secondaryDepositItems[l].Unbind();
			}
			this.DepositsMainLine.Visible = false;
			this.DepositsSecondaryLine.Visible = false;
			if (distinctDeposits.Count > 0)
			{
				this.DepositsMainLine.Visible = true;
				int mainItemCount = Mathf.Min(this.mainDepositItems.Length, distinctDeposits.Count);
				for (int m = 0; m < mainItemCount; m++)
				{
					GuiResourceDepositGroup mainDepositGroup;
					// The owner empire is passed when a main system exists, and null otherwise.
					if (this.MainColonizedStarSystem != null)
					{
						mainDepositGroup = new GuiResourceDepositGroup(this.StarSystemNode, distinctDeposits[m].Definition, this.MainColonizedStarSystem.Empire);
					}
					else
					{
						mainDepositGroup = new GuiResourceDepositGroup(this.StarSystemNode, distinctDeposits[m].Definition, null);
					}
					this.mainDepositItems[m].Bind(this.StarSystemNode, mainDepositGroup);
				}
				this.DepositsMainTable.StrictVisibility = true;
				this.DepositsMainTable.ArrangeChildren(false);
				this.DepositsMainTable.CenterOnParentHorizontally();
			}
			if (distinctDeposits.Count > this.mainDepositItems.Length)
			{
				this.DepositsSecondaryLine.Visible = true;
				int secondaryItemCount = Mathf.Min(this.secondaryDepositItems.Length, distinctDeposits.Count - this.mainDepositItems.Length);
				for (int n = 0; n < secondaryItemCount; n++)
				{
					GuiResourceDepositGroup secondaryDepositGroup;
					if (this.MainColonizedStarSystem != null)
					{
						secondaryDepositGroup = new GuiResourceDepositGroup(this.StarSystemNode, distinctDeposits[this.mainDepositItems.Length + n].Definition, this.MainColonizedStarSystem.Empire);
					}
					else
					{
						secondaryDepositGroup = new GuiResourceDepositGroup(this.StarSystemNode, distinctDeposits[this.mainDepositItems.Length + n].Definition, null);
					}
					this.secondaryDepositItems[n].Bind(this.StarSystemNode, secondaryDepositGroup);
				}
				this.DepositsSecondaryTable.StrictVisibility = true;
				this.DepositsSecondaryTable.ArrangeChildren(false);
				this.DepositsSecondaryTable.CenterOnParentHorizontally();
			}
		}
		else
		{
			this.DepositsMainLine.Visible = false;
			this.DepositsSecondaryLine.Visible = false;
		}
	}


	/// <summary>
	/// Hides every icon first, then shows each one that applies again. The line becomes visible as
	/// soon as any icon does, and it is arranged and centered only then. Icons that depend on the
	/// star-system node come first, then those that need a main system.
	/// </summary>
	private void RefreshHomeSystemLine()
	{
		this.HomeAndTradingLine.Visible = false;
		this.HomeSystemIconGroup.Visible = false;
		this.AcademyIconGroup.Visible = false;
		this.MarketplaceIconGroup.Visible = false;
		this.TradingCompanyIconGroup.Visible = false;
		this.DecayingSystemGroup.Visible = false;
		this.HonorActionSystemBonusesIconGroup.Visible = false;
		this.HonorActionSystemDefenseIconGroup.Visible = false;
		this.GoldenAgeIconGroup.Visible = false;
		this.JuggernautCitadelIconGroup.Visible = false;
		this.MetaplotBattleRulesGroup.Visible = false;
		this.LatentHackingBeaconIcon.Visible = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Known && this.PlanetsVisibility)
		{
			if (this.StarSystemNode != null)
			{
				if (this.StarSystemNode.IsMajorHomeSystem)
				{
					this.HomeAndTradingLine.Visible = true;
					this.HomeSystemIconGroup.Visible = true;
					if (this.MainColonizedStarSystem != null)
					{
						this.HomeSystemIcon.TintColor = this.MainColonizedStarSystem.Empire.Color;
					}
					else
					{
						this.HomeSystemIcon.TintColor = Color.white;
					}
					// The home icon has three states: a destroyed home; the player's own home held
					// by someone else while the player has ghost systems, animated in the player's
					// color; and an ordinary home.
					if (this.StarSystemNode.IsDestroyed)
					{
						this.HomeSystemIconGroup.AgeTooltip.Content = Gui.GetLocalizedDescription("DestroyedHomeStarSystem");
						this.HomeSystemIcon.Image = Gui.GetTexture("DestroyedHomeStarSystem", Gui.ImageSize.Small);
						this.HomeSystemIcon.AgeTransform.ResetAllModifiers(false, false, true);
						IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
						if (service != null && service.IsShared(DownloadableContent16.ReadOnlyName))
						{
							this.HomeSystemIconGroup.AgeTooltip.Content += "\n" + Gui.Localize("%StarSystemLabelDestroyedHomeStarSystemHint");
						}
					}
					else if (Gui.PlayerEmpire.HasGhostSystems && this.StarSystemNode.HomeSystemEmpireIndex == Gui.PlayerEmpire.Index && (this.MainColonizedStarSystem == null || this.MainColonizedStarSystem.Empire != Gui.PlayerEmpire))
					{
						this.HomeSystemIconGroup.AgeTooltip.Content = Gui.GetLocalizedDescription("HomeStarSystemToRetake");
						this.HomeSystemIcon.Image = Gui.GetTexture("DestroyedHomeStarSystem", Gui.ImageSize.Small);
						this.HomeSystemIcon.TintColor = Gui.PlayerEmpire.Color;
						this.HomeSystemIcon.AgeTransform.StartAllModifiers(true, false);
					}
					else
					{
						this.HomeSystemIconGroup.AgeTooltip.Content = Gui.GetDescription("HomeStarSystem");
						this.HomeSystemIcon.Image = Gui.GetTexture("HomeStarSystem", Gui.ImageSize.Small);
						this.HomeSystemIcon.AgeTransform.ResetAllModifiers(false, false, true);
					}
				}
				if (this.StarSystemNode.SimulationObject.Tags.Contains("UniqueStarSystemAcademy"))
				{
					this.HomeAndTradingLine.Visible = true;
					this.AcademyIconGroup.Visible = true;
					if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire is MajorEmpire)
					{
						this.AcademyIcon.TintColor = this.MainColonizedStarSystem.Empire.Color;
					}
					else
					{
						this.AcademyIcon.TintColor = Color.white;
					}
				}
				IEternalImprovementManagementService eternalImprovementService = Services.GetService<IEternalImprovementManagementService>();
				if (eternalImprovementService.IsMarketplaceBuiltOnSystem(this.StarSystemNode))
				{
					this.HomeAndTradingLine.Visible = true;
					this.MarketplaceIconGroup.Visible = true;
					if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire is MajorEmpire)
					{
						this.MarketplaceIcon.TintColor = this.MainColonizedStarSystem.Empire.Color;
					}
					else
					{
						this.MarketplaceIcon.TintColor = Color.white;
					}
				}
				if (this.StarSystemNode.DecayingSystem != null)
				{
					this.HomeAndTradingLine.Visible = true;
					this.DecayingSystemGroup.Visible = true;
					ColonizedStarSystem decayingSystem = this.StarSystemNode.DecayingSystem;
					int turnsUntilDecayIsOver = decayingSystem.TurnsUntilDecayIsOver;
					int populationCount = decayingSystem.PopulationCount;
					int destructibleImprovementsCount = decayingSystem.GetDestructibleImprovementsCount();
					bool hasCitadel = decayingSystem.Citadel != null;
					Empire empireWhoCausedDecay = decayingSystem.EmpireWhoCausedDecay;
					Empire displayedEmpireWhoCausedDecay = decayingSystem.DisplayedEmpireWhoCausedDecay;
					// Decay text order: a displayed culprit that differs from the real one uses
					// the pirates text, then mothership empires, pirate empires and root-capable
					// empires are tested, and a base text covers the rest. A citadel adds one more
					// line.
					if (empireWhoCausedDecay != null && displayedEmpireWhoCausedDecay != null && empireWhoCausedDecay != displayedEmpireWhoCausedDecay)
					{
						this.DecayingSystemGroup.AgeTooltip.Content = Gui.Localize("%StarSystemLabelDecayingSystemPiratesDescription", new object[]
						{
							turnsUntilDecayIsOver,
							populationCount,
							destructibleImprovementsCount
						});
					}
					else if (empireWhoCausedDecay != null && empireWhoCausedDecay.HasMotherships)
					{
						string leaderName = Gui.GuiWrapperProviderService.GetGuiEmpire(empireWhoCausedDecay).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
						this.DecayingSystemGroup.AgeTooltip.Content = Gui.Localize("%StarSystemLabelDecayingSystemVampirilisDescription", new object[]
						{
							leaderName,
							turnsUntilDecayIsOver,
							populationCount,
							destructibleImprovementsCount
						});
					}
					else if (empireWhoCausedDecay != null && empireWhoCausedDecay is PirateEmpire)
					{
						this.DecayingSystemGroup.AgeTooltip.Content = Gui.Localize("%StarSystemLabelDecayingSystemPiratesDescription", new object[]
						{
							turnsUntilDecayIsOver,
							populationCount,
							destructibleImprovementsCount
						});
					}
					else if (empireWhoCausedDecay != null && empireWhoCausedDecay.CanRootSystems)
					{
						string leaderName2 = Gui.GuiWrapperProviderService.GetGuiEmpire(empireWhoCausedDecay).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
						this.DecayingSystemGroup.AgeTooltip.Content = Gui.Localize("%StarSystemLabelDecayingSystemUnfallenDescription", new object[]
						{
							leaderName2,
							turnsUntilDecayIsOver,
							populationCount,
							destructibleImprovementsCount
						});
					}
					else
					{
						this.DecayingSystemGroup.AgeTooltip.Content = Gui.Localize("%StarSystemLabelDecayingSystemBaseDescription", new object[]
						{
							turnsUntilDecayIsOver,
							populationCount,
							destructibleImprovementsCount
						});
					}
					if (hasCitadel)
					{
						AgeTooltip decayingSystemTooltip = this.DecayingSystemGroup.AgeTooltip;
						decayingSystemTooltip.Content = decayingSystemTooltip.Content + "\n" + Gui.Localize("%StarSystemLabelDecayingSystemCitadelDescription");
					}
				}
				if (this.ExplorationWinnerGroup.Visible || this.KingOfTheHillTable.Visible)
				{
					this.MetaplotBattleRulesGroup.Visible = true;
					this.HomeAndTradingLine.Visible = true;
				}
			}
			if (this.MainColonizedStarSystem != null)
			{
				DepartmentOfCommerce departmentOfCommerce = this.MainColonizedStarSystem.Empire.GetAgency<DepartmentOfCommerce>();
				if (departmentOfCommerce != null)
				{
					TradingCompany tradingCompanyAtNodePosition = departmentOfCommerce.GetTradingCompanyAtNodePosition(this.GameNode.NodePosition);
					TradingCompanyStructure tradingCompanySubsidiaryAtNodePosition = departmentOfCommerce.GetTradingCompanySubsidiaryAtNodePosition(this.GameNode.NodePosition);
					if (tradingCompanyAtNodePosition != null)
					{
						GuiTradingCompany guiTradingCompany = new GuiTradingCompany(tradingCompanyAtNodePosition);
						this.HomeAndTradingLine.Visible = true;
						this.TradingCompanyIconGroup.Visible = true;
						this.TradingCompanyIcon.Image = Gui.GetTexture("TradingCompanyHeadquarter", Gui.ImageSize.Small);
						AgeTooltip headquarterTooltip = this.TradingCompanyIconGroup.AgeTooltip;
						if (headquarterTooltip != null)
						{
							headquarterTooltip.Class = guiTradingCompany.TooltipClass;
							headquarterTooltip.Content = guiTradingCompany.Name;
							headquarterTooltip.Target = guiTradingCompany;
							headquarterTooltip.Context = this.MainColonizedStarSystem;
						}
					}
					else if (tradingCompanySubsidiaryAtNodePosition != null)
					{
						this.HomeAndTradingLine.Visible = true;
						this.TradingCompanyIconGroup.Visible = true;
						this.TradingCompanyIcon.Image = Gui.GetTexture("TradingCompanySubsidiary", Gui.ImageSize.Small);
						AgeTooltip subsidiaryTooltip = this.TradingCompanyIconGroup.AgeTooltip;
						if (subsidiaryTooltip != null)
						{
							subsidiaryTooltip.Class = "Simple";
							subsidiaryTooltip.Content = Gui.GetLocalizedDescription("TradingCompanySubsidiary");
							subsidiaryTooltip.Target = null;
							subsidiaryTooltip.Context = null;
						}
					}
				}
				if (this.MainColonizedStarSystem.IsUnderGoldenAge && this.MainColonizedStarSystem.Empire == Gui.PlayerEmpire)
				{
					this.HomeAndTradingLine.Visible = true;
					this.GoldenAgeIconGroup.Visible = true;
					DepartmentOfDevelopment departmentOfDevelopment = this.MainColonizedStarSystem.Empire.GetAgency<DepartmentOfDevelopment>();
					Gui.AssertNotNull(departmentOfDevelopment);
					List<TemporaryEffect> visibleTemporaryEffectsOnSimulationObject = departmentOfDevelopment.GetVisibleTemporaryEffectsOnSimulationObject(this.MainColonizedStarSystem.SimulationObject);
					for (int i = 0; i < visibleTemporaryEffectsOnSimulationObject.Count; i++)
					{
						TemporaryEffect temporaryEffect = visibleTemporaryEffectsOnSimulationObject[i];
						if (temporaryEffect.Definition.Name == StarSystemLabel.GoldenAgeInProgressTag)
						{
							GuiTemporaryEffect guiTemporaryEffect = new GuiTemporaryEffect(temporaryEffect.Definition, this.MainColonizedStarSystem.Empire, temporaryEffect, true);
							this.GoldenAgeIconGroup.AgeTooltip.Class = guiTemporaryEffect.TooltipClass;
							this.GoldenAgeIconGroup.AgeTooltip.Target = guiTemporaryEffect;
							this.GoldenAgeIconGroup.AgeTooltip.Context = temporaryEffect.Context;
							this.GoldenAgeIconGroup.AgeTooltip.Anchor = null;
							this.GoldenAgeIconGroup.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.Target;
							if (temporaryEffect.RemainingTurns <= 1)
							{
								if (!this.GoldenAgeIcon.AgeTransform.ModifiersRunning)
								{
									this.GoldenAgeIcon.AgeTransform.StartAllModifiers(true, false);
								}
							}
							else
							{
								this.GoldenAgeIcon.AgeTransform.ResetAllModifiers(true, false, true);
							}
						}
					}
				}
				else
				{
					this.GoldenAgeIconGroup.Visible = false;
				}
				// Honor-action icons appear only when the owner is the inspected player and an
				// active honor action of each definition targets this system.
				if (this.MainColonizedStarSystem.Empire.Index == Gui.InspectedPlayerEmpire.Index)
				{
					DepartmentOfLabour departmentOfLabour = this.MainColonizedStarSystem.Empire.GetAgency<DepartmentOfLabour>();
					HonorAction systemBonusesHonorAction = departmentOfLabour.GetEntityActionByDefinition(this.honorActionSystemBonusesDefinition) as HonorAction;
					if (systemBonusesHonorAction != null && systemBonusesHonorAction.TargetEntity.GUID == this.MainColonizedStarSystem.GUID)
					{
						GuiHonorAction guiSystemBonusesHonorAction = new GuiHonorAction(this.honorActionSystemBonusesDefinition, GuiHonorAction.ReadOnlyTooltipClassSimple);
						this.HomeAndTradingLine.Visible = true;
						this.HonorActionSystemBonusesIconGroup.Visible = true;
						this.HonorActionSystemBonusesIconGroup.AgeTooltip.Class = guiSystemBonusesHonorAction.TooltipClass;
						this.HonorActionSystemBonusesIconGroup.AgeTooltip.Target = guiSystemBonusesHonorAction;
						this.HonorActionSystemBonusesIconGroup.AgeTooltip.Context = this.MainColonizedStarSystem.Empire;
					}
					HonorAction systemDefenseHonorAction = departmentOfLabour.GetEntityActionByDefinition(this.honorActionSystemDefenseDefinition) as HonorAction;
					if (systemDefenseHonorAction != null && systemDefenseHonorAction.TargetEntity.GUID == this.MainColonizedStarSystem.GUID)
					{
						GuiHonorAction guiSystemDefenseHonorAction = new GuiHonorAction(this.honorActionSystemDefenseDefinition, GuiHonorAction.ReadOnlyTooltipClassSimple);
						this.HomeAndTradingLine.Visible = true;
						this.HonorActionSystemDefenseIconGroup.Visible = true;
						this.HonorActionSystemDefenseIconGroup.AgeTooltip.Class = guiSystemDefenseHonorAction.TooltipClass;
						this.HonorActionSystemDefenseIconGroup.AgeTooltip.Target = guiSystemDefenseHonorAction;
						this.HonorActionSystemDefenseIconGroup.AgeTooltip.Context = this.MainColonizedStarSystem.Empire;
					}
				}
				if (this.MainColonizedStarSystem.Citadel != null && this.citadelJuggernautSpecializationDefinition != null)
				{
					GuiJuggernautSpecialization guiJuggernautSpecialization = new GuiJuggernautSpecialization(this.citadelJuggernautSpecializationDefinition, this.MainColonizedStarSystem.Citadel);
					this.HomeAndTradingLine.Visible = true;
					this.JuggernautCitadelIconGroup.Visible = true;
					this.JuggernautCitadelIconGroup.AgeTooltip.Class = guiJuggernautSpecialization.TooltipClassActive;
					this.JuggernautCitadelIconGroup.AgeTooltip.Target = guiJuggernautSpecialization;
					this.JuggernautCitadelIconGroup.AgeTooltip.Context = this.MainColonizedStarSystem;
				}
				// The latent beacon icon is the counterpart of the beacon button. It appears only
				// where a main system exists.
				if (this.VisibilityLayer >= EntityVisibility.Layer.Known && this.PlanetsVisibility)
				{
					HackingBeacon hackingBeacon = this.GameNode.GetHackingBeacon(Gui.PlayerEmpire);
					if (hackingBeacon != null)
					{
						this.LatentHackingBeaconIcon.Visible = true;
						this.LatentHackingBeaconIcon.AgeTooltip.Target = new GuiHackingBeacon(hackingBeacon);
						this.LatentHackingBeaconIcon.AgeTooltip.Context = Gui.PlayerEmpire;
					}
				}
			}
			if (this.HomeAndTradingLine.Visible)
			{
				this.HomeAndTradingTable.StrictVisibility = true;
				this.HomeAndTradingTable.ArrangeChildren(false);
				this.HomeAndTradingTable.CenterOnParentHorizontally();
			}
		}
	}


	/// <summary>
	/// Diffs the subscribed fleets against the node's live docked fleets. Every known fleet starts
	/// as undocked, each one still present is removed from that list, and unknown ones become newly
	/// docked. Example: subscribed {A, B} with the node now holding {B, C} gives undocked {A} and
	/// docked {C}, leaving {B, C}. Destroyed fleets are skipped, so they end up unsubscribed.
	/// </summary>
	private void CollectPresentFleets()
	{
		for (int i = 0; i < this.dockedFleets.Count; i++)
		{
			this.newlyUndockedFleets.Add(this.dockedFleets[i]);
		}
		this.labeledGarrisons.Clear();
		this.fightingEmpires.Clear();
		for (int j = 0; j < this.GameNode.DockedEntities.Count; j++)
		{
			Fleet fleet = this.GameNode.DockedEntities[j] as Fleet;
			if (!fleet.IsDestroyed)
			{
				if (!this.newlyUndockedFleets.Remove(fleet))
				{
					this.newlyDockedFleets.Add(fleet);
				}
				if (fleet.IsInEncounter)
				{
					this.fightingEmpires.Add(fleet.DisplayedEmpire);
				}
				Mothership mothershipInFleet = Mothership.GetMothershipInFleet(fleet);
				// Fleets with an attached mothership are left out of the garrison buttons.
				if (!(mothershipInFleet != null && mothershipInFleet.IsAttached))
				{
					this.labeledGarrisons.Add(fleet);
				}
			}
		}
		for (int k = 0; k < this.newlyDockedFleets.Count; k++)
		{
			this.dockedFleets.Add(this.newlyDockedFleets[k]);
			this.newlyDockedFleets[k].CompositionChanged += this.Fleet_CompositionChanged;
			this.newlyDockedFleets[k].AssignedHeroChanged += this.Fleet_AssignedHeroChanged;
		}
		for (int l = 0; l < this.newlyUndockedFleets.Count; l++)
		{
			this.dockedFleets.Remove(this.newlyUndockedFleets[l]);
			this.newlyUndockedFleets[l].CompositionChanged -= this.Fleet_CompositionChanged;
			this.newlyUndockedFleets[l].AssignedHeroChanged -= this.Fleet_AssignedHeroChanged;
		}
		this.newlyDockedFleets.Clear();
		this.newlyUndockedFleets.Clear();
		// The main system's hangar is appended last, and only when the player owns the system.
		if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire == Gui.PlayerEmpire)
		{
			this.labeledGarrisons.Add(this.MainHangar);
		}
	}


	/// <summary>
	/// Bind reports whether anything is shown, and that result becomes the buttons' visibility.
	/// </summary>
	private void RefreshLozengeFleetItems()
	{
		this.DualGarrisonsButtons.AgeTransform.Visible = false;
		if (this.VisibilityLayer >= EntityVisibility.Layer.Visible && this.PlanetsVisibility)
		{
			this.DualGarrisonsButtons.AgeTransform.Visible = this.DualGarrisonsButtons.Bind(this.labeledGarrisons);
		}
	}


	/// <summary>
	/// A minor empire gets a faction icon and relation gauge. A foreign major empire whose main
	/// system this is gets a negotiation button, disabled while a proposed contract has more than
	/// one option. Both cases set dirtyModifierTargets because the button shifts the other rows.
	/// </summary>
	private void RefreshDiplomacyInformation()
	{
		if (this.VisibilityLayer >= EntityVisibility.Layer.Known && this.PlanetsVisibility && this.MainColonizedStarSystem != null)
		{
			if (this.ShowMinorDiplomacyButton)
			{
				MinorEmpire minorEmpire = (MinorEmpire)this.MainColonizedStarSystem.Empire;
				GuiFaction guiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(minorEmpire.Faction.Name, false);
				this.DiplomacyButton.Visible = true;
				this.DiplomacyFactionIcon.Image = guiFaction.GetImage(Gui.ImageSize.Medium);
				this.DiplomacyFactionIcon.TintColor = minorEmpire.Color;
				DepartmentOfForeignAffairs departmentOfForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
				Game.AssertNotNull<DepartmentOfForeignAffairs>(departmentOfForeignAffairs);
				float minorRelationPoints = departmentOfForeignAffairs.GetMinorRelationPoints(Gui.PlayerEmpire as MajorEmpire);
				float minorRelationTrend = departmentOfForeignAffairs.GetMinorRelationTrend(Gui.PlayerEmpire as MajorEmpire);
				MinorDiplomaticRelation minorDiplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(Gui.PlayerEmpire as MajorEmpire) as MinorDiplomaticRelation;
				if (minorDiplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.Unknown)
				{
					this.MinorRelationGauge.AgeTransform.Visible = false;
				}
				else
				{
					this.MinorRelationGauge.AgeTransform.Visible = true;
					// 75 is kept for the war and brainwashed states. Otherwise relation points
					// from 0 to 100 map to 25..75; for example, 60 points give 55.
					float gaugeValue = 75f;
					float angleOffset = 0f;
					if (minorDiplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.War)
					{
						this.MinorRelationGauge.MainGauge.TintColor = Gui.GetColor((Cyrotor.StaticString)MinorFactionDiplomacyModalWindow.ColorNegativeRed, false);
					}
					else if (minorDiplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.Brainwashed)
					{
						this.MinorRelationGauge.MainGauge.TintColor = Gui.GetColor((Cyrotor.StaticString)MinorFactionDiplomacyModalWindow.ColorPositiveGreen, false);
					}
					else
					{
						this.MinorRelationGauge.MainGauge.TintColor = Gui.GetColor((Cyrotor.StaticString)MinorFactionDiplomacyModalWindow.ColorPositiveGreen, false);
						gaugeValue = Mathf.Clamp(minorRelationPoints, 0f, 100f) / 2f + 25f;
						// The trend arc is half the trend, clamped so that the value plus the
						// offset stays within 0..75. For example, with gaugeValue = 55 and a trend of
						// +60, the offset becomes min(30, 20) = 20.
						angleOffset = Mathf.Clamp(minorRelationTrend / 2f, -gaugeValue, 75f - gaugeValue);
					}
					this.MinorRelationGauge.Refresh(0f, 100f, gaugeValue, angleOffset);
				}
				this.DiplomacyButton.AgeTooltip.Content = Gui.Localize("%StarSystemLabelMinorFactionDescription");
				this.DiplomacyButton.AgeTooltip.Class = "MinorFaction";
				this.DiplomacyButton.AgeTooltip.Target = minorEmpire;
				this.DiplomacyButton.AgeTooltip.Context = this.MainColonizedStarSystem;
				this.RefreshDiplomacyArcModifierSet(minorEmpire);
				this.dirtyModifierTargets = true;
			}
			else if (this.ShowMajorDiplomacyButton)
			{
				GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.MainColonizedStarSystem.Empire);
				IDiplomaticContractRepositoryService diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
				DiplomaticContract diplomaticContract;
				diplomaticContractRepositoryService.TryGetProposedDiplomaticContract(Gui.PlayerEmpire, this.MainColonizedStarSystem.Empire, out diplomaticContract);
				this.DiplomacyButton.Enable = (diplomaticContract == null || diplomaticContract.Options.Count <= 1);
				this.DiplomacyButton.Visible = true;
				this.MinorRelationGauge.AgeTransform.Visible = false;
				this.DiplomacyFactionIcon.Image = guiEmpire.GetImage(Gui.ImageSize.Medium);
				this.DiplomacyFactionIcon.TintColor = guiEmpire.Color;
				GuiStarSystem guiStarSystem = GuiStarSystem.Instantiate(this.StarSystemNode, this.MainColonizedStarSystem, false);
				this.BindLabelTooltip(this.DiplomacyButton.AgeTooltip, guiStarSystem);
				this.RefreshDiplomacyArcModifierSet(guiEmpire.Empire);
				this.dirtyModifierTargets = true;
			}
			else
			{
				this.DiplomacyButton.Visible = false;
			}
		}
		else
		{
			this.DiplomacyButton.Visible = false;
		}
	}


	/// <summary>
	/// The arc takes the influencing empire's color when the main system is under influence, and
	/// otherwise the color of the empire passed in. Both the modifier item's stored value at index
	/// 2 and the arc's present tint receive that color.
	/// </summary>
	private void RefreshDiplomacyArcModifierSet(Empire empire)
	{
		Color color;
		if (this.MainColonizedStarSystem.SystemWhichInfluences != null)
		{
			color = this.MainColonizedStarSystem.SystemWhichInfluences.Empire.Color;
		}
		else
		{
			color = empire.Color;
		}
		AgeModifierItem ageModifierItem;
		if (this.DiplomacyArcModifierSet.TryGetModifierItem("AgePrimitiveArc", "TintColor", out ageModifierItem))
		{
			ageModifierItem.SetValue(2, color);
		}
		this.DiplomacyArcModifierSet.GetComponent<AgePrimitiveArc>().TintColor = color;
	}


	/// <summary>
	/// Rebuilds the per-layer positions from the base values saved in Awake, scaled by the current
	/// upscale factor. In each layer where the diplomacy button or pirate group is visible, the
	/// rows and pole move by the minor-faction offset; otherwise an existing beacon button adds its
	/// own offset. Special nodes lift the pole by the planets line height. Example: base Y 10,
	/// upscale 2 and offset 12 give 32.
	/// </summary>
	private void RefreshModifierTargets()
	{
		LabelMetaModifier mainLinesModifier = this.MainLinesContainer.GetComponent<LabelMetaModifier>();
		LabelMetaModifier starPoleModifier = this.StarPole.GetComponent<LabelMetaModifier>();
		LabelMetaModifier diplomacyButtonModifier = this.DiplomacyButton.GetComponent<LabelMetaModifier>();
		LabelMetaModifier planetsLineModifier = this.PlanetsLine.GetComponent<LabelMetaModifier>();
		LabelMetaModifier pirateGroupModifier = this.PirateGroup.GetComponent<LabelMetaModifier>();
		LabelMetaModifier hackingBeaconModifier = (this.hackingBeaconButton != null) ? this.hackingBeaconButton.GetComponent<LabelMetaModifier>() : null;
		for (int i = 0; i < mainLinesModifier.TargetPositionsY.Count; i++)
		{
			mainLinesModifier.TargetPositionsY[i] = this.privateMainContainerTargetPositionY[i] * AgeUtils.CurrentUpscaleFactor();
			starPoleModifier.TargetAnchorsTopOffset[i] = this.privatePoleTargetAnchorsTopOffset[i] * AgeUtils.CurrentUpscaleFactor();
			bool showsDiplomacyButton = this.MainColonizedStarSystem != null && (this.ShowMajorDiplomacyButton || this.ShowMinorDiplomacyButton) && diplomacyButtonModifier.TargetAlphas[i] > 0f;
			bool showsPirateLairGroup = this.MainColonizedStarSystem != null && this.CanShowPirateLairGroup && pirateGroupModifier.TargetAlphas[i] > 0f;
			bool showsHackingBeaconButton = hackingBeaconModifier != null && this.GameNode.GetHackingBeacon(Gui.PlayerEmpire) != null;
			if (showsDiplomacyButton || showsPirateLairGroup)
			{
				mainLinesModifier.TargetPositionsY[i] += this.Parent.RealOffsetDueToMinorFactionButton;
				starPoleModifier.TargetAnchorsTopOffset[i] += this.Parent.RealOffsetDueToMinorFactionButton;
			}
			else if (showsHackingBeaconButton)
			{
				mainLinesModifier.TargetPositionsY[i] += this.Parent.RealOffsetDueToHackingBeaconButton;
				starPoleModifier.TargetAnchorsTopOffset[i] += this.Parent.RealOffsetDueToHackingBeaconButton;
			}
			if (this.GameNode is SpecialNode && planetsLineModifier.TargetAlphas[i] > 0f)
			{
				starPoleModifier.TargetAnchorsTopOffset[i] -= this.PlanetsLine.Height;
			}
		}
		LabelMetaModifier explorationWinnerModifier = this.ExplorationWinnerGroup.GetComponent<LabelMetaModifier>();
		// The exploration winner row is placed one vertical spacing above the last visible other
		// row, scanning from the end. Only target indexes 4 and 5 are written.
		for (int j = this.MainLinesContainer.Children.Count - 1; j >= 0; j--)
		{
			AgeTransform ageTransform = this.MainLinesContainer.Children[j];
			if (ageTransform.Visible && ageTransform.name != this.ExplorationWinnerGroup.name)
			{
				float winnerGroupY = ageTransform.Y - this.MainLinesContainer.VerticalSpacing;
				explorationWinnerModifier.TargetPositionsY[4] = winnerGroupY;
				explorationWinnerModifier.TargetPositionsY[5] = winnerGroupY;
				break;
			}
		}
	}


	/// <summary>
	/// Unbinds and forgets the old circles, then rebuilds the table so that BindPlanetCircleItem
	/// records a fresh item for each planet.
	/// </summary>
	private void RefreshPlanetItems()
	{
		if (this.StarSystemNode != null)
		{
			for (int i = 0; i < this.planetCircleItems.Count; i++)
			{
				this.planetCircleItems[i].Unbind();
			}
			this.planetCircleItems.Clear();
			this.PlanetCirclesTable.ReserveChildren(this.StarSystemNode.Planets.Count, this.PlanetCircleItemPrefab, "PlanetCirleItem");
			this.PlanetCirclesTable.RefreshChildrenIList<Planet>(this.StarSystemNode.Planets, new AgeTransform.RefreshTableItem<Planet>(this.BindPlanetCircleItem));
			this.PlanetCirclesTable.ArrangeChildren(false);
		}
	}


	/// <summary>
	/// State changes can change which system is main, so the list is rebuilt even while the label
	/// is hidden. Only a shown label is marked dirty.
	/// </summary>
	private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void ColonizedStarSystem_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		base.Dirty = true;
	}


	private void ColonizedStarSystem_OnVisibilityLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		base.Dirty = true;
	}


	/// <summary>
	/// At the start of a turn, only the population, rebellion and pirate timer parts are refreshed
	/// directly, without marking the whole label dirty.
	/// </summary>
	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
		{
			this.RefreshPopulationAndQueueLine();
			this.RefreshRebellion();
			this.RefreshPirateFleetTimerLabel();
		}
	}


	private void ExploitedStarSystemNode_MothershipAttached(object sender, EventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void ColonizedStarSystem_OnInfluenceConversionChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void ColonizedStarSystem_OnSiegeStateChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void ColonizedStarSystem_OnHonorEffectsChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void ColonizedStarSystem_TraitorCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	/// <summary>
	/// Only the local player's exploration changes matter. The label may be shown or hidden first,
	/// and is repositioned only if shown.
	/// </summary>
	private void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
	{
		if (e.Empire == Gui.PlayerEmpire)
		{
			this.ShowOrHideIfVisibleByEmpire(e.Empire);
			if (base.Shown)
			{
				this.RefreshPositionAndSize(Gui.GetCamera());
				base.Dirty = true;
			}
		}
	}


	/// <summary>
	/// A composition change collects the garrisons again at once and refreshes the fleet buttons
	/// and king-of-the-hill scores without a full refresh.
	/// </summary>
	private void Fleet_CompositionChanged(object sender, EventArgs e)
	{
		this.CollectPresentFleets();
		this.RefreshLozengeFleetItems();
		this.RefreshKingOfTheHill();
	}


	private void Fleet_AssignedHeroChanged(object sender, EventArgs e)
	{
		this.CollectPresentFleets();
		this.RefreshLozengeFleetItems();
	}


	private void GameNode_EncounterFinalized(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			this.RefreshPositionAndSize(Gui.GetCamera());
			base.Dirty = true;
		}
	}


	private void Hangar_CompositionChanged(object sender, EventArgs e)
	{
		this.CollectPresentFleets();
		this.RefreshLozengeFleetItems();
	}


	private void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.Shown)
		{
			this.RefreshPositionAndSize(Gui.GetCamera());
			base.Dirty = true;
		}
	}


	private void GameNode_SystemWhichInfluencesChanged(object sender, SystemWhichInfluencesChangeEventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	/// <summary>
	/// Portal changes, like detection-probe changes below, mark the label dirty even while it is
	/// hidden.
	/// </summary>
	private void GameNode_FleetPortalsModified(object sender, EventArgs e)
	{
		base.Dirty = true;
	}


	private void GameNode_HackingBeaconsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void GameNode_DetectionProbeChanged(object sender, EventArgs e)
	{
		base.Dirty = true;
	}


	private void StarSystemNode_OnColonizationChanged(object sender)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	/// <summary>
	/// A rename measures the label width again.
	/// </summary>
	private void StarSystemNode_OnNameChanged(object sender)
	{
		this.RebuildLabelSize();
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void StarSystemNode_Refreshed(object sender)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	/// <summary>
	/// A change in the planet list rebuilds the planet circles immediately.
	/// </summary>
	private void StarSystemNode_PlanetsChanged(object sender, EventArgs e)
	{
		this.RefreshPlanetItems();
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void StarSystemNode_OnPlanetsVisibilityChanged(object sender, PlanetsVisibilityChangedEventArgs e)
	{
		if (e.Empire == Gui.PlayerEmpire)
		{
			this.ShowOrHideIfVisibleByEmpire(e.Empire);
			if (base.Shown)
			{
				base.Dirty = true;
			}
		}
	}


	private void StarSystemNode_OnPlanetConstructionStatusChanged(object sender, EventArgs e)
	{
		this.RefreshPlanetItems();
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	/// <summary>
	/// The finished battle is dropped, and the setter detaches its events.
	/// </summary>
	private void CurrentInvasion_OnGroundBattleFinished(GroundBattle groundBattle)
	{
		this.CurrentGroundBattle = null;
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void CurrentInvasion_OnGroundBattleSpawnReportReceived(GroundBattle groundBattle)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void CurrentInvasion_OnGroundBattleBattleReportReceived(GroundBattle groundBattle)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	private void DepartmentOfTheInterior_OnPopulationCountChanged(Cyrotor.StaticString arg)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
	}


	/// <summary>
	/// The modifier targets are flagged together with Dirty, but only while the label is shown.
	/// </summary>
	private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (base.Shown)
		{
			this.dirtyModifierTargets = true;
			base.Dirty = true;
		}
	}


	/// <summary>
	/// Rebuilds the colonized systems only while the label is shown, unlike the per-system
	/// visibility handler, which always rebuilds.
	/// </summary>
	private void Visibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		if (e.MajorEmpire == Gui.PlayerEmpire)
		{
			this.ShowOrHideIfVisibleByEmpire(e.MajorEmpire);
			if (base.Shown)
			{
				this.RefreshPositionAndSize(Gui.GetCamera());
				this.RebuildColonizedStarSystemsList();
				base.Dirty = true;
			}
		}
	}


	/// <summary>
	/// Root-change handler attached in BindStarSystemNode and removed in UnbindStarSystemNode.
	/// </summary>
	private void OnIsDirty()
	{
		base.Dirty = true;
	}


	/// <summary>
	/// Requests the management view for this node by its GUID.
	/// </summary>
	private void OnRequestManagementView(GameObject obj = null)
	{
		Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(this.GameNode.GUID);
	}


	/// <summary>
	/// Opens the player's battle setup notification for the encounter whose arena orbit is this
	/// node. Only the first match is toggled.
	/// </summary>
	private void OnClickBattleIcon(GameObject obj = null)
	{
		List<GuiNotification> playerEmpireGuiNotifications = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications();
		foreach (GuiNotification guiNotification in playerEmpireGuiNotifications)
		{
			NotificationBattleSetup notificationBattleSetup = guiNotification as NotificationBattleSetup;
			if (notificationBattleSetup != null)
			{
				Encounter encounter = notificationBattleSetup.GetEncounter();
				if (encounter != null && encounter.Arena != null && encounter.Arena.Orbit != null && encounter.Arena.Orbit.GUID == this.GameNode.GUID)
				{
					Gui.GuiNotificationService.ToggleGuiNotification(notificationBattleSetup, false);
					break;
				}
			}
		}
	}


	/// <summary>
	/// Opens the player's ground battle setup notification whose defender node is this node. Only
	/// the first match is toggled.
	/// </summary>
	private void OnClickGroundBattleIcon(GameObject obj = null)
	{
		List<GuiNotification> playerEmpireGuiNotifications = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications();
		foreach (GuiNotification guiNotification in playerEmpireGuiNotifications)
		{
			NotificationGroundBattleSetup notificationGroundBattleSetup = guiNotification as NotificationGroundBattleSetup;
			if (notificationGroundBattleSetup != null)
			{
				GroundBattle groundBattle = notificationGroundBattleSetup.GroundBattle;
				if (groundBattle != null && groundBattle.DefenderNode != null && groundBattle.DefenderNode.GUID == this.GameNode.GUID)
				{
					Gui.GuiNotificationService.ToggleGuiNotification(notificationGroundBattleSetup, false);
					break;
				}
			}
		}
	}


	/// <summary>
	/// Checks CanBuyout again at click time using the influencing empire's treasury. It then shows
	/// a confirmation with the node name and the cost rounded up, with essence-conversion wording
	/// for mothership empires. Nothing is posted until the dialog is confirmed.
	/// </summary>
	private void OnEmpirePointBuyoutCb(GameObject obj = null)
	{
		if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.IsBeingConverted)
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = this.MainColonizedStarSystem.SystemWhichInfluences.Empire.GetAgency<DepartmentOfTheTreasury>();
			float buyoutCost = 0f;
			if (departmentOfTheTreasury != null && departmentOfTheTreasury.CanBuyout(this.MainColonizedStarSystem, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, out buyoutCost, null))
			{
				string stringVarName;
				if (this.MainColonizedStarSystem.SystemWhichInfluences.Empire.HasMotherships)
				{
					stringVarName = "%StarSystemEssenceConversionConfirmation";
				}
				else
				{
					stringVarName = "%StarSystemBuyoutConfirmation";
				}
				Gui.GuiService.ShowMessage(Gui.Localize(stringVarName, new object[]
				{
					Gui.HighlightText(this.GameNode.LocalizedName),
					Gui.HighlightText(Mathf.Ceil(buyoutCost).ToString())
				}), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmEmpirePointBuyoutCb), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
				// A fixed sound cue is played along with the dialog.
				Gui.PlaySound(3796197771u);
			}
		}
	}


	/// <summary>
	/// On OK, posts a buyout order from the active player's empire, paid in empire points. The main
	/// system is read again here, when the dialog closes.
	/// </summary>
	private void OnConfirmEmpirePointBuyoutCb(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			OrderBuyoutSystem order = new OrderBuyoutSystem(activePlayerController.Empire.Index, this.MainColonizedStarSystem, this.MainColonizedStarSystem.Empire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, false);
			activePlayerController.PostOrder(order);
		}
	}


	/// <summary>
	/// Hovering only repaints the name and its frame.
	/// </summary>
	private void OnConversionButtonHoveredCb(GameObject obj = null)
	{
		this.RefreshEmpireNameLabel();
		this.RefreshSystemLevelFrame();
	}


	/// <summary>
	/// A confirmation is shown only when the mark can still be cancelled, with the cost rounded up.
	/// </summary>
	private void OnPirateMarkBuyoutCb(GameObject obj = null)
	{
		if (this.StarSystemNode.ActivePirateMark != null)
		{
			float cancelCost;
			bool canCancelMark = this.StarSystemNode.ActivePirateMark.CanEmpireCancelMark(Gui.PlayerEmpire, out cancelCost, null);
			if (canCancelMark)
			{
				Gui.GuiService.ShowMessage(Gui.Localize("%PirateMarkBuyoutConfirmation", new object[]
				{
					Gui.HighlightText(this.GameNode.LocalizedName),
					Gui.HighlightText(Mathf.Ceil(cancelCost).ToString())
				}), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmPirateMarkBuyoutCb), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
				Gui.PlaySound(3796197771u);
			}
		}
	}


	/// <summary>
	/// The mark is read again after the dialog, and the order is posted only while one is active.
	/// The order carries the mark's empire index and id, and its ticket callback marks the label
	/// dirty.
	/// </summary>
	private void OnConfirmPirateMarkBuyoutCb(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok && this.StarSystemNode.ActivePirateMark != null)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			OrderCancelAttackSystemPirateDiplomaticAction order = new OrderCancelAttackSystemPirateDiplomaticAction(activePlayerController.Empire.Index, this.StarSystemNode.ActivePirateMark.Empire.Index, this.StarSystemNode.ActivePirateMark.Id);
			Ticket ticket = new Ticket(order);
			activePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnAttackSystemPirateDiplomaticActionCancelled));
		}
	}


	private void OnAttackSystemPirateDiplomaticActionCancelled(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
	{
		base.Dirty = true;
	}


	/// <summary>
	/// Does nothing when the mark is missing or interrupted. While the hover area is hidden, the
	/// icon's color animation jumps to its end when the button is hovered and restarts when it is
	/// not.
	/// </summary>
	private void OnPirateMarkButtonHoveredCb(GameObject obj = null)
	{
		if (this.StarSystemNode == null || this.StarSystemNode.ActivePirateMark == null || this.StarSystemNode.ActivePirateMark.HasBeenInterrupted)
		{
			return;
		}
		if (!this.PirateMarkBuyoutHoverArea.AgeTransform.Visible)
		{
			if (this.PirateMarkBuyoutButton.Hovered)
			{
				this.PirateMarkIconColorModifier.ResetToEndAndUpdate();
			}
			else
			{
				this.PirateMarkIconColorModifier.StartAnimation();
			}
		}
		this.RefreshEmpireNameLabel();
		this.RefreshSystemLevelFrame();
	}


	/// <summary>
	/// Opens the window that matches the owner's kind: minor faction diplomacy, negotiation between
	/// the player and a major empire, or pirate diplomacy.
	/// </summary>
	private void OnClickDiplomacyButton(GameObject obj = null)
	{
		if (this.MainColonizedStarSystem != null)
		{
			if (this.MainColonizedStarSystem.Empire is MinorEmpire)
			{
				MinorFactionDiplomacyModalWindow minorDiplomacyWindow = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>(true);
				minorDiplomacyWindow.Bind((MinorEmpire)this.MainColonizedStarSystem.Empire, this.MainColonizedStarSystem.Node);
				Gui.GuiService.ShowWindow(minorDiplomacyWindow, false);
			}
			else if (this.MainColonizedStarSystem.Empire is MajorEmpire)
			{
				NegotiationModalWindow negotiationWindow = Gui.GuiService.GetWindow<NegotiationModalWindow>(true);
				negotiationWindow.Bind(Gui.PlayerGuiEmpire, Gui.GuiWrapperProviderService.GetGuiEmpire(this.MainColonizedStarSystem.Empire));
				Gui.GuiService.ShowWindow(negotiationWindow, false);
			}
			else if (this.MainColonizedStarSystem.Empire is PirateEmpire)
			{
				PirateDiplomacyModalWindow pirateDiplomacyWindow = Gui.GuiService.GetWindow<PirateDiplomacyModalWindow>(true);
				pirateDiplomacyWindow.Bind((PirateEmpire)this.MainColonizedStarSystem.Empire);
				Gui.GuiService.ShowWindow(pirateDiplomacyWindow, false);
			}
		}
	}


	private void OnApplyHighDefinition(float scale)
	{
		base.Dirty = true;
	}


	/// <summary>
	/// Only the first garrison is used. A fleet selects its docking-slot cursor target, and a
	/// hangar selects its galaxy hangar's cursor target.
	/// </summary>
	private void OnGarrisonClicked(List<Garrison> garrisons)
	{
		Cyrotor.Unity.View.ICursorService cursorService = Services.GetService<Cyrotor.Unity.View.ICursorService>();
		Gui.AssertNotNull(cursorService);
		Garrison garrison = garrisons[0];
		Fleet fleet = garrison as Fleet;
		if (garrison is Fleet)
		{
			IVisibleDockingSlotRepositoryService dockingSlotService = Services.GetService<IVisibleDockingSlotRepositoryService>();
			Gui.AssertNotNull(dockingSlotService);
			DockingSlotCursorTarget target = dockingSlotService.GetDockingSlotWithFleet(fleet);
			cursorService.Select(target);
		}
		else if (garrison is Hangar)
		{
			GalaxyHangar galaxyHangar = GalaxyEntity.GetGalaxyEntity(garrison) as GalaxyHangar;
			cursorService.Select(galaxyHangar.CursorTarget);
		}
	}
}
