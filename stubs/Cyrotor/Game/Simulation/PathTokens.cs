// Stand-in for the framework's tokens of one simulation path step ("A,B" -> the interned handles of A and B).
namespace Cyrotor.Unity.Simulation
{
	using System;

	public class PathTokens
	{
		private readonly int[] handles;

		private readonly byte[] classBits;

		public PathTokens(string step)
		{
			string[] names = (step ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			this.handles = new int[names.Length];
			this.classBits = new byte[(names.Length + 7) / 8];
			for (int index = 0; index < names.Length; index++)
			{
				string name = names[index].Trim().TrimStart('#');
				this.handles[index] = new StaticString(name).Handle;
				if (name.StartsWith("Class", StringComparison.Ordinal))
				{
					this.classBits[index >> 3] |= (byte)(1 << (index & 7));
				}
			}
		}

		public int Length
		{
			get
			{
				return this.handles.Length;
			}
		}

		public int this[int index]
		{
			get
			{
				return this.handles[index];
			}
		}

		/// <summary>
		/// Whether the token at byteIndex * 8 + bit names a class ("Class..." descriptor type).
		/// </summary>
		public bool GetClassBit(int bit, int byteIndex)
		{
			return byteIndex >= 0 && byteIndex < this.classBits.Length && (this.classBits[byteIndex] & (1 << bit)) != 0;
		}
	}
}
