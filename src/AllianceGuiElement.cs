using Cyrotor.Unity.Gui;

/// <summary>
/// The name and look an alliance takes when it is created.
/// </summary>
public class AllianceGuiElement : ExtendedGuiElement
{
}
