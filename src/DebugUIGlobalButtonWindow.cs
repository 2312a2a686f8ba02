/*
 * Debug hotkeys that move local control to another empire. HandleInput maps the twelve
 * DebugSwitchToEmpire0–11 actions to empire indices 0–11 and consumes them. DoSwitchToEmpireAction
 * looks the empire up by index and acts only on a major empire that has a client player
 * controller. It makes the current player's empire headless, makes the chosen one graphical and
 * activates its client controller.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;

public class DebugUIGlobalButtonWindow : GuiWindow, IInputHandler
{
    public bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.DebugSwitchToEmpire0)
        {
            DoSwitchToEmpireAction(0);
            return true;
        }
        if (inputAction == InputAction.DebugSwitchToEmpire1)
        {
            DoSwitchToEmpireAction(1);
            return true;
        }
        if (inputAction == InputAction.DebugSwitchToEmpire2)
        {
            DoSwitchToEmpireAction(2);
            return true;
        }
        if (inputAction == InputAction.DebugSwitchToEmpire3)
        {
            DoSwitchToEmpireAction(3);
            return true;
        }
        if (inputAction == InputAction.DebugSwitchToEmpire4)
        {
            DoSwitchToEmpireAction(4);
            return true;
        }
        if (inputAction == InputAction.DebugSwitchToEmpire5)
        {
            DoSwitchToEmpireAction(5);
            return true;
        }
        if (inputAction == InputAction.DebugSwitchToEmpire6)
        {
            DoSwitchToEmpireAction(6);
            return true;
        }
        if (inputAction == InputAction.DebugSwitchToEmpire7)
        {
            DoSwitchToEmpireAction(7);
            return true;
        }
        if (inputAction == InputAction.DebugSwitchToEmpire8)
        {
            DoSwitchToEmpireAction(8);
            return true;
        }
        if (inputAction == InputAction.DebugSwitchToEmpire9)
        {
            DoSwitchToEmpireAction(9);
            return true;
        }
        if (inputAction == InputAction.DebugSwitchToEmpire10)
        {
            DoSwitchToEmpireAction(10);
            return true;
        }
        if (inputAction == InputAction.DebugSwitchToEmpire11)
        {
            DoSwitchToEmpireAction(11);
            return true;
        }
        // Actions that are not switch hotkeys are left for other handlers.
        return false;
    }

    /// <summary>
    /// Array.Find returns the first empire with that index, and the as-cast yields null for one
    /// that is not a major empire, so nothing changes then (e.g. index 3 belonging to a minor
    /// empire).
    /// </summary>
    private void DoSwitchToEmpireAction(int empireIndex)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Gui.Assert(gameService != null);

        Game game = gameService.Game as Game;
        if (game != null && game.Empires != null)
        {
            MajorEmpire foundEmpire = Array.Find(
                game.Empires, 
                delegate(Empire match) {
                    return match.Index == empireIndex;
                }) as MajorEmpire;

            if (foundEmpire != null && foundEmpire.PlayerControllers.Client != null)
            {
                // Old empire now become headless
                MajorEmpire oldPlayerEmpire = (MajorEmpire)Gui.PlayerEmpire;
                // The old empire is made headless before the new one is made graphical. Switching
                // to the empire already in control therefore ends with it graphical again.
                oldPlayerEmpire.Player.Type = PlayerType.Headless;

                // Handle new empire
                foundEmpire.Player.Type = PlayerType.Graphical;
                IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
                Gui.Assert(playerControllerRepositoryService != null);
                playerControllerRepositoryService.SetActivePlayerController(foundEmpire.PlayerControllers.Client);
            }
        }
    }
}
