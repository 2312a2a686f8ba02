// Stand-in for the Cyrotor framework: the reader a message unpacks itself from.
using System.IO;

namespace Cyrotor.Unity.Messaging
{
	public class BinaryReader : System.IO.BinaryReader
	{
		public BinaryReader(Stream input)
			: base(input)
		{
		}
	}
}
