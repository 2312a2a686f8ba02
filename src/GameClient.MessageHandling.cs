/*
 * Handles the messages a game client receives from its server. ProcessMessage switches on the
 * message ID to update connection and authentication state, queue posted orders, apply state
 * changes, write downloaded saves, answer dump requests and refresh players, AI modes, chat and
 * timers. ProcessOrder is a coroutine that runs one order, records it in multiplayer, acknowledges
 * it to the server and raises its ticket. A session owner change leads to a disconnect. A
 * downloaded save is written only after IsPathInsideDirectory confirms that its path resolves
 * inside the chosen directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;

using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using ICSharpCode.SharpZipLib.BZip2;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// There is no default case, so message IDs not listed here are ignored by this override.
	/// </summary>
	protected override void ProcessMessage(ref IMessage message, ref Cyrotor.Interop.Steamworks.SteamID steamIDRemote)
	{
		switch (message.ID)
		{
			case (int)GameMessageType.GameServerInitiateConnectionResponse:
			{
				GameClient.Log("Got initiate connection response from server.");
				// The state becomes ConnectedToServer before the cast, so it changes even if the
				// message is not the expected response type.
				this.GameClientConnectionState = GameClientConnectionState.ConnectedToServer;
				GameServerInitiateConnectionResponseMessage gameServerInitiateConnectionResponseMessage = message as GameServerInitiateConnectionResponseMessage;
				if (gameServerInitiateConnectionResponseMessage != null)
				{
				}
				break;
			}
			case (int)GameMessageType.GameServerAuthTicketResponse:
			{
				GameServerAuthTicketResponseMessage gameServerAuthTicketResponseMessage = message as GameServerAuthTicketResponseMessage;
				GameClient.Assert(gameServerAuthTicketResponseMessage != null, "[Auth] Invalid message type. Expected GameServerAuthTicketResponseMessage.");
				// A response that names a different server than the session's is only logged and
				// otherwise ignored; 0 is printed when the session has no server ID.
				if (gameServerAuthTicketResponseMessage.SteamIDServer != this.Session.SteamIDServer)
				{
					GameClient.LogWarning("[Auth] Received a AuthTicketResponse from another game (myGame=0x{0:x}, otherGame=0x{1:x}). Ignoring...", new object[]
					{
						(this.Session.SteamIDServer != null) ? (ulong)this.Session.SteamIDServer : 0uL,
						gameServerAuthTicketResponseMessage.SteamIDServer
					});
				}
				else
				{
					Cyrotor.Interop.Steamworks.EAuthSessionResponse response = gameServerAuthTicketResponseMessage.Response;
					// OK moves the client to AuthenticatedToServer; each listed failure code logs
					// and disconnects with AuthFailure; any other code throws out of
					// ProcessMessage.
					if (response != Cyrotor.Interop.Steamworks.EAuthSessionResponse.k_EAuthSessionResponseOK)
					{
						if (response != Cyrotor.Interop.Steamworks.EAuthSessionResponse.k_EAuthSessionResponseUserNotConnectedToSteam &&
							response != Cyrotor.Interop.Steamworks.EAuthSessionResponse.k_EAuthSessionResponseNoLicenseOrExpired &&
							response != Cyrotor.Interop.Steamworks.EAuthSessionResponse.k_EAuthSessionResponseVACBanned &&
							response != Cyrotor.Interop.Steamworks.EAuthSessionResponse.k_EAuthSessionResponseLoggedInElseWhere &&
							response != Cyrotor.Interop.Steamworks.EAuthSessionResponse.k_EAuthSessionResponseVACCheckTimedOut &&
							response != Cyrotor.Interop.Steamworks.EAuthSessionResponse.k_EAuthSessionResponseAuthTicketCanceled &&
							response != Cyrotor.Interop.Steamworks.EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalidAlreadyUsed &&
							response != Cyrotor.Interop.Steamworks.EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalid)
						{
							throw new ArgumentOutOfRangeException();
						}
						// The code is printed as four hex digits, so a response of 5 shows as
						// 0x0005.
						Cyrotor.Diagnostics.LogWarning("[Auth]  Received an auth ticket response from server. It's a failure (error: 0x{0:x4}).", (int)gameServerAuthTicketResponseMessage.Response);
						this.Disconnect(GameDisconnectionReason.AuthFailure, 0, null, null);
					}
					else
					{
						GameClient.Log("[Auth] Received an auth ticket response from server, we're good to go :)");
						this.GameClientConnectionState = GameClientConnectionState.AuthenticatedToServer;
						break;
					}
				}
				break;
			}
			case (int)GameMessageType.GameServerPostOrder:
			{
				GameServerPostOrderMessage gameServerPostOrderMessage = message as GameServerPostOrderMessage;
				Cyrotor.Unity.Game.Orders.Order postedOrder = gameServerPostOrderMessage.Order;
				global::Game.AssertNotNull(postedOrder);
				// Posted orders are only queued here; they are not processed inside the message
				// handler.
				this.orderQueue.Enqueue(postedOrder);
				break;
			}
			case (int)GameMessageType.GameServerPostOrderResponse:
			{
				GameServerPostOrderResponseMessage gameServerPostOrderResponseMessage = message as GameServerPostOrderResponseMessage;
				// The server's verdict is raised against the ticket number carried by the echoed
				// order.
				this.OnTicketRaised(gameServerPostOrderResponseMessage.Order.TicketNumber, gameServerPostOrderResponseMessage.Response, gameServerPostOrderResponseMessage.Order);
				break;
			}
			case (int)GameMessageType.GameServerPostStateChange:
			{
				GameServerPostStateChangeMessage gameServerPostStateChangeMessage = message as GameServerPostStateChangeMessage;
				try
				{
					Type type = Type.GetType(gameServerPostStateChangeMessage.AssemblyQualifiedName);
					// Only the simple type names are compared, so a target state whose name
					// matches the current state's is treated as already active and no transition
					// is posted.
					if (type.Name != this.FiniteStateMachine.CurrentState.GetType().Name)
					{
						base.PostStateChange(type, new object[0]);
					}
				}
				catch
				{
					throw;
				}
				break;
			}
			case (int)GameMessageType.GameServerDownloadGameResponse:
			{
				// A hosting client ignores download responses; the return leaves ProcessMessage
				// entirely.
				if (this.Session.IsHosting)
				{
					return;
				}
				IGameSerializationService gameSerializationService = Cyrotor.Unity.Framework.Services.GetService<IGameSerializationService>();
				if (gameSerializationService != null)
				{
					GameClient.Log("Download game message has been acknowledged by server.");
					GameServerDownloadGameResponseMessage gameServerDownloadGameResponseMessage = message as GameServerDownloadGameResponseMessage;
					if (gameServerDownloadGameResponseMessage != null && gameServerDownloadGameResponseMessage.Binary != null)
					{
						GameClient.Log("Download game message has been responded to by server.");
						string directoryPath = string.Empty;
						string fileExtension = string.Empty;
						string saveFileName = string.Empty;
						ILocalizationService localizationService = Cyrotor.Unity.Framework.Services.GetService<ILocalizationService>();
						GameClientDownloadGameMessage.SaveType requestedSaveType = gameServerDownloadGameResponseMessage.RequestedSaveType;
						// Each save type picks a directory, a base name and the ".sav" extension;
						// the initial state goes to the temp directory, and the other types go to
						// the current save directory.
						if (requestedSaveType != GameClientDownloadGameMessage.SaveType.InitialGameState)
						{
							if (requestedSaveType == GameClientDownloadGameMessage.SaveType.LastAutoSave)
							{
								directoryPath = GameApplication.CurrentGameSaveDirectory;
								saveFileName = "AutoSave";
								fileExtension = ".sav";
								// The number returned by the serialization service is appended to
								// the base name, so a result of 3 gives "AutoSave 3".
								int autoSaveNumber = gameSerializationService.ProcessIncremental(directoryPath, saveFileName);
								saveFileName = string.Format("{0} {1}", saveFileName, autoSaveNumber);
							}
							else if (requestedSaveType == GameClientDownloadGameMessage.SaveType.OnUserRequest)
							{
								directoryPath = GameApplication.CurrentGameSaveDirectory;
								saveFileName = gameServerDownloadGameResponseMessage.Title;
								fileExtension = ".sav";
							}
							else
							{
								if (requestedSaveType != GameClientDownloadGameMessage.SaveType.Victory)
								{
									// Any save type other than the four handled here throws and
									// aborts the message.
									throw new ArgumentOutOfRangeException();
								}
								directoryPath = GameApplication.CurrentGameSaveDirectory;
								saveFileName = gameServerDownloadGameResponseMessage.Title;
								fileExtension = ".sav";
								// A title beginning with "%" is treated as a localization key,
								// with the given English text as the fallback.
								if (localizationService != null && saveFileName.StartsWith("%"))
								{
									saveFileName = localizationService.Localize(saveFileName, "Game ended at turn $Turn", null);
								}
								// Any {0} in the title receives the current turn, so "Victory {0}"
								// at turn 42 becomes "Victory 42".
								saveFileName = string.Format(saveFileName, this.Game.Turn.ToString());
							}
						}
						else
						{
							directoryPath = Cyrotor.Unity.Framework.Application.TempDirectory;
							saveFileName = "%DownloadSaveFileName";
							fileExtension = ".sav";
						}
						// This second pass localizes any name that still begins with "%", such as
						// the temp download name or a user title, falling back to "QuickSave".
						if (localizationService != null && saveFileName.StartsWith("%"))
						{
							saveFileName = localizationService.Localize(saveFileName, "QuickSave", null);
						}
						// The extension is appended after Combine, so a name "Save" in directory D
						// yields D/Save.sav.
						string saveFilePath = Path.Combine(directoryPath, saveFileName) + fileExtension;
						// The name comes from the server; a title containing ".." or a rooted path
						// could resolve outside the directory, so such names are logged and
						// nothing is written.
						if (!GameClient.IsPathInsideDirectory(saveFilePath, directoryPath))
						{
							Network.LogError("Downloaded game file name '{0}' does not resolve inside the save directory.", new object[]
							{
								saveFileName
							});
							break;
						}
						File.WriteAllBytes(saveFilePath, gameServerDownloadGameResponseMessage.Binary);
						GameClient.Log("Game saved @ '{0}'", new object[]
						{
							saveFilePath
						});
						// The descriptor is read back from the file just written and becomes the
						// service's current save descriptor.
						GameSaveDescriptor gameSaveDescriptor = gameSerializationService.RetrieveGameSaveDescriptor(saveFilePath);
						gameSerializationService.GameSaveDescriptor = gameSaveDescriptor;
					}
				}
				break;
			}
			case (int)GameMessageType.GameServerDownloadGameFailure:
				Network.LogError("DownloadGameFailure", new object[0]);
				break;
			case (int)GameMessageType.GameServerDownloadDumpRequest:
			{
				GameServerDownloadDumpRequestMessage gameServerDownloadDumpRequestMessage = message as GameServerDownloadDumpRequestMessage;
				if (gameServerDownloadDumpRequestMessage != null)
				{
					this.SendDumpFileToServer(gameServerDownloadDumpRequestMessage.Turn, gameServerDownloadDumpRequestMessage.Tag);
				}
				break;
			}
			case (int)GameMessageType.GameServerPlayerUpdate:
			{
				GameServerPlayerUpdateMessage gameServerPlayerUpdateMessage = message as GameServerPlayerUpdateMessage;
				if (gameServerPlayerUpdateMessage != null)
				{
					// -1 marks the empire index as unknown until one of the two lookups below
					// finds it.
					int playerEmpireIndex = -1;
					if (this.Game != null && this.Game.HasBeenInitialized)
					{
						this.ProcessPlayerUpdateMessage(gameServerPlayerUpdateMessage);
						// The player repository is consulted only once the game is initialized;
						// otherwise the lobby slot index is used as the fallback.
						Player playerBySteamID = this.PayerRepository.Target.GetPlayerBySteamID(gameServerPlayerUpdateMessage.SteamIDUser);
						playerEmpireIndex = ((playerBySteamID != null) ? playerBySteamID.Empire.Index : -1);
					}
					if (playerEmpireIndex == -1)
					{
						LobbySlot bySteamID = this.Session.GetBySteamID(gameServerPlayerUpdateMessage.SteamIDUser);
						if (bySteamID != null)
						{
							playerEmpireIndex = bySteamID.Index;
							GameClient.Log("Empire index unset. Retrieved #{0} from lobby slot.", new object[]
							{
								playerEmpireIndex
							});
						}
						else
						{
							GameClient.LogWarning("Empire index unset. Could not be retrieved from lobbySlot.", new object[0]);
						}
					}
					if (playerEmpireIndex >= 0)
					{
						// Progress is recorded only for a resolved index, using just the type name
						// taken from the assembly-qualified name.
						Cyrotor.Diagnostics.MultiplayerProgress.SetProgress(gameServerPlayerUpdateMessage.SteamIDUser, playerEmpireIndex, gameServerPlayerUpdateMessage.AssemblyQualifiedName.TypeNameFromAssemblyQualifiedName());
					}
				}
				break;
			}
			case (int)GameMessageType.GameServerAIExecutionModeMessage:
			{
				GameServerAIExecutionModeMessage gameServerAIExecutionModeMessage = message as GameServerAIExecutionModeMessage;
				GameClient.AssertNotNull(gameServerAIExecutionModeMessage);
				IPlayerRepositoryService playerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerRepositoryService>();
				// The repository may be missing when joining a game already in progress; the
				// message is then dropped with a warning.
				if (playerRepositoryService == null)
				{
					GameClient.LogWarning("Could not process AIExecutionMode message. Client has no IPlayerRepositoryService (probably joining a game in progress).", new object[0]);
				}
				else
				{
					Player playerByEmpireIndex = playerRepositoryService.GetPlayerByEmpireIndex(gameServerAIExecutionModeMessage.EmpireIndex);
					if (playerByEmpireIndex != null)
					{
						playerByEmpireIndex.AiExecutionMode = gameServerAIExecutionModeMessage.AIExecutionMode;
						MajorEmpire majorEmpire = playerByEmpireIndex.Empire as MajorEmpire;
						if (majorEmpire != null)
						{
							// Normal and Slave both mean human control, and only AIControlled sets
							// the flag; other modes leave it unchanged, while modifiers are
							// refreshed in every case.
							switch (playerByEmpireIndex.AiExecutionMode)
							{
								case Cyrotor.AI.Common.AIPlayerExecutionMode.Normal:
								case Cyrotor.AI.Common.AIPlayerExecutionMode.Slave:
									majorEmpire.IsControlledByAI = false;
									break;
								case Cyrotor.AI.Common.AIPlayerExecutionMode.AIControlled:
									majorEmpire.IsControlledByAI = true;
									break;
							}
							majorEmpire.UpdateGameModifiers(this.Game);
						}
					}
				}
				break;
			}
			case (int)GameMessageType.GameServerChat:
			{
				GameServerChatMessage gameServerChatMessage = message as GameServerChatMessage;
				IChatClientService chatClientService = Services.GetService<IChatClientService>();
				if (gameServerChatMessage != null && chatClientService != null)
				{
					// The sender's options are kept and ScopeNetwork is added to them; no
					// recipient is passed.
					chatClientService.PostMessage(new ChatMessage(gameServerChatMessage.Sender, null, gameServerChatMessage.Text, gameServerChatMessage.Option | ChatMessageOption.ScopeNetwork));
				}
				break;
			}
			case (int)GameMessageType.GameServerUpdateGlobalTimer:
			{
				GameServerUpdateGlobalTimerMessage gameServerUpdateGlobalTimerMessage = message as GameServerUpdateGlobalTimerMessage;
				GameClient.AssertNotNull(gameServerUpdateGlobalTimerMessage);
				GlobalGameTimer.ProcessUpdateMessage(gameServerUpdateGlobalTimerMessage);
				break;
			}
			case (int)GameMessageType.GameServerUpdateEndTurnTimer:
			{
				GameServerUpdateEndTurnTimerMessage gameServerUpdateEndTurnTimerMessage = message as GameServerUpdateEndTurnTimerMessage;
				GameClient.AssertNotNull(gameServerUpdateEndTurnTimerMessage);
				// The end-turn timer is updated first, and the updated timer is then pushed to the
				// end-turn service when that service and its target exist.
				this.EndTurnTimer.ProcessUpdateMessage(gameServerUpdateEndTurnTimerMessage);
				if (this.endTurnService != null && this.endTurnService.Target != null)
				{
					this.endTurnService.Target.ChangeEndTurnTime(this.EndTurnTimer);
				}
				break;
			}
		}
	}

	protected virtual void OnGameClientConnectionStateChange(GameClientConnectionStateChangeEventArgs e)
	{
		// The handler is invoked only when at least one subscriber exists.
		if (this.GameClientConnectionStateChange != null)
		{
			this.GameClientConnectionStateChange(this, e);
		}
	}

	protected override void Session_SessionChange(object sender, SessionChangeEventArgs e)
	{
		// The base handler always runs first; only an owner change is handled further here.
		base.Session_SessionChange(sender, e);
		SessionChangeAction action = e.Action;
		if (action != SessionChangeAction.OwnerChange)
		{
			return;
		}
		GameClient.Log("Owner changed, server is dead in the water, disconnecting...");
		// The lobby's GameHasEnded flag, false when absent, decides between a GameHasEnded
		// disconnect and a HostLeft disconnect.
		if (this.Session.GetLobbyData<bool>(LobbyData.GameHasEnded, false))
		{
			GameClient.Log("... but the game has ended.");
			this.Disconnect(GameDisconnectionReason.GameHasEnded, 0, null, null);
		}
		else
		{
			this.Disconnect(GameDisconnectionReason.HostLeft, 256, null, null);
		}
	}

	/// <summary>
	/// Runs as a coroutine: outside single-player mode the order is added to the history, then it
	/// is processed, acknowledged and its ticket raised as Processed.
	/// </summary>
	private IEnumerator ProcessOrder(Cyrotor.Unity.Game.Orders.Order order)
	{
		if (this.Session.SessionMode != SessionMode.Single)
		{
			this.ordersHistory.Add(order);
		}
		// Orders of the Order type resolved here are routed to the empire at their EmpireIndex;
		// any other order is looked up by its exact runtime type.
		if (order is Order)
		{
			Empire empire = this.Game.Empires[((Order)order).EmpireIndex];
			yield return empire.ProcessOrder(order);
		}
		else
		{
			OrderProcessorInfo orderProcessorInfo;
			// An order type with no registered processor is not processed but is still
			// acknowledged and ticketed below.
			if (orderProcessorInfoByType.TryGetValue(order.GetType(), out orderProcessorInfo))
			{
				yield return orderProcessorInfo.Process(order);
			}
		}
		// The acknowledgement carries the order's serial so the server can match it to the posted
		// order.
		Cyrotor.Unity.Messaging.Message aknowledge = new GameClientPostOrderResponseMessage(order.Serial);
		this.SendMessageToServer(ref aknowledge);
		this.OnTicketRaised(order.TicketNumber, PostOrderResponse.Processed, order);
		yield break;
	}

	private bool CanExecuteEndTurn()
	{
		// End turn is allowed only when a game exists and the state machine is in the main turn
		// state.
		return this.Game != null && this.FiniteStateMachine.CurrentState is GameClientState_Turn_Main;
	}

	/// <summary>
	/// Both paths are resolved to full paths before comparing, so ".." segments and relative forms
	/// cannot slip past a plain prefix test.
	/// </summary>
	private static bool IsPathInsideDirectory(string path, string directoryPath)
	{
		// An empty or null directory stands for the current directory.
		string fullDirectory = Path.GetFullPath(string.IsNullOrEmpty(directoryPath) ? "." : directoryPath);
		if (!fullDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullDirectory.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
		{
			// The trailing separator stops a sibling with the same prefix from matching; "/saves"
			// must not accept "/saves2/x.sav".
			fullDirectory += Path.DirectorySeparatorChar;
		}
		string fullPath = Path.GetFullPath(path);
		// The comparison is ordinal and therefore case-sensitive.
		return fullPath.StartsWith(fullDirectory, StringComparison.Ordinal);
	}

	/// <summary>
	/// The dump name is the requested turn padded to three digits plus "TurnEnded". For example,
	/// turn 7 gives "007TurnEnded". Any exception, including an empty dump path, is logged and
	/// answered with a failure message instead of a response.
	/// </summary>
	private void SendDumpFileToServer(int turn, string tag)
	{
		try
		{
			IGameDiagnosticsService service = Cyrotor.Unity.Framework.Services.GetService<IGameDiagnosticsService>();
			// Network.Assert checks that the diagnostics service exists before it is used on the
			// next line.
			Network.Assert(service != null);
			string filePath = service.RetrieveDumpPath(string.Format("{0:D3}{1}", turn, "TurnEnded"));
			if(string.IsNullOrEmpty(filePath))
			{
				throw new FileNotFoundException();
			}
			string fileName = Path.GetFileName(filePath);
			byte[] fileData = File.ReadAllBytes(filePath);
			// Despite its name, this buffer receives the BZip2-compressed bytes written through
			// the stream.
			MemoryStream unconmpressedBuffer = new MemoryStream();
			BZip2OutputStream stream = new BZip2OutputStream(unconmpressedBuffer);
			stream.Write(fileData, 0, fileData.Length);
			stream.Flush();
			// Closing the compressor finishes the compressed data; ToArray still works on a
			// MemoryStream after it is closed.
			stream.Close();
			// The message carries the file name, the original uncompressed length and the
			// compressed bytes.
			Cyrotor.Unity.Messaging.Message dumpResponseMessage = new GameClientDownloadDumpResponseMessage(fileName, fileData.LongLength, unconmpressedBuffer.ToArray());
			unconmpressedBuffer.Close();
			this.SendMessageToServer(ref dumpResponseMessage);
		}
		catch(Exception e)
		{
			Network.LogError("Exception raised while sending dump to server: {0}\n{1}.", new object[]
			{
				e.Message, e.StackTrace
			});
			// Every failure, including a missing service, an empty path or an I/O error, is
			// answered with a failure message so the server is not left waiting.
			Cyrotor.Unity.Messaging.Message dumpFailureMessage = new GameClientDownloadDumpFailureMessage();
			this.SendMessageToServer(ref dumpFailureMessage);
		}
	}
}
