/*
 * Records each client's reported diagnostics turn and checksum on its player. When the
 * synchronization state switches to a checksum mismatch, it downloads the desynced human players'
 * dumps at once or asks the user first. Each received compressed dump is saved into a per-turn
 * folder, and the download overlay is updated until dumpFilesToGather files are present. The file
 * also keeps a GUID-keyed dictionary of server encounters with registration, lookup, enumeration
 * and a disposing clear. Its order preprocessors return false, after logging, when an order's
 * arguments fail validation, and true otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using System.IO;
using Path = System.IO.Path;
using ICSharpCode.SharpZipLib.BZip2;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game.Orders;
using System.Diagnostics;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
    /// <summary>
    /// Looks up the sender by Steam ID and replaces any earlier diagnostics info on that player
    /// with this turn, checksum and dumping method; an unknown sender is only logged.
    /// </summary>
    private void ProcessClientDiagnosticsInfoMessage(GameClientDiagnosticsInfoMessage message, SteamID steamIDRemote)
    {
        Log("[Dump] Received GameDiagnosticsInfo turn={0}, client=0x{1:x}, checksum=0x{2}.", new object[]
        {
            message.Turn,
            steamIDRemote.AccountID,
            message.Checksum
        });
        Player playerBySteamID = this.playerRepositoryService.Target.GetPlayerBySteamID(steamIDRemote);
        if (playerBySteamID != null)
        {
            playerBySteamID.GameDiagnosticsInfo = new GameDiagnosticsInfo(message.Turn, message.Checksum, message.DumpingMethod);
            return;
        }
        Network.LogError("Cannot found the player taht emitted this GameDiagnosticsInfo in the repository.", new object[0]);
    }

    /// <summary>
    /// Decompresses the BZip2 buffer into a file named filename inside the dump folder for the
    /// current turn and dumpGuid. Any exception, including the argument checks below, is logged and
    /// lowers dumpFilesToGather by one, so the overlay stops waiting for a file that will not
    /// arrive. OnUserDumpSaved runs whether the save worked or not.
    /// </summary>
    private void SaveUserDump(string filename, long uncompressedLength, byte[] buffer)
    {
        try
        {
            // The turn is padded to three digits, so turn 7 gives "DesyncReport.007." followed by
            // the GUID; OnUserDumpSaved rebuilds this same path and both must stay identical.
            string text = Path.Combine(GameApplication.DumpFilesDirectory, string.Format("DesyncReport.{0:D3}.{1}", this.Game.Turn, this.dumpGuid.ToString()));
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("The dump file name is empty.", "filename");
            }
            if (uncompressedLength < 0L)
            {
                throw new ArgumentOutOfRangeException("uncompressedLength");
            }
            // Trailing separators are stripped because Path.GetDirectoryName returns the parent
            // without one, and the ordinal comparison below would otherwise never match.
            string directory = Path.GetFullPath(text).TrimEnd(new char[]
            {
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar
            });
            // Resolving the combined path collapses ".." segments, so a name such as "../x"
            // resolves outside the folder and is rejected. A name with a subfolder such as "a/b"
            // is also rejected because its parent differs from the dump folder itself.
            string path = Path.GetFullPath(Path.Combine(text, filename));
            if (!string.Equals(Path.GetDirectoryName(path), directory, StringComparison.Ordinal))
            {
                throw new ArgumentException("The dump file name must not leave the dump folder.", "filename");
            }
            // File.Create overwrites an existing file with the same name in the folder.
            using (FileStream fileStream = File.Create(path))
            {
                MemoryStream memoryStream = new MemoryStream(buffer);
                BZip2InputStream bZip2InputStream = new BZip2InputStream(memoryStream);
                memoryStream.Flush();
                bZip2InputStream.Flush();
                byte[] copyBuffer = new byte[4096];
                // At most uncompressedLength bytes are written, in chunks of at most 4096. For
                // example, 10000 bytes are read as 4096, 4096 and 1808. A stream that ends early
                // stops the loop with a shorter file, and decompressed data past the length is
                // never written.
                long remaining = uncompressedLength;
                while (remaining > 0L)
                {
                    int read = bZip2InputStream.Read(copyBuffer, 0, (int)Math.Min((long)copyBuffer.Length, remaining));
                    if (read <= 0)
                    {
                        break;
                    }
                    fileStream.Write(copyBuffer, 0, read);
                    remaining -= read;
                }
                bZip2InputStream.Close();
                memoryStream.Close();
            }
        }
        catch (Exception ex)
        {
            Network.LogError("Exception raised while saving user's dump.", new object[0]);
            Network.LogException(ex);
            // Shrinks the expected total so the completion check in OnUserDumpSaved can still be
            // reached after a failed download.
            this.dumpFilesToGather--;
        }
        // Passing null makes OnUserDumpSaved rebuild the folder path from the current turn and
        // dumpGuid.
        OnUserDumpSaved(null);
    }

    /// <summary>
    /// Counts the files already in the turn's dump folder. At exactly two files, both paths are
    /// substituted as {0} and {1} into the configured argument format, and the merge tool is
    /// started when both settings are set. Once the count reaches dumpFilesToGather, the overlay
    /// hides and the counter resets to zero. Otherwise the overlay shows count + 1 of the total,
    /// e.g. one file saved out of three shows 2 of 3.
    /// </summary>
    private void OnUserDumpSaved(string path = null)
    {
        if (path == null)
        {
            path = Path.Combine(GameApplication.DumpFilesDirectory, string.Format("DesyncReport.{0:D3}.{1}", this.Game.Turn, this.dumpGuid.ToString()));
        }
        // The folder does not exist yet when the very first save failed before File.Create, so it
        // then counts as holding no files.
        string[] files = Directory.Exists(path) ? Directory.GetFiles(path) : new string[0];
        if (files.Length == 2)
        {
            string mergeToolPath = NetworkDebug.Instance.MergeToolPath;
            string mergeArgsFormat = NetworkDebug.Instance.MergeArgsFormat;
            if (!string.IsNullOrEmpty(mergeToolPath) && !string.IsNullOrEmpty(mergeArgsFormat))
            {
                string arguments = string.Format(mergeArgsFormat, files[0], files[1]);
                Process.Start(mergeToolPath, arguments);
            }
        }
        // Uses >= rather than == because failed saves lower dumpFilesToGather; a total of zero
        // also satisfies this at once and hides the overlay.
        if (files.Length >= dumpFilesToGather)
        {
			Gui.GuiService.GetWindow<GameOverlayWindow>(true).DownloadDumpsOverlayPanel.Hide();
			dumpFilesToGather = 0;
        }
        else
        {
			Gui.GuiService.GetWindow<GameOverlayWindow>(true).DownloadDumpsOverlayPanel.SetProperties(files.Length + 1, dumpFilesToGather);
        }
    }

	/// <summary>
	/// Publishes every new state to the lobby data as its name. A desync prompt follows only on a
	/// switch into ChecksumMismatch from Synchronized or Undefined, and at most once per turn. For
	/// example, a mismatch on turn 12 prompts, a later one on turn 12 does not, and one on turn 13
	/// does. ForceDownloadDumps skips the message box and downloads at once.
	/// </summary>
	private void ISynchronizationService_SynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e)
	{
		Network.Log("Synchronization state is '{0}'.", new object[]
		{
			e.SyncState
		});
        Session.SetLobbyData(LobbyData.GameSyncState, e.SyncState.ToString());
		if (e.SyncState == SynchronizationState.ChecksumMismatch)
		{
			if (e.LastSyncState == SynchronizationState.Synchronized || e.LastSyncState == SynchronizationState.Undefined)
			{
				if (lastDesyncNotifTurn < Game.Turn)
				{
                    // Set before downloading or showing the box, so a repeated mismatch on the
                    // same turn is ignored even if the user cancels.
                    lastDesyncNotifTurn = Game.Turn;
					if (NetworkDebug.Instance.ForceDownloadDumps)
					{
						DownloadAllDesyncHumanDumps();
					    return;
					}
					Gui.GuiService.ShowMessage("%DesyncDetectedDescription", MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(OnDesyncMessageValidated), "%DesyncDetectedTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
				}
			}
		}
	}

	/// <summary>
	/// Only an Ok result starts the download; Cancel or any other result leaves the desync without
	/// dumps.
	/// </summary>
	private void OnDesyncMessageValidated(object sender, MessageBoxResultEventArgs e)
	{
	    if (e.Result == MessageBoxResult.Ok)
	    {
	        DownloadAllDesyncHumanDumps();
	    }
	}

	/// <summary>
	/// Selects the Steam IDs of Graphical players whose own state is ChecksumMismatch; the array
	/// handed to DownloadDumps can be empty when none match.
	/// </summary>
	private void DownloadAllDesyncHumanDumps()
	{
	    DownloadDumps(
	        (from p in this.playerRepositoryService.Target
	         where p.Type == PlayerType.Graphical && p.SynchronizationState == SynchronizationState.ChecksumMismatch
	         select p.SteamID).ToArray<SteamID>());
	}

    public int ServerEncountersCount
    {
        get
        {
            return this.serverEncountersByGUID.Count;
        }
    }

    /// <summary>
    /// Counts registered encounters whose GetEncounter returns null, or whose encounter is not
    /// Finished and still reports IsInitialExecution. For example, one finished, one running on its
    /// initial execution and one without an encounter give 2. Null entries are skipped.
    /// </summary>
    public int ActiveServerEncountersCount
    {
        get
        {
            if (this.ServerEncountersCount == 0)
            {
                return 0;
            }
            int activeEncounterCount = 0;
            foreach (ServerEncounter serverEncounter in this.serverEncountersByGUID.Values)
            {
                if (serverEncounter != null)
                {
                    Encounter encounter = serverEncounter.GetEncounter();
                    if (encounter == null || (encounter.State != EncounterState.Finished && encounter.IsInitialExecution))
                    {
                        activeEncounterCount++;
                    }
                }
            }
            return activeEncounterCount;
        }
    }

    public bool TryGetValue(GameEntityGUID guid, out ServerEncounter serverEncounter)
    {
        return this.serverEncountersByGUID.TryGetValue(guid, out serverEncounter);
    }

    /// <summary>
    /// Disposes every registered encounter before emptying the dictionary, so cleared encounters
    /// are never left undisposed.
    /// </summary>
    public void ClearServerEncounters()
    {
        foreach (ServerEncounter serverEncounter in this.serverEncountersByGUID.Values)
        {
            serverEncounter.Dispose();
        }
        this.serverEncountersByGUID.Clear();
    }

    /// <summary>
    /// Null is ignored. Dictionary.Add throws ArgumentException on a duplicate EncounterGUID, so an
    /// encounter must be unregistered before its GUID is registered again.
    /// </summary>
    public void Register(ServerEncounter instance)
    {
        if (instance == null)
        {
            return;
        }
        this.serverEncountersByGUID.Add(instance.EncounterGUID, instance);
    }

    /// <summary>
    /// Removes whatever entry holds this instance's EncounterGUID; an unknown GUID or null instance
    /// is a no-op.
    /// </summary>
    public void Unregister(ServerEncounter instance)
    {
        if (instance == null)
        {
            return;
        }
        this.serverEncountersByGUID.Remove(instance.EncounterGUID);
    }

    /// <summary>
    /// Yields the live dictionary values lazily, so calling Register, Unregister or
    /// ClearServerEncounters during enumeration makes MoveNext throw InvalidOperationException.
    /// </summary>
    public IEnumerator<ServerEncounter> GetEnumerator()
    {
        Dictionary<GameEntityGUID, ServerEncounter>.ValueCollection.Enumerator enumerator = this.serverEncountersByGUID.Values.GetEnumerator();
        while (enumerator.MoveNext())
        {
            yield return enumerator.Current;
        }
        yield break;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    #region OrderPreprocessors

    /// <summary>
    /// Every OrderAIClientStateChange is accepted with no checks.
    /// </summary>
    private bool AIClientStateChangePreprocessor(OrderAIClientStateChange order)
    {
        return true;
    }
    
    /// <summary>
    /// EmpireIndexes and VictoryTypes are parallel arrays pairing entry i of each. Every index must
    /// be within Game.Empires, name a MajorEmpire and not be eliminated, and the first failing
    /// entry rejects the order. The victory type values themselves are not checked.
    /// </summary>
    private bool AchieveVictoryPreprocessor(OrderAchieveVictory order)
    {
        if (order.EmpireIndexes == null || order.EmpireIndexes.Length == 0)
        {
            global::Game.LogWarning("Order preprocessor failed because the Empire index array is not valid.", new object[0]);
            return false;
        }
        if (order.VictoryTypes == null || order.VictoryTypes.Length == 0)
        {
            global::Game.LogWarning("Order preprocessor failed because the VictoryTypes array is not valid.", new object[0]);
            return false;
        }
        if (order.EmpireIndexes.Length != order.VictoryTypes.Length)
        {
            global::Game.LogWarning("Order preprocessor failed because the empire index and victory type arrays have different sizes.", new object[0]);
            return false;
        }
        for (int i = 0; i < order.EmpireIndexes.Length; i++)
        {
            if (order.EmpireIndexes[i] < 0 || order.EmpireIndexes[i] >= base.Game.Empires.Length)
            {
                global::Game.LogWarning("Order preprocessor failed because the Empire index is not valid.", new object[0]);
                return false;
            }
            MajorEmpire majorEmpire = base.Game.Empires[order.EmpireIndexes[i]] as MajorEmpire;
            if (majorEmpire == null)
            {
                global::Game.LogWarning("Order preprocessor failed because the Empire#{0} is not a Major empire", new object[]
                {
                    order.EmpireIndexes[i]
                });
                return false;
            }
            if (majorEmpire.HasBeenEliminated)
            {
                global::Game.LogWarning("Order preprocessor failed because the Empire#{0} is already eliminated", new object[]
                {
                    order.EmpireIndexes[i]
                });
                return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// Both indexes must lie within Game.Empires and differ. With four empires, (1, 3) passes,
    /// while (2, 2) and (0, 4) fail. Whether the empires are major or eliminated is not checked.
    /// </summary>
    private bool AddDiplomaticPressurePreprocessor(OrderAddDiplomaticPressure order)
    {
        if (order.FirstEmpireIndex < 0 || order.FirstEmpireIndex >= base.Game.Empires.Length)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid FirstEmpireIndex.", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        if (order.SecondEmpireIndex < 0 || order.SecondEmpireIndex >= base.Game.Empires.Length)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid SecondEmpireIndex.", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        if (order.FirstEmpireIndex == order.SecondEmpireIndex)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Same EmpireIndex.", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// The entity repository is fetched on each call. Every GUID must be valid, found in the
    /// repository and be a Fleet. Duplicate GUIDs are not rejected, and the first bad entry stops
    /// the check.
    /// </summary>
    private bool AddExperienceToFleetsPreprocessor(OrderAddExperienceToFleets order)
    {
        IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (entityRepositoryService == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Network, "The game entity repository cannot be found");
            return false;
        }
        if (order.FleetGUIDs == null || order.FleetGUIDs.Length == 0)
        {
            Diagnostics.LogError(Diagnostics.Flags.Network, "There are no fleets to add experience to");
            return false;
        }
        for (int i = 0; i < order.FleetGUIDs.Length; i++)
        {
            GameEntityGUID gameEntityGUID = order.FleetGUIDs[i];
            if (!gameEntityGUID.IsValid)
            {
                Diagnostics.LogError(Diagnostics.Flags.Network, "The fleet GUID is invalid");
                return false;
            }
            IGameEntity gameEntity;
            if (!entityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
            {
                Diagnostics.LogError(Diagnostics.Flags.Network, "The fleet could not be found in the repository");
                return false;
            }
            Fleet fleet = gameEntity as Fleet;
            if (fleet == null)
            {
                Diagnostics.LogError(Diagnostics.Flags.Network, "The entity with GUID {0} is not a fleet", new object[]
                {
                    gameEntityGUID
                });
                return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// Requires a positive Amount and at least one GUID. Each GUID must resolve through the typed
    /// TryGetValue&lt;Hero&gt;, which rejects entities that are not heroes as well as missing ones.
    /// </summary>
    private bool AddLevelsToHeroesPreprocessor(OrderAddLevelsToHeroes order)
    {
        IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (entityRepositoryService == null)
        {
            global::Game.LogWarning("Preprocessor failed because the game entity repository service is not available", new object[0]);
            return false;
        }
        if (order.HeroGUIDs == null || order.HeroGUIDs.Length == 0)
        {
            global::Game.LogWarning("Preprocessor failed because there are no hero guids", new object[0]);
            return false;
        }
        if (order.Amount <= 0f)
        {
            global::Game.LogWarning("Preprocessor failed because the amount is <= 0", new object[0]);
            return false;
        }
        for (int i = 0; i < order.HeroGUIDs.Length; i++)
        {
            Hero hero;
            if (!entityRepositoryService.TryGetValue<Hero>(order.HeroGUIDs[i], out hero))
            {
                global::Game.LogWarning("Preprocessor failed because the hero#{0} could not be found", new object[]
                {
                    order.HeroGUIDs[i]
                });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// MarkerGUIDs and BoundTargetGUIDs must both be present and the same length, pairing marker i
    /// with target i; two empty arrays pass. EmpireIndexes only has to be non-null, so it may be
    /// empty and its values are not range-checked. The step name must not be empty.
    /// </summary>
    private bool AddQuestMarkersPreprocessor(OrderAddQuestMarkers order)
    {
        if (order.MarkerGUIDs == null || order.BoundTargetGUIDs == null || order.MarkerGUIDs.Length != order.BoundTargetGUIDs.Length)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Network, "The Bound Target GUID is not valid", new object[0]);
            return false;
        }
        if (order.EmpireIndexes == null)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Network, "The empire indexes are null", new object[0]);
            return false;
        }
        if (StaticString.IsNullOrEmpty(order.StepName))
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Network, "The step name is empty", new object[0]);
            return false;
        }
        return true;
    }

    #endregion
}
