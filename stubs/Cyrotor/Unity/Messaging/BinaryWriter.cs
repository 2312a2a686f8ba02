// Stand-in for the Cyrotor framework: the writer a message packs itself into.
using System.IO;

namespace Cyrotor.Unity.Messaging
{
	public class BinaryWriter : System.IO.BinaryWriter
	{
		public BinaryWriter(Stream output)
			: base(output)
		{
		}
	}
}
