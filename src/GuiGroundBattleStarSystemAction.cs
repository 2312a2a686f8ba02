/*
 * Pairs a star-system ground-battle action with the ground battles to show, exposing them through
 * IGroundBattleInfoProvider.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class GuiGroundBattleStarSystemAction : GuiEntityAction, IGroundBattleInfoProvider
{
    public GuiGroundBattleStarSystemAction(EntityActionDefinition entityActionDefinition, ActionCategory category, List<GuiGroundBattle> guiGroundBattles)
        : base(entityActionDefinition, category)
    {
        // Null when the definition is not a GroundBattleStarSystemActionDefinition.
        this.ActionDefinition = entityActionDefinition as GroundBattleStarSystemActionDefinition;
        // The list is kept as given.
        this.GuiGroundBattles = guiGroundBattles;
    }

    public List<GuiGroundBattle> GuiGroundBattles { get; private set; }

    public GroundBattleStarSystemActionDefinition ActionDefinition { get; private set; }
}
