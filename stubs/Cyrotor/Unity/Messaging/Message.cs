// Stand-in for the Cyrotor framework: base of the messages; the header is the message ID, the rest is what Pack writes.
using System.IO;

namespace Cyrotor.Unity.Messaging
{
	public abstract class Message : IMessage
	{
		protected Message(short id)
		{
			this.ID = id;
		}

		public short ID { get; private set; }

		public byte[] ToBytes()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					this.Pack(writer);
					writer.Flush();
				}

				return stream.ToArray();
			}
		}

		/// <summary>
		/// Reads into this message the bytes another message of the same kind wrote with ToBytes.
		/// </summary>
		public void FromBytes(byte[] bytes)
		{
			using (MemoryStream stream = new MemoryStream(bytes))
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					this.Unpack(reader);
				}
			}
		}

		protected virtual void Pack(BinaryWriter writer)
		{
			writer.Write(this.ID);
		}

		protected virtual void Unpack(BinaryReader reader)
		{
			this.ID = reader.ReadInt16();
		}
	}
}
