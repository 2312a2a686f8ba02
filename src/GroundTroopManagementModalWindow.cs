/// <summary>
/// The window where the player spreads the empire's manpower over the ground troop types and buys
/// their upgrades; its panels (GroundTroopRepartiter, GroundTroopUpgradeList) do the work.
/// </summary>
public class GroundTroopManagementModalWindow : GuiModalWindow
{
}
