// Stand-in for the framework's Steamworks SteamID: a 64-bit Steam account id, with no connection to Steam.
using System;

namespace Cyrotor.Interop.Steamworks
{
	public sealed class SteamID : IEquatable<SteamID>
	{
		public static readonly SteamID Zero = new SteamID(0UL);

		private readonly ulong value;

		public SteamID(ulong value)
		{
			this.value = value;
		}

		public uint AccountID
		{
			get
			{
				return (uint)(this.value & 0xFFFFFFFFUL);
			}
		}

		public bool IsValid
		{
			get
			{
				// In this stub only zero is invalid, whereas Steamworks' CSteamID.IsValid also
				// checks the account type and universe bits.
				return this.value != 0UL;
			}
		}

		public static explicit operator ulong(SteamID steamID)
		{
			return steamID is null ? 0UL : steamID.value;
		}

		public static explicit operator SteamID(ulong value)
		{
			return new SteamID(value);
		}

		public static bool operator ==(SteamID left, SteamID right)
		{
			return (left is null ? 0UL : left.value) == (right is null ? 0UL : right.value) && (left is null) == (right is null);
		}

		public static bool operator !=(SteamID left, SteamID right)
		{
			return !(left == right);
		}

		public bool Equals(SteamID other)
		{
			return !(other is null) && this.value == other.value;
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as SteamID);
		}

		public override int GetHashCode()
		{
			return this.value.GetHashCode();
		}

		public override string ToString()
		{
			return this.value.ToString();
		}
	}
}
