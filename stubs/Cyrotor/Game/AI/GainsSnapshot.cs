// Stand-in for the AI module's gains record: named gains with tags, queried by name, tag or capability.
namespace Cyrotor.AI.Common.DataStructure
{
	using System;
	using System.Collections.Generic;

	public class GainsSnapshot
	{
		public const string CapabilityGainName = "Capability";

		public GainsSnapshot()
		{
			this.Gains = new List<Gain>();
		}

		public List<Gain> Gains { get; private set; }

		/// <summary>
		/// Records a gain; with unique set, a gain with the same name and tags is not recorded twice.
		/// </summary>
		public void Add(string name, bool inverted, string[] tags, bool unique)
		{
			tags = tags ?? new string[0];
			if (unique && this.Gains.Exists(gain => gain.Name == name && gain.Inverted == inverted && GainsSnapshot.SameTags(gain.Tags, tags)))
			{
				return;
			}

			this.Gains.Add(new Gain(name, inverted, tags));
		}

		public bool HasCapability(string capability)
		{
			return this.HasGain(GainsSnapshot.CapabilityGainName, capability);
		}

		public bool HasGain(string name, params string[] tags)
		{
			return this.Gains.Exists(gain => gain.Name == name && Array.TrueForAll(tags ?? new string[0], tag => Array.IndexOf(gain.Tags, tag) >= 0));
		}

		private static bool SameTags(string[] left, string[] right)
		{
			if (left.Length != right.Length)
			{
				return false;
			}

			for (int index = 0; index < left.Length; index++)
			{
				if (left[index] != right[index])
				{
					return false;
				}
			}

			return true;
		}

		public class Gain
		{
			public Gain(string name, bool inverted, string[] tags)
			{
				this.Name = name;
				this.Inverted = inverted;
				this.Tags = tags;
			}

			public bool Inverted { get; private set; }

			public string Name { get; private set; }

			public string[] Tags { get; private set; }
		}
	}
}
