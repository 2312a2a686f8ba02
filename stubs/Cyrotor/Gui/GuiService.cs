// Stand-in for the framework's GUI service: windows are created on demand as components (their prefab's widgets blank), kept by type, shown and hidden in memory.
namespace Cyrotor.Unity.Gui
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class GuiService : IGuiService, IGuiTooltipDelayProvider
	{
		private readonly Dictionary<Type, GuiWindow> windows = new Dictionary<Type, GuiWindow>();
		private readonly Dictionary<string, AgeModifierSetTemplate> modifierSetTemplates = new Dictionary<string, AgeModifierSetTemplate>();

		public event Action<GuiWindow> WindowCreated;

		public bool Loaded { get; set; } = true;

		// The object the created windows go under, so that the engine runs them.
		public Transform Parent { get; set; }

		public bool UseDirtyFlag { get; set; } = true;

		public bool DebugMode { get; set; }

		public bool DebugFullControlEnabled { get; set; }

		public float TooltipDelay { get; set; } = 0.5f;

		public IEnumerable<GuiWindow> Windows
		{
			get
			{
				return this.windows.Values;
			}
		}

		public void AddWindow(GuiWindow window)
		{
			this.windows[window.GetType()] = window;
		}

		public void AddModifierSetTemplate(string name, AgeModifierSetTemplate template)
		{
			this.modifierSetTemplates[name] = template;
		}

		public T GetWindow<T>(bool creates = true) where T : GuiWindow
		{
			GuiWindow window;
			if (this.windows.TryGetValue(typeof(T), out window))
			{
				return (T)window;
			}

			foreach (GuiWindow candidate in this.windows.Values)
			{
				if (candidate is T)
				{
					return (T)candidate;
				}
			}

			if (!creates || typeof(T).IsAbstract)
			{
				return null;
			}

			GameObject gameObject = new GameObject(typeof(T).Name);
			gameObject.transform.parent = this.Parent;
			gameObject.AddComponent<AgeTransform>();
			gameObject.AddComponent<AgeTooltip>();
			T created = gameObject.AddComponent<T>();
			created.AgeTransform.Visible = false;
			GuiPrefab.Fill(created);
			GuiPrefab.Awake(created);
			this.windows[typeof(T)] = created;
			created.LoadWindow();
			if (this.WindowCreated != null)
			{
				this.WindowCreated(created);
			}

			return created;
		}

		public GuiWindow GetWindow(string windowName)
		{
			foreach (GuiWindow window in this.windows.Values)
			{
				if (window.GetType().Name == windowName)
				{
					return window;
				}
			}

			// Every window of the GUI is there once it is loaded: a window not made yet is made now.
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(windowName, false);
				if (type != null && typeof(GuiWindow).IsAssignableFrom(type) && !type.IsAbstract)
				{
					return (GuiWindow)typeof(GuiService).GetMethod("GetWindow", new Type[] { typeof(bool) }).MakeGenericMethod(type).Invoke(this, new object[] { true });
				}
			}

			return null;
		}

		public void ShowWindow<T>(bool instant = false) where T : GuiWindow
		{
			this.ShowWindow(this.GetWindow<T>(true), instant);
		}

		public void ShowWindow(GuiWindow window, bool instant = false)
		{
			if (window != null)
			{
				this.AddWindow(window);
				window.Show(instant);
			}
		}

		public void HideWindow<T>(bool instant = false) where T : GuiWindow
		{
			this.HideWindow(this.GetWindow<T>(false), instant, true);
		}

		public void HideWindow(GuiWindow window, bool instant = false, bool notify = true)
		{
			if (window != null && (window.Shown || window.Showing))
			{
				window.Hide(instant);
			}
		}

		public void HideWindow(string windowName, bool instant = false)
		{
			this.HideWindow(this.GetWindow(windowName), instant, true);
		}

		public AgeModifierSetTemplate FindModifierSetTemplate(StaticString templateName)
		{
			AgeModifierSetTemplate template;
			if (templateName != null && this.modifierSetTemplates.TryGetValue(templateName.ToString(), out template))
			{
				return template;
			}

			return null;
		}
	}
}
