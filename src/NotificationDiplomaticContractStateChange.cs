/*
 * Shows a diplomatic contract's state change as a notification in the diplomatic interaction
 * window. Bind drops contracts still undefined or in negotiation, and contracts with no option or
 * with any option lacking terms. It also drops a Proposed change not addressed to the receiving
 * empire, and a Signed or Refused change not addressed to the proposer (negotiation) or the
 * initiator (ultimatum). Only the contract and empire GUIDs and the previous state are serialized,
 * so the contract, empire and GUI wrappers are resolved lazily from services on first use. Load
 * subscribes to end-turn client state changes so that a pending proposal becomes dismissible once
 * a turn finishes, and Unload unsubscribes and drops the cached empire wrappers.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationDiplomaticContractStateChange : GuiNotification
{
	#region *** Properties ***

	private DiplomaticContract privateDiplomaticContract;
	private GameEntityGUID diplomaticContractGUID;
	private GameEntityGUID empireGUID;
	private Empire privateEmpire;
	private GuiEmpire privateGuiEmpireWhichProposes;
	private GuiEmpire privateGuiEmpireWhichReceives;
	public bool CanForceDismiss { get; set; }
	/// <summary>
	/// A contract still Proposed blocks dismissal until the end-turn handler sets CanForceDismiss.
	/// A contract that can't be resolved, or one that has left Proposed, can be dismissed at once.
	/// </summary>
	public override bool IsDismissible { get { return this.CanForceDismiss || this.DiplomaticContract == null || this.DiplomaticContract.State != DiplomaticContractState.Proposed; } }
	public DiplomaticContract DiplomaticContract
	{
		get
		{
			// After deserialization only diplomaticContractGUID is set, so the first access
			// resolves the contract from the repository. If TryGetValue fails the field stays null
			// and the lookup is repeated on every later access.
			if (this.privateDiplomaticContract == null)
			{
				IDiplomaticContractRepositoryService diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
				Gui.AssertNotNull(diplomaticContractRepositoryService);

				diplomaticContractRepositoryService.TryGetValue(this.diplomaticContractGUID, out this.privateDiplomaticContract);
			}
			return this.privateDiplomaticContract;
		}
		set
		{
			this.privateDiplomaticContract = value;
			// Assigning null clears the cache but keeps the previous GUID, so the getter will look
			// that GUID up again.
			if (this.privateDiplomaticContract != null)
			{
				this.diplomaticContractGUID = this.privateDiplomaticContract.GUID;
			}
		}
	}
	public StaticString PreviousState { get; private set; }
	public Empire MyEmpire
	{
		get
		{
			// An invalid GUID skips the lookup entirely. The `as` cast leaves the cache null if
			// the entity found is not an Empire, so the lookup repeats next time.
			if ((this.privateEmpire == null) && this.empireGUID.IsValid)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if ((gameEntityRepositoryService != null) && gameEntityRepositoryService.TryGetValue(this.empireGUID, out gameEntity))
				{
					this.privateEmpire = gameEntity as global::Empire;
				}
			}
			return this.privateEmpire;
		}
		protected set
		{
			this.privateEmpire = value;
			// Assigning null resets the GUID to Zero, which makes the getter stop trying to
			// resolve an empire.
			if (this.privateEmpire != null)
			{
				this.empireGUID = this.privateEmpire.GUID;
			}
			else
			{
				this.empireGUID = GameEntityGUID.Zero;
			}
		}
	}
	public GuiEmpire GuiEmpireWhichProposes
	{
		get
		{
			// The wrapper is cached after the first successful build. Unload clears it so it is
			// rebuilt from the contract on the next access.
			if (this.privateGuiEmpireWhichProposes == null && this.DiplomaticContract != null)
			{
				this.privateGuiEmpireWhichProposes = Gui.GuiWrapperProviderService.GetGuiEmpire(this.DiplomaticContract.EmpireWhichProposes);
			}
			return this.privateGuiEmpireWhichProposes;
		}
	}
	public GuiEmpire GuiEmpireWhichReceives
	{
		get
		{
			if (this.privateGuiEmpireWhichReceives == null && this.DiplomaticContract != null)
			{
				this.privateGuiEmpireWhichReceives = Gui.GuiWrapperProviderService.GetGuiEmpire(this.DiplomaticContract.EmpireWhichReceives);
			}
			return this.privateGuiEmpireWhichReceives;
		}
	}

	#endregion
	

	#region *** Constructors ***
	
	public NotificationDiplomaticContractStateChange()
		: base()
	{
		// ----- window ------
		this.NotificationWindow = Gui.GuiService.GetWindow<DiplomaticInteractionNotificationWindow>(creates: true);
		Gui.AssertNotNull(this.NotificationWindow);

		// Stays false until a finished turn is reported to IEndTurnService_GameClientStateChange.
		this.CanForceDismiss = false;
	}

	#endregion
	

	#region *** Bind ***
	
	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}

		EventDiplomaticContractStateChange diplomaticContractStateChange = gameEvent as EventDiplomaticContractStateChange;
		if (diplomaticContractStateChange == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}

		DiplomaticContract diplomaticContract = diplomaticContractStateChange.DiplomaticContract;

		// ----- Ignore new contracts ------
		if (diplomaticContract.State == DiplomaticContractState.Undefined || diplomaticContract.State == DiplomaticContractState.Negotiation)
		{
			// Returning false rejects the event, so no notification is bound for contracts that
			// have not yet been proposed.
			return false;
		}

		// ----- Ignore contracts without any Option -------
		if (diplomaticContract.Options.Count == 0)
		{
			Gui.Log("[GuiDiplomacy] Contract {0} contains no Option", diplomaticContract.GUID);
			return false;
		}

		// A single option with zero terms rejects the whole contract, even if the other options
		// have terms.
		for (int i = 0; i < diplomaticContract.Options.Count; i++)
		{
			// ----- Ignore contracts without term -------
			if (diplomaticContract.Options[i].Terms.Count == 0)
			{
				Gui.Log("[GuiDiplomacy] Contract {0} contains Option without any Term", diplomaticContract.GUID);
				return false;
			}
		}

		DiplomaticContract.PropositionMethod propositionMethod = diplomaticContract.GetPropositionMethod();
		// For negotiation, a Proposed contract is kept only for its receiver, and Signed or
		// Refused only for its proposer. For example, a Proposed event whose Empire is the
		// proposer returns false. States other than these three pass through unfiltered.
		switch (propositionMethod)
		{
			// ----- Declaration
			case DiplomaticContract.PropositionMethod.Declaration:
				// Declarations are not filtered by recipient.
				break;
			// ----- Negotiation
			case DiplomaticContract.PropositionMethod.Negotiation:
				if (diplomaticContract.State == DiplomaticContractState.Proposed && diplomaticContractStateChange.Empire != diplomaticContract.EmpireWhichReceives)
				{
					return false;
				}
				else if ((diplomaticContract.State == DiplomaticContractState.Signed || diplomaticContract.State == DiplomaticContractState.Refused) && (diplomaticContractStateChange.Empire != diplomaticContract.EmpireWhichProposes))
				{
					return false;
				}
				break;
			// ----- Ultimatum
			case DiplomaticContract.PropositionMethod.Ultimatum:
				if (diplomaticContract.State == DiplomaticContractState.Proposed && diplomaticContractStateChange.Empire != diplomaticContract.EmpireWhichReceives)
				{
					return false;
				}
				else if ((diplomaticContract.State == DiplomaticContractState.Signed || diplomaticContract.State == DiplomaticContractState.Refused) && (diplomaticContract.EmpireWhichInitiated.Index != diplomaticContractStateChange.Empire.Index))
				{
					// Unlike the negotiation branch, the answer is matched against the initiating
					// empire and compared by Index rather than by reference.
					return false;
				}
				break;
		}

		this.DiplomaticContract = diplomaticContract;
		// The state is kept as a StaticString built from ToString so that it can be serialized as
		// an attribute.
		this.PreviousState = diplomaticContractStateChange.PreviousState.ToString();
		// If the event's empire is not an Empire the cast yields null, and GetImage, GetTitle and
		// GetDescription then fall back to the base versions.
		this.MyEmpire = diplomaticContractStateChange.Empire as Empire;

		return true;
	}
	public override bool Load()
	{
		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		endTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.IEndTurnService_GameClientStateChange);
		return base.Load();
	}
	public override void Unload()
	{
		base.Unload();
		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		// Removal works with a newly created delegate because delegates for the same instance
		// method on the same target compare equal.
		endTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.IEndTurnService_GameClientStateChange);
		// The contract cache is kept; only the empire and the two GUI wrappers are rebuilt lazily
		// after a reload.
		this.privateEmpire = null;
		this.privateGuiEmpireWhichProposes = null;
		this.privateGuiEmpireWhichReceives = null;
	}
	public override UnityEngine.Texture2D GetImage()
	{
		if (this.MyEmpire != null && this.DiplomaticContract != null)
		{
			GuiFaction guiFaction = null;
			DiplomaticContract.PropositionMethod propositionMethod = this.DiplomaticContract.GetPropositionMethod();
			DiplomaticContractState state = this.DiplomaticContract.State;
			// A declaration or a pending proposal shows the proposer's faction, and an answered
			// contract (Signed, Refused, Ignored) shows the receiver's faction.
			switch (propositionMethod)
			{
				// ----- Declaration
				case DiplomaticContract.PropositionMethod.Declaration:
					guiFaction = this.GuiEmpireWhichProposes.GuiFaction;
					break;
				// ----- Negotiation
				// ----- Ultimatum
				case DiplomaticContract.PropositionMethod.Negotiation:
				case DiplomaticContract.PropositionMethod.Ultimatum:
					switch (state)
					{
						case DiplomaticContractState.Proposed:
							guiFaction = this.GuiEmpireWhichProposes.GuiFaction;
							break;
						case DiplomaticContractState.Signed:
						case DiplomaticContractState.Refused:
						case DiplomaticContractState.Ignored:
							guiFaction = this.GuiEmpireWhichReceives.GuiFaction;
							break;
					}
					break;
			}
			return guiFaction.GetImage(Gui.ImageSize.Medium);
		}
		else
		{
			return base.GetImage();
		}
	}
	public override string GetTitle()
	{
		if (this.MyEmpire != null && this.DiplomaticContract != null)
		{
			return this.GetLocalizedNotificationText("Title");
		}
		else
		{
			return base.GetTitle();
		}
	}
	public override string GetDescription()
	{
		if (this.MyEmpire != null && this.DiplomaticContract != null)
		{
			return this.GetLocalizedNotificationText("Description");
		}
		else
		{
			return base.GetDescription();
		}
	}
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// ------ Base --------
		base.SerializeElements(serializer, versionProvider);

		// Only the GUID is stored; the DiplomaticContract getter resolves the contract from it
		// after loading.
		this.diplomaticContractGUID = serializer.SerializeElement<GameEntityGUID>("DiplomaticContractGUID", this.diplomaticContractGUID);
	}
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// ------ Base --------
		base.SerializeAttributes(serializer, versionProvider);

		this.PreviousState = serializer.SerializeAttribute<StaticString>("PreviousState", this.PreviousState);
		this.empireGUID = serializer.SerializeAttribute<GameEntityGUID>("EmpireGUID", this.empireGUID);
	}
	#endregion

	#region *** Private Members ***
	/// <summary>
	/// Builds a localization key from a prefix chosen by gift status, method and state, plus the
	/// suffix, e.g. "%NotificationDiplomaticContractSigned" + "Title". It returns an empty string
	/// for states not listed, such as a Negotiation contract in another state.
	/// </summary>
	private string GetLocalizedNotificationText(string suffix)
	{
		Gui.AssertNotNull(this.MyEmpire);
		Gui.AssertNotNull(this.GuiEmpireWhichProposes);
		Gui.AssertNotNull(this.GuiEmpireWhichReceives);
		// Gifts are handled before the method and state switch. When MyEmpire is the receiver the
		// text names the proposer, otherwise the outward key names the receiver.
		if (this.DiplomaticContract.IsGift)
		{
			if (this.MyEmpire.Index == this.GuiEmpireWhichReceives.Index)
			{
				return Gui.Localize("%NotificationDiplomaticContractGift" + suffix, new[] { this.GuiEmpireWhichProposes.GetLeaderName(this.GuiEmpireWhichReceives.Empire, false, true, true, false, "%EmpireYouTitle") });
			}
			else
			{
				return Gui.Localize("%NotificationDiplomaticContractGiftOutward" + suffix, new[] { this.GuiEmpireWhichReceives.GetLeaderName(this.GuiEmpireWhichProposes.Empire, false, true, true, false, "%EmpireYouTitle") });
			}
		}
		DiplomaticContract.PropositionMethod propositionMethod = this.DiplomaticContract.GetPropositionMethod();
		DiplomaticContractState state = this.DiplomaticContract.State;
		switch (propositionMethod)
		{
			// ----- Declaration
			case DiplomaticContract.PropositionMethod.Declaration:
				// Declarations use one key regardless of state and name the proposer as seen from
				// MyEmpire.
				return Gui.Localize("%NotificationDiplomaticContractDeclared" + suffix, new[] { this.GuiEmpireWhichProposes.GetLeaderName(this.MyEmpire, false, true, true, false, "%EmpireYouTitle") });
			// ----- Negotiation
			case DiplomaticContract.PropositionMethod.Ultimatum:
			case DiplomaticContract.PropositionMethod.Negotiation:
				switch (state)
				{
					case DiplomaticContractState.Proposed:
						// A pending proposal names the proposer; answered states below name the
						// receiver, who gave the answer.
						return Gui.Localize("%NotificationDiplomaticContractProposed" + suffix, new[] { this.GuiEmpireWhichProposes.GetLeaderName(this.MyEmpire, false, true, true, false, "%EmpireYouTitle") });
					case DiplomaticContractState.Signed:
						return Gui.Localize("%NotificationDiplomaticContractSigned" + suffix, new[] { this.GuiEmpireWhichReceives.GetLeaderName(this.MyEmpire, false, true, true, false, "%EmpireYouTitle") });
					case DiplomaticContractState.Refused:
						return Gui.Localize("%NotificationDiplomaticContractRefused" + suffix, new[] { this.GuiEmpireWhichReceives.GetLeaderName(this.MyEmpire, false, true, true, false, "%EmpireYouTitle") });
					case DiplomaticContractState.Ignored:
						return Gui.Localize("%NotificationDiplomaticContractIgnored" + suffix, new[] { this.GuiEmpireWhichReceives.GetLeaderName(this.MyEmpire, false, true, true, false, "%EmpireYouTitle") });
				}
				break;
		}
		return string.Empty;
	}
	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Only the finished-turn client state flips the flag, and nothing here sets it back to
		// false.
		if (e.GameClientStateType == typeof(GameClientState_Turn_Finished))
		{
			this.CanForceDismiss = true;
		}
	}
	#endregion
}
