// Stand-in for the framework's Diagnostics.Progress and MultiplayerProgress: the loading progress that loading screens show.
using System;
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor
{
	public static partial class Diagnostics
	{
		public static class Progress
		{
			public static event EventHandler ProgressChange;

			public static bool IsProgressing { get; private set; }

			public static float Current { get; private set; }

			public static string Caption { get; private set; }

			public static string Message { get; private set; }

			public static void SetProgress(float current, string caption, string message)
			{
				Progress.IsProgressing = current < 1f;
				Progress.Current = current;
				Progress.Caption = caption;
				Progress.Message = message;
				EventHandler handler = Progress.ProgressChange;
				if (handler != null)
				{
					handler(null, EventArgs.Empty);
				}
			}
		}

		public static class MultiplayerProgress
		{
			private static readonly List<UserProgress> Users = new List<UserProgress>();

			public static event Action<SteamID, int, string> ProgressChange;

			public static UserProgress[] UserProgresses
			{
				get
				{
					lock (MultiplayerProgress.Users)
					{
						return MultiplayerProgress.Users.ToArray();
					}
				}
			}

			public static void SetProgress(SteamID steamIDUser, int empireIndex, string status)
			{
				lock (MultiplayerProgress.Users)
				{
					UserProgress userProgress = MultiplayerProgress.Users.Find(item => item.SteamIDUser == steamIDUser);
					if (userProgress == null)
					{
						userProgress = new UserProgress { SteamIDUser = steamIDUser };
						MultiplayerProgress.Users.Add(userProgress);
					}

					userProgress.EmpireIndex = empireIndex;
					userProgress.Status = status;
				}

				Action<SteamID, int, string> handler = MultiplayerProgress.ProgressChange;
				if (handler != null)
				{
					handler(steamIDUser, empireIndex, status);
				}
			}

			public class UserProgress
			{
				public SteamID SteamIDUser { get; set; }

				public int EmpireIndex { get; set; }

				public string Status { get; set; }
			}
		}
	}
}
