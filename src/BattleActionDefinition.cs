using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// An action a battle entity (a module, a citadel, a play) may trigger during an encounter.
/// </summary>
public class BattleActionDefinition : DatatableElement
{
}
