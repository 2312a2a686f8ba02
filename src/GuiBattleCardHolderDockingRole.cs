/// <summary>
/// The part a battle card holder plays in a docking; the holders only pass it on to their Docked
/// listeners, and no role is named anywhere yet.
/// </summary>
public enum GuiBattleCardHolderDockingRole
{
}
