/*
 * Shows a change in the diplomatic relation state between the player's empire and another empire.
 * Bind skips events flagged as not for the GUI, and for minor empires it skips changes out of
 * Unknown and into Dead or Integrated. It records both state names, the other and initiating
 * empires, and GUI wrappers for each side's alliance. Each setter mirrors its objects into empire
 * indices, and only those indices are serialized. The getters rebuild the objects from the game's
 * empire list on first access after loading. The title uses the other side's alliance name when
 * that alliance has at least two members.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Version 2 data also stores the alliance name, and version 1 added the initiator index; older
/// data skips those reads in SerializeElements.
/// </summary>
[SerializationVersion(2u)]
public class NotificationDiplomaticRelationChange : GuiNotification
{
	#region *** Properties ***
	private Empire privateOtherEmpire;
	private int otherEmpireIndex;
	private Empire privateInitiatorEmpire;
	private int initiatorEmpireIndex;
	private GuiFaction privateGuiFaction;
	private string privatePreviousStateName;
	private string privateNewStateName;
	private List<GuiEmpire> privateMyAllianceGuiEmpires;
	private List<int> myAllianceEmpireIndices;
	private List<GuiEmpire> privateTheirAllianceGuiEmpires;
	private List<int> theirAllianceEmpireIndices;	
	
	public GuiFaction GuiFaction
	{
		get
		{
			if (this.privateGuiFaction == null)
			{
				// Built from the other empire's faction name, so OtherEmpire must resolve before
				// the first access.
				this.privateGuiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(this.OtherEmpire.Faction.Name, false);
			}
			return this.privateGuiFaction;
		}
		set
		{
			this.privateGuiFaction = value;
		}
	}
	public Empire OtherEmpire
	{
		get
		{
			if (this.privateOtherEmpire == null)
			{
				IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
				Game game = gameService.Game as Game;
				this.privateOtherEmpire = game.Empires[this.otherEmpireIndex];
			}
			return this.privateOtherEmpire;
		}
		private set
		{
			this.privateOtherEmpire = value;
			if (value != null)
			{
				this.otherEmpireIndex = value.Index;
			}
		}
	}
	public Empire InitiatorEmpire
	{
		get
		{
			if (this.privateInitiatorEmpire == null)
			{
				IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
				Game game = gameService.Game as Game;
				this.privateInitiatorEmpire = game.Empires[this.initiatorEmpireIndex];
			}
			return this.privateInitiatorEmpire;
		}
		private set
		{
			this.privateInitiatorEmpire = value;
			if (value != null)
			{
				this.initiatorEmpireIndex = value.Index;
			}
		}
	}
	public List<GuiEmpire> MyAllianceGuiEmpires
	{
		get
		{
			if (this.privateMyAllianceGuiEmpires == null)
			{
				IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
				Game game = gameService.Game as Game;
				this.privateMyAllianceGuiEmpires = new List<GuiEmpire>();
				// After loading, myAllianceEmpireIndices comes from the serializer and each index
				// is a position in game.Empires.
				for (int i = 0; i < this.myAllianceEmpireIndices.Count; i++)
				{
					this.privateMyAllianceGuiEmpires.Add(Gui.GuiWrapperProviderService.GetGuiEmpire(game.Empires[this.myAllianceEmpireIndices[i]]));
				}
			}
			return this.privateMyAllianceGuiEmpires;
		}
		private set
		{
			this.privateMyAllianceGuiEmpires = value;
			
			if (value != null)
			{
				this.myAllianceEmpireIndices = new List<int>();
				for (int i = 0; i < this.privateMyAllianceGuiEmpires.Count; i++)
				{
					// Null wrappers are skipped, so the index list can be shorter than the wrapper
					// list it was built from.
					if (this.privateMyAllianceGuiEmpires[i] != null)
					{
						this.myAllianceEmpireIndices.Add(this.privateMyAllianceGuiEmpires[i].Index);
					}
				}
			}
		}
	}
	public List<GuiEmpire> TheirAllianceGuiEmpires
	{
		get
		{
			if (this.privateTheirAllianceGuiEmpires == null)
			{
				IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
				Game game = gameService.Game as Game;
				this.privateTheirAllianceGuiEmpires = new List<GuiEmpire>();
				for (int i = 0; i < this.theirAllianceEmpireIndices.Count; i++)
				{
					this.privateTheirAllianceGuiEmpires.Add(Gui.GuiWrapperProviderService.GetGuiEmpire(game.Empires[this.theirAllianceEmpireIndices[i]]));
				}
			}
			return this.privateTheirAllianceGuiEmpires;
		}
		private set
		{
			this.privateTheirAllianceGuiEmpires = value;
			
			if (value != null)
			{
				this.theirAllianceEmpireIndices = new List<int>();
				for (int i = 0; i < this.privateTheirAllianceGuiEmpires.Count; i++)
				{
					// Each wrapper's Index is copied directly, so the list is expected to contain
					// no null entries.
					this.theirAllianceEmpireIndices.Add(this.privateTheirAllianceGuiEmpires[i].Index);
				}
			}
		}
	}
	public string TheirAllianceName { get; private set; }
	public string PreviousStateName
	{
		get { return this.privatePreviousStateName; }
		private set { this.privatePreviousStateName = value; }
	}
	public string NewStateName
	{
		get { return this.privateNewStateName; }
		private set { this.privateNewStateName = value; }
	}

	#endregion

	#region *** Constructors ***

	public NotificationDiplomaticRelationChange()
		: base()
	{
		// ----- window ------
		this.NotificationWindow = Gui.GuiService.GetWindow<DiplomaticRelationChangeNotificationWindow>(creates: true);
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

		// ----- A notification is made ? -----
		EventDiplomaticRelationChange diplomaticRelationChangeEvent = gameEvent as EventDiplomaticRelationChange;
		if (diplomaticRelationChangeEvent == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}

		if (!diplomaticRelationChangeEvent.NotifyGUI)
		{
			return false;
		}

		// ----- Ignore some state changes of minor empires -----
		if (diplomaticRelationChangeEvent.OtherEmpire is MinorEmpire)
		{
			// For a minor empire, a first contact (leaving Unknown) or its death or integration
			// produces no notification.
			if (diplomaticRelationChangeEvent.PreviousStateName == DiplomaticRelationState.Names.Minor.Unknown
				|| diplomaticRelationChangeEvent.NewStateName == DiplomaticRelationState.Names.Minor.Dead
				|| diplomaticRelationChangeEvent.NewStateName == DiplomaticRelationState.Names.Minor.Integrated)
            {
				return false;
			}
		}

		this.OtherEmpire = diplomaticRelationChangeEvent.OtherEmpire;
		this.PreviousStateName = (string)diplomaticRelationChangeEvent.PreviousStateName;
		this.NewStateName = (string)diplomaticRelationChangeEvent.NewStateName;
		// Each list is empty unless the empire's alliance has at least two members (see
		// GetGuiEmpiresOfAlliance).
		this.MyAllianceGuiEmpires = this.GetGuiEmpiresOfAlliance(diplomaticRelationChangeEvent.Empire as Empire);
		this.TheirAllianceGuiEmpires = this.GetGuiEmpiresOfAlliance(diplomaticRelationChangeEvent.OtherEmpire);
		IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
		// With no alliance, TheirAllianceName keeps its previous value, which is null on a new
		// notification.
		Alliance alliance = allianceRepositoryService.FindAllianceOf(this.OtherEmpire);
		if (alliance != null)
		{
			this.TheirAllianceName = alliance.LocalizedName;
		}
		this.InitiatorEmpire = diplomaticRelationChangeEvent.InitiatorEmpire;
		return true;
	}
	public override string GetTitle()
	{
		string text = string.Empty;
		// A list built with two or more members means a real alliance. For example, a three-member
		// alliance gives its highlighted name, and a lone empire gives its leader and faction as
		// seen from the player's empire.
		if (this.TheirAllianceGuiEmpires.Count >= 2)
		{
			text = Gui.HighlightText(this.TheirAllianceName);
		}
		else
		{
			GuiEmpire titleEnpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.OtherEmpire);
			text = titleEnpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true);
		}
		// The base title is used as a localization format that receives the chosen text.
		return Gui.Localize(base.GetTitle(), text);
	}
	public override string GetDescription()
	{
		// The key is built from the new state name, e.g. a state named "Foo" gives
		// "%FooDescription".
		return Gui.Localize("%" + this.NewStateName + "Description");
	}
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.otherEmpireIndex = serializer.SerializeElement<int>("OtherEmpireIndex", this.otherEmpireIndex);
		this.privatePreviousStateName = serializer.SerializeElement<string>("PreviousStateName", this.privatePreviousStateName);
		this.privateNewStateName = serializer.SerializeElement<string>("NewStateName", this.privateNewStateName);
		this.myAllianceEmpireIndices = serializer.SerializeElement<int>("MyAllianceEmpireIndices", this.myAllianceEmpireIndices);
		this.theirAllianceEmpireIndices = serializer.SerializeElement<int>("TheirAllianceEmpireIndices", this.theirAllianceEmpireIndices);
		// ----- Version 1 -----
		if (versionProvider.GetVersionNumber() >= 1u)
		{
			// Data from before version 1 leaves initiatorEmpireIndex at its default of 0.
			this.initiatorEmpireIndex = serializer.SerializeElement<int>("InitiatorEmpireIndex", this.initiatorEmpireIndex);
		}
		// ----- Version 2 -----
		if (versionProvider.GetVersionNumber() >= 2u)
		{
			// Data from before version 2 leaves TheirAllianceName unset, so GetTitle highlights an
			// empty name for alliances.
			this.TheirAllianceName = serializer.SerializeElement<string>("TheirAllianceName", this.TheirAllianceName);
		}
	}


	#endregion

	#region *** Private Members ***

	private List<GuiEmpire> GetGuiEmpiresOfAlliance(Empire empire)
    {
		IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
		Alliance alliance = allianceRepositoryService.FindAllianceOf(empire);
		var result = new List<GuiEmpire>();
		// An alliance of one empire is treated like no alliance and yields an empty list.
		if (alliance != null && alliance.EmpireCount >= 2)
        {
			foreach (var member in alliance)
			{
				result.Add(Gui.GuiWrapperProviderService.GetGuiEmpire(member.Empire));
			}
        }
		return result;
	}

	#endregion

}
