// Stand-in for the framework's game entity identifier: a ulong, zero meaning "no entity".
namespace Cyrotor.Unity.Game
{
	using System;

	[Serializable]
	public struct GameEntityGUID : IComparable<GameEntityGUID>, IEquatable<GameEntityGUID>
	{
		public static readonly GameEntityGUID Zero = new GameEntityGUID(0UL);

		private readonly ulong value;

		public GameEntityGUID(ulong value)
		{
			this.value = value;
		}

		public bool IsValid
		{
			get
			{
				return this.value != 0UL;
			}
		}

		// The low 32 bits of the identifier.
		public int ToInt32(IFormatProvider provider)
		{
			return unchecked((int)this.value);
		}

		public static implicit operator ulong(GameEntityGUID guid)
		{
			return guid.value;
		}

		public static implicit operator GameEntityGUID(ulong value)
		{
			return new GameEntityGUID(value);
		}

		public static bool operator ==(GameEntityGUID left, GameEntityGUID right)
		{
			return left.value == right.value;
		}

		public static bool operator !=(GameEntityGUID left, GameEntityGUID right)
		{
			return left.value != right.value;
		}

		public static bool operator <(GameEntityGUID left, GameEntityGUID right)
		{
			return left.value < right.value;
		}

		public static bool operator >(GameEntityGUID left, GameEntityGUID right)
		{
			return left.value > right.value;
		}

		/// <summary>
		/// Parses a GUID written by ToString; text that isn't a number gives Zero.
		/// </summary>
		public GameEntityGUID ConvertFromString(string text)
		{
			ulong value;
			return ulong.TryParse(text, out value) ? new GameEntityGUID(value) : GameEntityGUID.Zero;
		}

		public int CompareTo(GameEntityGUID other)
		{
			return this.value.CompareTo(other.value);
		}

		public bool Equals(GameEntityGUID other)
		{
			return this.value == other.value;
		}

		public override bool Equals(object obj)
		{
			return obj is GameEntityGUID && ((GameEntityGUID)obj).value == this.value;
		}

		public override int GetHashCode()
		{
			return this.value.GetHashCode();
		}

		public int ToInt()
		{
			return (int)this.value;
		}

		public override string ToString()
		{
			return this.value.ToString();
		}
	}
}
