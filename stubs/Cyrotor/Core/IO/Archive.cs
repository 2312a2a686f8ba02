// Stand-in for the framework's Archive: the named binary entries of a saved game, kept in memory.
using System.Collections.Generic;
using System.IO;

namespace Cyrotor.IO
{
	public class Archive
	{
		private readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();

		public void Add(string name, MemoryStream stream)
		{
			this.entries[name] = stream == null ? new byte[0] : stream.ToArray();
		}

		public bool TryGet(string name, out MemoryStream stream)
		{
			byte[] data;
			if (name == null || !this.entries.TryGetValue(name, out data))
			{
				stream = null;
				return false;
			}

			stream = new MemoryStream(data, false);
			return true;
		}
	}
}
