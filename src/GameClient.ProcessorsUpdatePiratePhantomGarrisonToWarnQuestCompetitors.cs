/*
 * Manages the client side of a Steam peer-to-peer game connection and applies several kinds of
 * server orders to local game state. OnSteamGameServerReady creates the networking proxy and
 * message box and subscribes to the client service's P2P events. Disconnect uses those objects to
 * cancel the auth ticket, close the P2P session and post a DisconnectedFromServer state change.
 * Every change of GameClientConnectionState goes through one setter, which raises the change
 * event. The order processors are coroutines that do all their work at once and then end. The
 * quest processor takes a snapshot of each quest before running its instructions, then compares
 * against it to choose which events to raise.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Event;

#endregion

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	public SteamID SteamIDServer { get; private set; }

	public GlobalClientGameTimer GlobalGameTimer { get; private set; }

	public EndTurnClientGameTimer EndTurnTimer { get; private set; }

	public event GameClient.ProcessingOrderEventHandler OnProcessingOrder;

	public event GameClient.SendingMessageToServerEventHandler OnSendingMessageToServer;

	public event EventHandler<GameClientConnectionStateChangeEventArgs> GameClientConnectionStateChange;

	/// <summary>
	/// Creates the proxy and the message box that sends through it, then hooks the P2P request and
	/// connect-fail handlers. Disconnect later uses both objects to send the leave message and
	/// close the session, so this must have run first.
	/// </summary>
	public void OnSteamGameServerReady()
	{
		this.steamNetworkingProxy = new SteamNetworkingProxy(SteamAPI.SteamNetworking, false);
		this.MessageBox = new Cyrotor.Unity.Messaging.MessageBox(this.steamNetworkingProxy);
		this.clientService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<ISteamClientService>();
		// Both subscriptions below dereference Target, so the weak reference must have resolved to
		// a live service.
		Assert(this.clientService.IsAlive && this.clientService.Target != null);
		this.clientService.Target.ClientP2PSessionRequest += this.ISteamClientService_P2PSessionRequest;
		this.clientService.Target.ClientP2PSessionConnectFail += this.ISteamClientService_P2PSessionConnectFail;
	}

	/// <summary>
	/// True as soon as orderQueue holds at least one entry.
	/// </summary>
	public bool HasPendingOrders
	{
		get
		{
			return 0 < this.orderQueue.Count;
		}
	}

	public bool Disconnecting { get; private set; }

	/// <summary>
	/// Every path posts a GameClientState_DisconnectedFromServer change carrying the state, reason,
	/// error code, save descriptor and session to join. The one exception is the early return for
	/// an already disconnected client.
	/// </summary>
	public void Disconnect(GameDisconnectionReason reason = GameDisconnectionReason.Default, int errorCode = 0, GameSaveDescriptor gameSaveDescriptor = null, SteamID sessionToJoin = null)
	{
		this.Disconnecting = true;
		// When the hosting player leaves, the lobby is flagged as migrating before any teardown
		// happens.
		if (reason == GameDisconnectionReason.HostLeft && this.Session.IsHosting)
		{
			this.Session.SetLobbyData(LobbyData.GameIsMigrating, true);
		}
		// With SessionMode at its default value, all Steam teardown is skipped. The client goes
		// straight to DisconnectedFromServer and the change is posted.
		if (this.Session.SessionMode == default(SessionMode))
		{
			this.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;
			base.PostStateChange(typeof(GameClientState_DisconnectedFromServer), new object[]
			{
				this.GameClientConnectionState,
				reason,
				errorCode,
				gameSaveDescriptor,
				sessionToJoin
			});
			return;
		}
		// Repeated calls after disconnection do nothing, except that a TimedOut reason still falls
		// through and posts the state change again.
		if (this.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer && reason != GameDisconnectionReason.TimedOut)
		{
			return;
		}
		Log("Disconnecting...", new object[0]);
		// Cancelling the ticket drops the state back to ConnectedToServer, from which the P2P close
		// below and the move to DisconnectedFromServer follow.
		bool authTicketCancelled = false;
		// The ticket is cancelled only when a non-zero handle is held. In AuthenticatedToServer
		// with a handle of 0, the check below fails, so the session is not closed and the post
		// carries AuthenticatedToServer.
		if (this.GameClientConnectionState == GameClientConnectionState.AuthenticatingToServer || this.GameClientConnectionState == GameClientConnectionState.AuthenticatedToServer)
		{
			if (this.authTicketHandle != 0U)
			{
				Log("[Auth] Cancelling auth ticket #{0}...", new object[]
				{
					this.authTicketHandle
				});
				SteamUser steamUser = SteamAPI.SteamUser;
				steamUser.CancelAuthTicket(this.authTicketHandle);
				this.authTicketHandle = 0U;
				this.GameClientConnectionState = GameClientConnectionState.ConnectedToServer;
				authTicketCancelled = true;
			}
		}
		// The P2P session is closed only after a ticket cancellation or from a state that never
		// authenticated. A client already in ConnectedToServer without a ticket being cancelled
		// here skips this block and keeps its state.
		if (authTicketCancelled || this.GameClientConnectionState == GameClientConnectionState.UnConnected || this.GameClientConnectionState == GameClientConnectionState.ConnectingToServer || this.GameClientConnectionState == GameClientConnectionState.AuthenticationHasFailed)
		{
			if (this.SteamIDServer != null && this.SteamIDServer.IsValid)
			{
				Log("Closing P2PSession with server...", new object[0]);
				// The leave message goes out only for a voluntary leave, and before the session is
				// closed.
				if (reason == GameDisconnectionReason.ClientLeft)
				{
					Message message = new GameClientLeaveMessage();
					this.MessageBox.SendMessage(ref message, new SteamID[0]);
				}
				this.steamNetworkingProxy.CloseP2PSessionWithUser(this.SteamIDServer);
			}
			this.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;
		}
		if (this.SteamIDServer != null)
		{
			// The server id is stored in the static Session field whenever it is non-null, even if
			// it is not valid.
			Cyrotor.Unity.Session.Session.IgnoreP2PSessionConnectFail = this.SteamIDServer;
		}
		Log("Disconnected!", new object[0]);
		base.PostStateChange(typeof(GameClientState_DisconnectedFromServer), new object[]
		{
			this.GameClientConnectionState,
			reason,
			errorCode,
			gameSaveDescriptor,
			sessionToJoin
		});
	}

	public GameClientConnectionState GameClientConnectionState
	{
		get
		{
			return this.connectionState;
		}
		// Assigning the current value is silent, so only real transitions raise
		// GameClientConnectionStateChange.
		protected set
		{
			if (this.connectionState != value)
			{
				this.connectionState = value;
				this.OnGameClientConnectionStateChange(new GameClientConnectionStateChangeEventArgs(this.connectionState));
			}
		}
	}

	public ReadOnlyCollection<Cyrotor.Unity.Game.Orders.Order> ReadOnlyOrderHistory { get; private set; }

	private Cyrotor.WeakReference<IOrderPolicyService> OrderPolicyService { get; set; }

	/// <summary>
	/// Resolves the service again when the cached reference is null or its target has been
	/// collected. A null stored through the setter is therefore replaced on the next read.
	/// </summary>
	private Cyrotor.WeakReference<IPlayerRepositoryService> PayerRepository
	{
		get
		{
			if (this.playerRepository == null || !this.playerRepository.IsAlive)
			{
				this.playerRepository = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IPlayerRepositoryService>();
				Assert(this.playerRepository.IsAlive && this.playerRepository.Target != null);
			}
			return this.playerRepository;
		}
		set
		{
			this.playerRepository = value;
		}
	}

	/// <summary>
	/// Passes the order's ship amounts, fleet, ship GUIDs and descriptor names straight to the
	/// pirates service, which is asserted to exist.
	/// </summary>
	private IEnumerator UpdatePiratePhantomGarrisonProcessor(OrderUpdatePiratePhantomGarrison order)
	{
		IPiratesManagementService service = Cyrotor.Unity.Framework.Services.GetService<IPiratesManagementService>();
		global::Game.AssertNotNull(service);
		service.ClientUpdatePiratePhantomGarrison(order.ShipAmountsByName, order.FleetGUID, order.ShipGUIDs, order.DescriptorNames);
		yield break;
	}

	/// <summary>
	/// Two passes over QuestGUIDs. The first records each quest's step state and participant-active
	/// flag and then runs the matching instructions. The second compares the new values with that
	/// record to pick events, which is why the record is taken before the instructions run.
	/// </summary>
	private IEnumerator UpdateQuestsProcessor(OrderUpdateQuests order)
	{
		Dictionary<GameEntityGUID, Pair<QuestStepState, bool>> questUpdatedInfos = new Dictionary<GameEntityGUID, Pair<QuestStepState, bool>>();
		IQuestRepositoryService questRepository = Cyrotor.Unity.Framework.Services.GetService<IQuestRepositoryService>();
		if (questRepository != null)
		{
			for (int questGUIDIndex = 0; questGUIDIndex < order.QuestGUIDs.Length; questGUIDIndex++)
			{
				GameEntityGUID questGUID = order.QuestGUIDs[questGUIDIndex];
				if (!questGUID.IsValid)
				{
					Diagnostics.LogError("The quest entity guid should be valid.");
				}
				else
				{
					if (questRepository != null)
					{
						Quest quest;
						if (questRepository.TryGetValue(questGUID, out quest))
						{
							QuestStepState questCurrentStepState = quest.GetCurrentStep().StepState;
							bool questIsParticipatingActive = quest.IsParticipantActive;
							// Dictionary.Add throws if the same GUID appears twice in QuestGUIDs.
							questUpdatedInfos.Add(questGUID, new Pair<QuestStepState, bool>(questCurrentStepState, questIsParticipatingActive));
							for (int questInstructionIndex = 0; questInstructionIndex < order.QuestInstructions.Length; questInstructionIndex++)
							{
								QuestInstruction questInstruction = order.QuestInstructions[questInstructionIndex];
								// An instruction runs on a quest only if its EmpireIndexes
								// contains the quest's empire. For example, indexes {0, 2} run on
								// a quest of empire 2 but skip a quest of empire 1.
								if (Array.Exists<int>(questInstruction.EmpireIndexes, (int empireIndex) => empireIndex == quest.EmpireIndex))
								{
									questInstruction.Execute(quest);
								}
							}
						}
					}
				}
			}
			IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
			IGuiNotificationService notificationService = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationService>();
			// Without the event service, instructions have still been applied but no quest events
			// or NotifyQuestUpdated calls happen. Without the notification service, the
			// choice-ended event is never raised.
			if (eventService != null)
			{
				for (int questGUIDIndex = 0; questGUIDIndex < order.QuestGUIDs.Length; questGUIDIndex++)
				{
					GameEntityGUID questGUID = order.QuestGUIDs[questGUIDIndex];
					if (questGUID.IsValid)
					{
						if (questRepository != null)
						{
							Quest quest;
							if (questRepository.TryGetValue(questGUID, out quest))
							{
								// The indexer throws unless the first pass recorded this GUID, so
								// the repository lookup must succeed for the same GUIDs in both
								// passes.
								Pair<QuestStepState, bool> questUpdatedInfo = questUpdatedInfos[questGUID];
								QuestStepState questPreviousStepState = questUpdatedInfo.First;
								bool questPreviousIsParticipatingActive = questUpdatedInfo.Second;
								QuestStepState questCurrentStepState = quest.GetCurrentStep().StepState;
								bool questCurrentIsParticipatingActive = quest.IsParticipantActive;
								Empire empire = this.Game.Empires[quest.EmpireIndex];
								eventService.Notify(new EventQuestUpdated(empire, quest));
								quest.NotifyQuestUpdated();
								// Participant activation takes precedence, and the choice-ended
								// check runs only when it did not fire. Narrative event quests
								// raise neither event, because both branches exclude that
								// category.
								if (!questPreviousIsParticipatingActive && questCurrentIsParticipatingActive && quest.Category != QuestDefinition.CategoryNarrativeEvent)
								{
									eventService.Notify(new EventQuestParticipantActivated(empire, quest, quest.GetCurrentStep()));
								}
								else if (questCurrentStepState == QuestStepState.ExecutingObjectives || questCurrentStepState == QuestStepState.Finished)
								{
									// For example, a step moving from WaitingForChoice to
									// ExecutingObjectives raises EventQuestChoiceEnded, unless the
									// player already has a NotificationQuestBegun for this quest.
									if (questPreviousStepState == QuestStepState.WaitingForChoice || questPreviousStepState == QuestStepState.ChoiceValidated)
									{
										if (notificationService != null)
										{
											bool isAlreadyNotified = false;
											List<GuiNotification> notifications = notificationService.GetPlayerEmpireGuiNotifications();
											// The loop stops at the first matching notification.
											for (int notificationIndex = 0; notificationIndex < notifications.Count && !isAlreadyNotified; notificationIndex++)
											{
												GuiNotification notification = notifications[notificationIndex];
												NotificationQuestBegun notificationQuestBegun = notification as NotificationQuestBegun;
												if (notificationQuestBegun != null && notificationQuestBegun.Quest == quest)
												{
													isAlreadyNotified = true;
												}
											}
											if (!isAlreadyNotified && quest.Category != QuestDefinition.CategoryNarrativeEvent)
											{
												eventService.Notify(new EventQuestChoiceEnded(empire, quest, quest.GetCurrentStep()));
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// A null or empty operation list returns at once, and influence is not recomputed either.
	/// </summary>
	private IEnumerator UpdateVisibilityProcessor(OrderUpdateVisibility order)
	{
		if (order.Operations == null || order.Operations.Count == 0)
		{
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			LogError("UpdateVisibilityProcessor failed because the IGameEntityRepositoryService is null.", new object[0]);
			yield break;
		}
		for (int index = 0; index < order.Operations.Count; index++)
		{
			OrderUpdateVisibility.VisibilityOperation operation = order.Operations[index];
			IGameEntity gameEntity = null;
			// Unknown GUIDs and entities that are not IVisibleEntity are skipped without an error.
			if (gameEntityRepositoryService.TryGetValue(operation.GUID, out gameEntity))
			{
				IVisibleEntity visibleEntity = gameEntity as IVisibleEntity;
				if (visibleEntity != null)
				{
					visibleEntity.Visibility.SetLayer(operation.EmpireIndex, operation.Layer, false, true);
				}
			}
		}
		// A node goes to its influencer only once the owner has it exposed (UpdateNodeInfluence).
		IInfluenceService influenceService = Cyrotor.Unity.Framework.Services.GetService<IInfluenceService>();
		// Influence is recomputed once, after every layer has been set.
		if (influenceService != null)
		{
			influenceService.UpdateInfluence();
		}
		yield break;
	}

	/// <summary>
	/// All empire indexes are validated before any warning is sent, so either every listed empire
	/// is warned or none is.
	/// </summary>
	private IEnumerator WarnQuestCompetitorsProcessor(OrderWarnQuestCompetitors order)
	{
		IQuestManagementService questManagementService = Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();
		if (questManagementService == null)
		{
			global::Game.LogError("Order processor failed because the IQuestManagementService is not accessible.", new object[0]);
		}
		else
		{
			IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
			if (eventService == null)
			{
				global::Game.LogError("Order processor failed because there are no empire indexes", new object[0]);
			}
			else if (order.EmpireIndexes == null || order.EmpireIndexes.Length == 0)
			{
				global::Game.LogError("Order processor failed because there are no empire indexes", new object[0]);
			}
			else
			{
				Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
				if (gameService == null)
				{
					global::Game.LogError("Order processor failed because the game service is not available", new object[0]);
				}
				else
				{
					global::Game game = gameService.Game as global::Game;
					global::Game.AssertNotNull(game);
					for (int i = 0; i < order.EmpireIndexes.Length; i++)
					{
						// For example, with EmpiresCount 4 the indexes {1, 4} fail on 4, and
						// nothing is sent even to empire 1.
						if (order.EmpireIndexes[i] < 0 || order.EmpireIndexes[i] >= game.EmpiresCount)
						{
							global::Game.LogError("Order processor failed because an empire index is invalid", new object[0]);
							yield break;
						}
					}
					for (int j = 0; j < order.EmpireIndexes.Length; j++)
					{
						Empire empire = game.Empires[order.EmpireIndexes[j]];
						// The quest is looked up per empire by the shared instance id and passed
						// to the event as returned, together with RemainingTurns.
						Quest questForEmpire = questManagementService.GetQuestByInstanceIdAndEmpire(order.QuestInstanceId, empire.Index);
						eventService.Notify(new EventCompetitiveQuestWarning(empire, questForEmpire, order.RemainingTurns));
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Empties ordersHistory and logs that it was flushed.
	/// </summary>
	public void ClearOrderHistory()
	{
		this.ordersHistory.Clear();
		Log("Order history flushed.", new object[0]);
	}
}
