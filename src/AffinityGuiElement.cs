using Cyrotor.Unity.Gui;

/// <summary>
/// Gui data of a faction affinity: its icons and model.
/// </summary>
public class AffinityGuiElement : ExtendedGuiElement
{
}
