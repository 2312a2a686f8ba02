// Stand-in for the framework's SerializationVersion attribute: the data version a serializable class writes.
using System;

namespace Cyrotor.Serialization
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
	public sealed class SerializationVersionAttribute : Attribute
	{
		public SerializationVersionAttribute()
		{
		}

		public SerializationVersionAttribute(uint version)
		{
			this.Version = version;
		}

		public uint Version { get; set; }
	}
}
