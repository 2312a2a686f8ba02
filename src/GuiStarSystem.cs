/*
 * Wraps a star system node and an optional colonized system at it for GUI display. Instantiate is
 * the entry point: a SpecialNode gets a GuiSpecialNode, and any other node gets this class. Growth
 * data is built only when the colonized system belongs to the player empire; otherwise growth
 * getters return -1 and visible population returns -1. Defense and troop values go through a
 * GuiColonizedStarSystem and fall back to 0 or empty when the node is not colonized. Node effects
 * and failure infos are collected into lists that are cleared and refilled on each call, and
 * ownerships and time bubbles are read from repository services at the node's position.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

using System;
using System.Collections;

using Cyrotor.Unity.Game;
using UnityEngine;

using UnityObject = UnityEngine.Object;
using UnityDebug = UnityEngine.Debug;

public class GuiStarSystem : GuiWrapper, ISimulationObjectProvider, ISystemGrowthProvider, IPopulationCountProvider, IOwnershipsProvider, ITimeBubblesProvider, ISystemDefenseProvider, INodeRootsProvider, IDescriptorEffectProvider, IFailureInfosProvider
{
	#region Private Fields
	/// <summary>
	/// Both constructors set this to true; GuiSpecialNode clears it to stop Description from using
	/// the star type.
	/// </summary>
	protected bool useStarTypeDescription;
	/// <summary>
	/// Set only by the first constructor; FailureInfos uses it to add the pirate interaction flag.
	/// </summary>
	private bool isPirateLairTooltip;

	/// <summary>
	/// Reused by every GetDescriptors call, which clears it and refills it from the node effect
	/// repository.
	/// </summary>
	private List<NodeEffect> nodeEffectsCache = new List<NodeEffect>();
	/// <summary>
	/// The same list instance is cleared and returned by each FailureInfos read, so a held
	/// reference changes on the next read.
	/// </summary>
	private List<FailureInfo> failureInfosCache = new List<FailureInfo>();
	#endregion

	#region Constructors and Finalizer

	/// <summary>
	/// A GuiColonizedStarSystem is created for any colonized system, but growth data only when the
	/// player owns it.
	/// </summary>
	protected GuiStarSystem(StarSystemNode starSystemNode, ColonizedStarSystem colonizedStarSystem, bool isPirateLairTooltip = false) : base(starSystemNode.Name)
	{
		this.StarSystemNode = starSystemNode;
		this.ColonizedStarSystem= colonizedStarSystem;
		this.isPirateLairTooltip = isPirateLairTooltip;
		useStarTypeDescription = true;

		if (this.ColonizedStarSystem != null)
		{
			this.GuiColonizedStarSystem = new GuiColonizedStarSystem(this.ColonizedStarSystem);
		}

		if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
		{
			this.VisibleGuiSystemGrowth = new GuiSystemGrowth(this.ColonizedStarSystem);
		}
	}

	/// <summary>
	/// Same setup as the other constructor, but with a custom element name and the pirate lair flag
	/// always off.
	/// </summary>
	protected GuiStarSystem(StarSystemNode starSystemNode, ColonizedStarSystem colonizedStarSystem, string customGuiElementName) : base (customGuiElementName)
	{
		this.StarSystemNode = starSystemNode;
		this.ColonizedStarSystem = colonizedStarSystem;
		this.isPirateLairTooltip = false;
		useStarTypeDescription = true;

		if (this.ColonizedStarSystem != null)
		{
			this.GuiColonizedStarSystem = new GuiColonizedStarSystem(this.ColonizedStarSystem);
		}

		if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
		{
			this.VisibleGuiSystemGrowth = new GuiSystemGrowth(this.ColonizedStarSystem);
		}
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// Node type is checked before anything else; for special nodes the pirate lair flag is not
	/// passed on.
	/// </summary>
	public static GuiStarSystem Instantiate (StarSystemNode starSystemNode, ColonizedStarSystem colonizedStarSystem, bool isPirateLairTooltip = false)
	{
		if (starSystemNode is SpecialNode)
		{
			return new GuiSpecialNode(starSystemNode as SpecialNode, colonizedStarSystem);
		}
		return new GuiStarSystem(starSystemNode, colonizedStarSystem, isPirateLairTooltip);
	}

	public SimulationObject SimulationObject
	{
		get { return this.StarSystemNode.SimulationObject; }
	}

	public StarSystemNode StarSystemNode { get; private set; }

	public ColonizedStarSystem ColonizedStarSystem { get; set; }

	public GuiColonizedStarSystem GuiColonizedStarSystem { get; set; }

	/// <summary>
	/// GameEntityGUID.Zero when there is no node.
	/// </summary>
	public virtual GameEntityGUID GUID
	{
		get
		{
			if (this.StarSystemNode != null)
			{
				return this.StarSystemNode.GUID;
			}

			return GameEntityGUID.Zero;
		}
	}

	public virtual StaticString DefaultClass
	{
		get
		{
			return "ClassStarSystem";
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "StarSystem";
		}
	}

	public virtual string TooltipContent
	{
		get
		{
			// Joins the leader names of all probing empires with ", "; two empires give "A, B",
			// which is inserted into the localized probe description. No probes gives an empty
			// string.
			if (this.StarSystemNode.DetectionProbes.Count > 0)
			{
				string probeDescription = string.Empty;
				foreach (int empireIndex in StarSystemNode.DetectionProbes.Keys)
				{
					if (!string.IsNullOrEmpty(probeDescription))
					{
						probeDescription += ", ";
					}
					probeDescription += Gui.GuiWrapperProviderService.GetGuiEmpire(empireIndex).GetLeaderName(Gui.PlayerEmpire, useYou:false, colorized:true, iconPrefix: true, centeredIconPrefix: false, useYouKey: "%EmpireYouTitle");
				}
				return Gui.Localize("%StarSystemUnderDetectionProbeDescription", probeDescription);
			}
			return string.Empty;
		}
	}

	public override string Title
	{
		get
		{
			// The owner is shown only when the system is colonized and the player empire can see
			// its planets, looked up by the player's empire index.
			if (this.ColonizedStarSystem != null && this.StarSystemNode.PlanetsVisibility[Gui.PlayerEmpire.Index])
			{
				return string.Format("{0} - {1}", Gui.Localize(this.StarSystemNode.LocalizedName), Gui.GuiWrapperProviderService.GetGuiEmpire(this.ColonizedStarSystem.Empire).GetLeaderName(this.ColonizedStarSystem.GUID, Gui.PlayerEmpire, useYou: false, colorized: true, iconPrefix: true, useYouKey: "%EmpireYouTitle"));
			}

			return this.StarSystemNode.LocalizedName;
		}
	}

	public override string Description
	{
		get
		{
			// Uses the star type's description unless a subclass cleared the flag.
			if (this.useStarTypeDescription == true)
			{
				return Gui.GetDescription(this.StarSystemNode.Type);
			}

			return base.Description;
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryStarSystem";
		}
	}

	public override string SubCategory
	{
		get
		{
			string starSystemTypeTitle = Gui.GetTitle(this.StarSystemNode.Type);
			// An empty type title stays empty instead of being localized.
			return string.IsNullOrEmpty(starSystemTypeTitle) ? string.Empty : Gui.Localize(starSystemTypeTitle);
		}
	}

	public override bool UseSubCategoryGuiElement
	{
		get
		{
			return false;
		}
	}

	public string PopulationCountContext
	{
		get
		{
			return "StarSystem";
		}
	}

	public override Color Color
	{
		get
		{
			// Uses the owning empire's colour under the same visibility condition as Title.
			if (this.ColonizedStarSystem != null && this.StarSystemNode.PlanetsVisibility[Gui.PlayerEmpire.Index])
			{
				return this.ColonizedStarSystem.Empire.Color;
			}

			return Color.white;
		}
	}
		
	/// <summary>
	/// The growth getters return -1 when no growth data exists, which happens when the system is
	/// not colonized by the player.
	/// </summary>
	public float RelativeSystemGrowthStock
	{
		get
		{
			if (this.VisibleGuiSystemGrowth != null)
			{
				return this.VisibleGuiSystemGrowth.RelativeSystemGrowthStock;
			}
			return -1;
		}
	}

	public float RelativeSystemGrowthMax
	{
		get
		{
			if (this.VisibleGuiSystemGrowth != null)
			{
				return this.VisibleGuiSystemGrowth.RelativeSystemGrowthMax;
			}
			return -1.0f;
		}
	}

	public float NetSystemGrowth
	{
		get
		{
			if (this.VisibleGuiSystemGrowth != null)
			{
				return this.VisibleGuiSystemGrowth.NetSystemGrowth;
			}

			return -1.0f;
		}
	}

	public int PopulationCount
	{
		get { return this.ColonizedStarSystem.PopulationCount; }
	}

	public int TurnsBeforeChange
	{
		get
		{
			if (this.VisibleGuiSystemGrowth!=null)
			{
				return this.VisibleGuiSystemGrowth.TurnsBeforeChange;
			}
			return -1;
		}
	}

	public Population NextChangingPopulation
	{
		get
		{
			if (this.VisibleGuiSystemGrowth!=null)
			{
				return this.VisibleGuiSystemGrowth.NextChangingPopulation;
			}

			return null;
		}
	}

	public PopulationChange NextChange
	{
		get
		{
			if (this.VisibleGuiSystemGrowth!=null)
			{
				return this.VisibleGuiSystemGrowth.NextChange;
			}

			// PopulationChange.None when no growth data exists.
			return PopulationChange.None;
		}
	}

	/// <summary>
	/// Each enumeration queries the repository and creates new wrappers for every colonized system
	/// at this node's position.
	/// </summary>
	public IEnumerable<GuiColonizedStarSystem> GuiColonizedStarSystems
	{
		get
		{
			var starSystemsService = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(starSystemsService);
			var colonizedStarSystems = starSystemsService.GetValues(this.StarSystemNode.NodePosition);
			foreach(var colonizedStarSystem in colonizedStarSystems)
			{
				yield return new GuiColonizedStarSystem(colonizedStarSystem);
			}
		}
	}

	/// <summary>
	/// Same lookup as GuiColonizedStarSystems, typed as ownership providers.
	/// </summary>
	public IEnumerable<IOwnershipProvider> Ownerships
	{
		get
		{
			var starSystemsService = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(starSystemsService);
			var colonizedStarSystems = starSystemsService.GetValues(this.StarSystemNode.NodePosition);
			foreach (var colonizedStarSystem in colonizedStarSystems)
			{
				yield return new GuiColonizedStarSystem(colonizedStarSystem);
			}
		}
	}

	/// <summary>
	/// The defense getters return 0 when the node is not colonized.
	/// </summary>
	public float DefenseStock
	{
		get
		{
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.DefenseStock;
			}
			return 0.0f;
		}
	}


	public float DefenseMax
	{
		get
		{
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.DefenseMax;
			}
			return 0.0f;
		}
	}


	public float DefenseNet
	{
		get
		{
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.DefenseNet;
			}
			return 0.0f;
		}
	}


	public float DefenseRatio
	{
		get
		{
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.DefenseRatio;
			}
			return 0.0f;
		}
	}

	public float CitadelDefenseStock
	{
		get
		{
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.CitadelDefenseStock;
			}
			return 0.0f;
		}
	}


	public float CitadelDefenseMax
	{
		get
		{
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.CitadelDefenseMax;
			}
			return 0.0f;
		}
	}


	public float CitadelDefenseNet
	{
		get
		{
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.CitadelDefenseNet;
			}
			return 0.0f;
		}
	}


	public float CitadelDefenseRatio
	{
		get
		{
			if (this.GuiColonizedStarSystem != null)
			{
				return this.GuiColonizedStarSystem.CitadelDefenseRatio;
			}
			return 0.0f;
		}
	}


	/// <summary>
	/// Taken from the node itself, so it is available whether or not the node is colonized.
	/// </summary>
	public SpaceRoots Roots
	{
		get
		{
			return this.StarSystemNode.Roots;
		}
	}

	public bool IsBeingUnrooted
	{
		get
		{
			return this.StarSystemNode.IsBeingUnrooted;
		}
	}

	/// <summary>
	/// Adds up to three entries. The first is a diplomacy failure carrying the remaining turn
	/// count, only while a time bubble cursor is active over a colonized system and the diplomatic
	/// property is above 0. The second is the node's blackout flag for the player, if the node is
	/// blacked out and the flag is non-empty. The third is the pirate interaction flag for a
	/// pirate-hating player on a pirate lair tooltip.
	/// </summary>
	public List<FailureInfo> FailureInfos
	{
		get
		{
			this.failureInfosCache.Clear();
			if (this.ColonizedStarSystem != null && Gui.GetCursor() is TimeBubbleCursor)
			{
				Empire empire = this.ColonizedStarSystem.Empire;
				DepartmentOfForeignAffairs agency = Gui.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
				SimulationObjectWrapper diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(empire.Index);
				if (diplomaticEmpireSimulationObject != null)
				{
					float propertyValue = diplomaticEmpireSimulationObject.GetPropertyValue(TurnsBeforeTimeBubblesAreAllowedPropertyName);
					if (propertyValue > 0f)
					{
						this.failureInfosCache.Add(new FailureInfo(FailureFlags.TimeBubbleCannotBePlacedBecauseContextualDiplomacy, propertyValue));
					}
				}
			}
			if (this.StarSystemNode.IsBlackedOut)
			{
				StaticString blackoutFailureFlag = this.StarSystemNode.GetBlackoutFailureFlag(Gui.PlayerEmpire);
				if (!StaticString.IsNullOrEmpty(blackoutFailureFlag))
				{
					FailureInfo.Add(blackoutFailureFlag, this.failureInfosCache);
				}
			}
			if (this.isPirateLairTooltip && Gui.PlayerEmpire.IsPirateHater == true)
			{
				FailureInfo.Add(FailureFlags.HonorBoundPirateInteraction, this.failureInfosCache);
			}
			return this.failureInfosCache;
		}
	}

	/// <summary>
	/// Non-null only when the constructor found the colonized system owned by the player empire.
	/// </summary>
	private GuiSystemGrowth VisibleGuiSystemGrowth { get; set; }

	#endregion

	#region Public Methods

	/// <summary>
	/// The label and word-wrap arguments are ignored, and the plain title is returned.
	/// </summary>
	public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		return this.Title;
	}

	public override Texture2D GetImage(StaticString size)
	{
		return Gui.GetTexture(this.StarSystemNode.Type, size);
	}

	public int GetVisiblePopulationCount(Empire empire)
	{
		// Only the player's own systems reveal a count; an exploited system reports its
		// mothership's population instead of its own.
		if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
		{
			if (this.ColonizedStarSystem  is ExploitedStarSystem)
			{
				return (this.ColonizedStarSystem as ExploitedStarSystem).Mothership.PopulationCount;
			}
			
			return this.ColonizedStarSystem.PopulationCount;
		}

		// for non-player systems, return -1 to hide population counts.
		return -1;
	}

	public int GetTroopCount(GroundBattleTroopType troopType)
	{
		// Troop counts and formatting give 0 or an empty string when the node is not colonized.
		if (this.GuiColonizedStarSystem != null)
		{
			return this.GuiColonizedStarSystem.GetTroopCount(troopType);
		}

		return 0;
	}

	public int GetCitadelTroopCount(GroundBattleTroopType troopType)
	{
		if (GuiColonizedStarSystem != null)
		{
			return this.GuiColonizedStarSystem.GetCitadelTroopCount(troopType);
		}

		return 0;
	}

	public string FormatTroops()
	{
		if (GuiColonizedStarSystem != null)
		{
			return GuiColonizedStarSystem.FormatTroops();
		}

		return string.Empty;
	}

	/// <summary>
	/// Explicit interface member: it lazily yields a new wrapper for each time bubble the
	/// repository holds at this node's position.
	/// </summary>
	IEnumerable<GuiTimeBubble> ITimeBubblesProvider.GetTimeBubbles()
	{
		var timeBubbleRepo = Cyrotor.Unity.Framework.Services.GetService<ITimeBubbleRepositoryService>();

		foreach (var timeBubble in timeBubbleRepo.GetTimeBubbles(this.StarSystemNode.NodePosition))
		{
			yield return new GuiTimeBubble(timeBubble);
		}
	}

	/// <summary>
	/// Being an iterator, it clears and fills the cache only when enumeration starts, then yields
	/// each node effect's descriptors in cache order.
	/// </summary>
	public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		var nodeEffectRepositoryService = Cyrotor.Unity.Framework.Services.GetService<INodeEffectRepositoryService>();
		this.nodeEffectsCache.Clear();
		nodeEffectRepositoryService.GetEffectsOnNode(this.StarSystemNode.GUID, this.nodeEffectsCache);
		for (int i = 0; i < this.nodeEffectsCache.Count; i++)
		{
			foreach (var descriptor in this.nodeEffectsCache[i].Definition.GetDescriptors())
			{
				yield return descriptor;
			}
		}
	}

	#endregion

	#region Constant

	/// <summary>
	/// Property read from the diplomatic empire object in FailureInfos; a positive value is the
	/// turn count put into the failure.
	/// </summary>
	public static readonly StaticString TurnsBeforeTimeBubblesAreAllowedPropertyName = "TurnsBeforeTimeBubblesAreAllowed";

	#endregion
}
