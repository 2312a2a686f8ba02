/*
 * Reuses the simple label panel but sets visibility from the content argument after the base Bind.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureSkillPrerequisites : PanelFeatureSimple
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		base.AgeTransform.Visible = !string.IsNullOrEmpty(content);
	}
}
