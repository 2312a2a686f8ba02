/*
 * Reports the outcome of a displacement from a home system. Bind accepts either a success report
 * or a failure event, and IsSuccessful records which one it was. A success copies the names of
 * destroyed improvements and the killed populations, and a failure resets both to empty. The home
 * system is persisted as a GUID and resolved lazily. On failure, the description names the empire
 * of the colony found at the notification's game node.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class NotificationDisplacementReport : NotificationOnGameNode
{
	#region *** Properties *** 

	private ColonizedStarSystem privateHomeSystem;
	private GameEntityGUID homeSystemGuid;
	private List<StaticString> destroyedImprovements = new List<StaticString>();
	/// <summary>
	/// A cached read-only wrapper over destroyedImprovements. It must be discarded whenever the
	/// list is replaced, or it would keep showing the old list.
	/// </summary>
	private ReadOnlyCollection<StaticString> readOnlyDestroyedImprovements;
	private Dictionary<StaticString, int> killedPopulations = new Dictionary<StaticString, int>();

	public bool IsSuccessful { get; private set; }
	public ColonizedStarSystem HomeSystem
	{
		get
		{
			// Retrieves the home system
			if (this.privateHomeSystem == null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				// If the lookup fails the error is logged, gameEntity is null, and HomeSystem
				// stays null, so the lookup is repeated on the next access.
				if (!gameEntityRepositoryService.TryGetValue(this.homeSystemGuid, out gameEntity))
				{
					Diagnostics.LogError("Could not retrieve entity '{0}'", this.homeSystemGuid);
				}
				this.privateHomeSystem = gameEntity as ColonizedStarSystem;
			}
			return this.privateHomeSystem;
		}
		private set
		{
			// Assigning null stores GameEntityGUID.Zero as the GUID.
			this.homeSystemGuid = value != null ? value.GUID : GameEntityGUID.Zero;
			this.privateHomeSystem = value;
		}
	}
	public ReadOnlyCollection<StaticString> DestroyedImprovements
	{
		get
		{
			if (this.readOnlyDestroyedImprovements == null)
			{
				this.readOnlyDestroyedImprovements = this.destroyedImprovements.AsReadOnly();
			}
			return this.readOnlyDestroyedImprovements;
		}
	}
	public Dictionary<StaticString, int> KilledPopulations
	{
		get
		{
			return this.killedPopulations;
		}
	}

	#endregion


	#region *** Constructors ***

	public NotificationDisplacementReport()
		: base()
	{
		// -----  window ------
		this.NotificationWindow = Gui.GuiService.GetWindow<DisplacementReportNotificationWindow>(creates: true);
		Gui.AssertNotNull(this.NotificationWindow);
	}


	#endregion


	#region *** Bind ***

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventDisplacementReport displacementReport = gameEvent as EventDisplacementReport;
		EventDisplacementFailed displacementFailed = gameEvent as EventDisplacementFailed;
		if (displacementReport == null && displacementFailed == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}

		this.IsSuccessful = displacementReport != null;

		// Bind replaces destroyedImprovements below, so the cached wrapper is cleared so that it
		// wraps the new list.
		this.readOnlyDestroyedImprovements = null;
		if (this.IsSuccessful)
		{
			this.HomeSystem = displacementReport.ColonizedStarSystem;
			// Only each improvement's Name is kept, so the report can be serialized as a list of
			// strings.
			this.destroyedImprovements = displacementReport.DestroyedImprovements.Select(match => match.Name).ToList<StaticString>();
			// The event's dictionary is assigned by reference, not copied.
			this.killedPopulations = displacementReport.DestroyedPopulations;
		}
		else
		{
			this.HomeSystem = displacementFailed.ColonizedStarSystem;
			this.destroyedImprovements = new List<StaticString>();
			this.killedPopulations = new Dictionary<StaticString, int>();
		}

		return true;
	}

	public override string GetTitle()
	{
		return Gui.Localize(this.GetRawTitle(), Gui.HighlightText(this.GameNode.LocalizedName));
	}
	public override string GetDescription()
	{
		if (this.IsSuccessful)
		{
			// The key is the raw description plus "Successful", formatted with the highlighted
			// node name.
			return Gui.Localize(this.GetRawDescription() + "Successful", Gui.HighlightText(this.GameNode.LocalizedName));
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Gui.AssertNotNull(colonizedStarSystemRepositoryService);
		ColonizedStarSystem enemyColony = null;
		// A failed displacement looks for a colony at the node's position. If none is found the
		// description is empty.
		if (colonizedStarSystemRepositoryService.TryGetColony(this.GameNode.NodePosition, out enemyColony))
		{
			GuiEmpire empireWhichRebelled = Gui.GuiWrapperProviderService.GetGuiEmpire(enemyColony.Empire);
			// The rebel leader is named as seen from the home system's owner.
			return Gui.Localize(this.GetRawDescription() + "Failed", empireWhichRebelled.GetLeaderName(this.HomeSystem.Empire, false, true, true, false, "%EmpireYouTitle"));
		}
		return string.Empty;
	}
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// ------ Base --------
		base.SerializeElements(serializer, versionProvider);

		// ------ Displacement ------
		this.homeSystemGuid = serializer.SerializeElement<GameEntityGUID>("HomeSystemGUID", this.homeSystemGuid);
		this.IsSuccessful = serializer.SerializeElement<bool>("IsSuccessful", this.IsSuccessful);
		this.destroyedImprovements = serializer.SerializeElement<StaticString>("DestroyedImprovements", this.destroyedImprovements);
		this.killedPopulations = serializer.SerializeElement<StaticString, int>("KilledPopulations", this.killedPopulations);

	}

	#endregion
}
