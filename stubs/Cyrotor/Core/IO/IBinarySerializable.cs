// Stand-in for the framework's IBinarySerializable: an object that writes itself to and reads itself from a binary stream.
using System.IO;

namespace Cyrotor.IO
{
	public interface IBinarySerializable
	{
		void Serialize(BinaryWriter writer);

		void Deserialize(BinaryReader reader);
	}
}
