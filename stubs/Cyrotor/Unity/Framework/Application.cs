// Stand-in for the Cyrotor framework: the application component (registry, preferences, version, folders, quit).
using System.IO;
using Cyrotor.Unity.Runtime;

namespace Cyrotor.Unity.Framework
{
	public class Application : Manager
	{
		private static ApplicationPreferences preferences = new ApplicationPreferences();
		private static ApplicationVersion version = new ApplicationVersion(1, 0, 0, AccessibilityLevel.Public);

		public Application()
		{
			// A new application does not quit because an earlier one of this process did.
			Application.IsQuitting = false;
		}

		public static Registry Registry
		{
			get { return Cyrotor.Unity.Runtime.Runtime.Registry; }
		}

		public static ApplicationPreferences Preferences
		{
			get { return Application.preferences; }
			set { Application.preferences = value ?? new ApplicationPreferences(); }
		}

		public static ApplicationVersion Version
		{
			get { return Application.version; }
			set { Application.version = value; }
		}

		/// <summary>
		/// The accessibility levels under the name some callers give them.
		/// </summary>
		public static class Versions
		{
			public static class Accessibility
			{
				public const AccessibilityLevel Disabled = AccessibilityLevel.Disabled;

				public const AccessibilityLevel Versus = AccessibilityLevel.Versus;
			}
		}

		public static string TempDirectory
		{
			get
			{
				string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Cyrotor");
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}

				return path;
			}
		}

		public static bool IsQuitting { get; private set; }

		// The file the user's options and preferences last in from one start to the next (none: they don't last).
		public static string PreferencesFilePath { get; set; }

		public static void LoadPreferences()
		{
			if (!string.IsNullOrEmpty(Application.PreferencesFilePath) && System.IO.File.Exists(Application.PreferencesFilePath))
			{
				Application.Registry.LoadFile(Application.PreferencesFilePath);
			}
		}

		public static void SavePreferences()
		{
			if (!string.IsNullOrEmpty(Application.PreferencesFilePath))
			{
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Application.PreferencesFilePath));
				Application.Registry.SaveFile(Application.PreferencesFilePath, "UserOptions/", "Preferences/");
			}
		}

		public static void Quit()
		{
			Application.IsQuitting = true;
			Application.SavePreferences();
		}

		// A new application starts with no services, as in a new process (a host may run one after another in its process).
		protected override void Awake()
		{
			base.Awake();
			Services.Clear();
		}
	}
}
