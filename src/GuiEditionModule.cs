using System.Collections.Generic;

/// <summary>
/// A module offered in the ship design editor, with the reasons (if any) it can't be fitted.
/// </summary>
public class GuiEditionModule : GuiWrapper
{
	public GuiEditionModule(ModuleDefinition moduleDefinition) : base(moduleDefinition.Name)
	{
		this.ModuleDefinition = moduleDefinition;
		this.FailureInfos = new List<FailureInfo>();
	}

	public ModuleDefinition ModuleDefinition { get; private set; }

	public List<FailureInfo> FailureInfos { get; private set; }
}
