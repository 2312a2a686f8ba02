// Stand-in for the Cyrotor framework: achievements and statistics kept in memory; Steam does not run here, so
// loading them asks this memory, which answers at once.
using System.Collections.Generic;

namespace Cyrotor.Unity.Framework
{
	public class SteamAchievementManager : Manager
	{
		private readonly HashSet<string> achievements = new HashSet<string>();
		private readonly Dictionary<string, float> statistics = new Dictionary<string, float>();

		public bool IsDisabled { get; set; }

		public bool SteamStatsAndAchievementsRequested { get; protected set; }

		public bool SteamStatsAndAchievementsReceived { get; protected set; }

		public int CommitCount { get; private set; }

		public virtual void Load()
		{
			this.SteamStatsAndAchievementsRequested = true;
			this.SteamStatsAndAchievementsReceived = true;
		}

		public bool GetAchievement(string name)
		{
			return this.achievements.Contains(name);
		}

		public void SetAchievement(string name)
		{
			if (!this.IsDisabled && this.achievements.Add(name))
			{
				Diagnostics.Log("Achievement unlocked: {0}.", name);
			}
		}

		public float GetStatisticValue(string name)
		{
			float value;
			this.statistics.TryGetValue(name, out value);
			return value;
		}

		public void SetStatisticValue(string name, float value, bool sendToServer = false)
		{
			if (!this.IsDisabled)
			{
				this.statistics[name] = value;
				if (sendToServer)
				{
					this.Commit();
				}
			}
		}

		public void AddToStatistic(string name, float value)
		{
			this.SetStatisticValue(name, this.GetStatisticValue(name) + value);
		}

		public void IncrementStatistic(string name)
		{
			this.AddToStatistic(name, 1f);
		}

		public void Commit()
		{
			this.CommitCount++;
		}
	}
}
