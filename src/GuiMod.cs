using System.Text;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;

/// <summary>
/// Wraps a mod (a runtime module) for the GUI.
/// </summary>
public class GuiMod : GuiWrapper
{
	public GuiMod(RuntimeModule runtimeModule) : base(runtimeModule.Name)
	{
		this.RuntimeModule = runtimeModule;
	}

	public RuntimeModule RuntimeModule { get; private set; }

	/// <summary>
	/// The modules the runtime runs, joined by the separator; the vanilla module only when asked.
	/// </summary>
	public static string FormatActiveMods(string separator, bool includeVanilla)
	{
		IRuntimeService service = Services.GetService<IRuntimeService>();
		if (service == null || service.Runtime == null || service.Runtime.Configuration == null)
		{
			return string.Empty;
		}

		StringBuilder text = new StringBuilder();
		for (int i = 0; i < service.Runtime.Configuration.Length; i++)
		{
			string moduleName = service.Runtime.Configuration[i].ModuleName;
			if (!includeVanilla && moduleName == service.VanillaModuleName)
			{
				continue;
			}

			if (text.Length > 0)
			{
				text.Append(separator);
			}

			GuiMod guiMod = Gui.GuiWrapperProviderService.GetGuiMod(moduleName);
			text.Append(guiMod != null && !string.IsNullOrEmpty(guiMod.Title) ? guiMod.Title : moduleName);
		}

		return text.ToString();
	}
}
