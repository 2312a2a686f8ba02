/*
 * A modal window with no members beyond its GuiModalWindow base.
 */
using Cyrotor.Unity.Gui;

public class MessageBoxWindow : GuiModalWindow
{
}
