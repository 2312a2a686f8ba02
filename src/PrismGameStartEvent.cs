/*
 * Builds a game-start record for one empire. After the base fill it copies lobby settings from the
 * current session, the faction's affinity and custom flag, and the major-empire count, then scans
 * the loaded runtime modules to decide whether the game counts as modded. The fields are
 * serialized under their JsonProperty keys. They keep their defaults unless Game and Empire are
 * both set, and the session and runtime blocks each fill only their own fields.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Newtonsoft.Json;
using UnityEngine;

public class PrismGameStartEvent : PrismGameEvent
{
    /// <summary>
    /// Hides the base Id with this event's own identifier, which the constructor copies into
    /// EventID.
    /// </summary>
    public new static readonly StaticString Id = "5.03.06";
    public new static readonly StaticString Name = "Game Start";

    [JsonProperty("gameDifficulty")] public string GameDifficulty;

    [JsonProperty("factionAffinity")] public string FactionAffinity;

    [JsonProperty("customFaction")] public string CustomFaction;

    [JsonProperty("playerCount")] public int PlayerCount;

    [JsonProperty("galaxySize")] public string GalaxySize;

    [JsonProperty("galaxyShape")] public string GalaxyShape;

    [JsonProperty("gameSpeed")] public string GameSpeed;

    [JsonProperty("tutorialDifficulty")] public string TutorialDifficulty;

    [JsonProperty("sessionMode")] public string SessionMode;

    [JsonProperty("isNewGame")] public string IsNewGame;

    [JsonProperty("isAutoTest")] public string IsAutoTest;

    [JsonProperty("IsModded")] public string IsModded;


    public PrismGameStartEvent()
    {
        EventID = Id;
        EventName = Name;
    }


    public override IEnumerator FillCoroutine()
    {
        // The base fill runs first, and the fields below are set only after it finishes.
        yield return base.FillCoroutine();

        if (Game != null && Empire != null)
        {
            ISessionService sessionService = Services.GetService<ISessionService>();
            if (sessionService != null && sessionService.Session != null)
            {
                // Lobby values are read through the concrete Session type, and each setting is
                // stored as the string it returns.
                Session session = sessionService.Session as Session;

                GameDifficulty = session.GetLobbyData(LobbyData.GameSettings.GameDifficulty);

                FactionAffinity = Empire.Faction.Affinity.Name;

                // bool.ToString yields "True" or "False", so this field and IsAutoTest hold those
                // words rather than JSON booleans.
                CustomFaction = Empire.Faction.IsCustom.ToString();

                PlayerCount = Game.MajorEmpiresCount;

                GalaxySize = session.GetLobbyData(LobbyData.WorldSettings.GalaxySize);

                GalaxyShape = session.GetLobbyData(LobbyData.WorldSettings.GalaxyShape);

                GameSpeed = session.GetLobbyData(LobbyData.GameSettings.GameSpeed);

                TutorialDifficulty = GameManager.GameplayOptionsService.TutorialMode;

                SessionMode = session.GetLobbyData(Cyrotor.Unity.Session.LobbyData.SessionMode);

                // Read as a bool with false passed as the fallback, then turned into "True" or
                // "False".
                IsAutoTest = session.GetLobbyData<bool>(Cyrotor.Unity.Session.LobbyData.IsAutotest, false).ToString();
            }

            IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
            if (runtimeService != null && runtimeService.Runtime != null && runtimeService.Runtime.Configuration != null)
            {
                // Starts at "False", and the loop can only raise it to "True", never reset it, so
                // one gameplay-modifying module is enough; for example, vanilla plus a module with
                // plugins and ModifiesGameplay set gives "True".
                IsModded = false.ToString();

                for (int i = 0; i < runtimeService.Runtime.RuntimeModules.Count; i++)
                {
                    global::Cyrotor.Unity.Runtime.RuntimeModule runtimeModule = runtimeService.Runtime.RuntimeModules[i];
                    // The standalone module named as the vanilla one is skipped, as is any module
                    // with null Plugins, so neither can mark the game modded.
                    if (runtimeModule.Type == RuntimeModuleType.Standalone && runtimeModule.Name == runtimeService.VanillaModuleName)
                    {
                        continue;
                    }
                    if (runtimeModule.Plugins == null)
                    {
                        continue;
                    }
                    if (runtimeModule.ModifiesGameplay)
                    {
                        IsModded = true.ToString();
                    }
                }
            }
        }

        yield break;
    }
}
