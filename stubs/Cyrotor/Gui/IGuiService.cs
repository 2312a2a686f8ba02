// Stand-in for the framework's GUI service: returns, shows and hides windows by type.
namespace Cyrotor.Unity.Gui
{
	public interface IGuiService
	{
		bool Loaded
		{
			get;
		}

		bool UseDirtyFlag
		{
			get;
		}

		bool DebugMode
		{
			get;
		}

		bool DebugFullControlEnabled
		{
			get;
		}

		T GetWindow<T>(bool creates = true) where T : GuiWindow;

		GuiWindow GetWindow(string windowName);

		void ShowWindow<T>(bool instant = false) where T : GuiWindow;

		void ShowWindow(GuiWindow window, bool instant = false);

		void HideWindow<T>(bool instant = false) where T : GuiWindow;

		void HideWindow(GuiWindow window, bool instant = false, bool notify = true);

		void HideWindow(string windowName, bool instant = false);

		AgeModifierSetTemplate FindModifierSetTemplate(StaticString templateName);
	}
}
