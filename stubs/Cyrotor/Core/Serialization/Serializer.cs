// Stand-in for the framework's Serializer: the direction a serialization pass runs in.
namespace Cyrotor.Serialization
{
	public abstract class Serializer
	{
		public enum SerializationMode
		{
			Read,
			Write,
			Load = Read,
			LoadFromStore = Read,
			LoadGame = Read,
			Reader = Read,
			Reading = Read,
		}
	}
}
