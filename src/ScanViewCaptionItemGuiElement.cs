/*
 * Caption item data that adds nothing to extended GUI data; caption groups look it up by name.
 */
using Cyrotor.Unity.Gui;

public class ScanViewCaptionItemGuiElement : ExtendedGuiElement
{
}
