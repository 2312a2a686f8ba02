// Stand-in for the framework's SerializableVector3: a Vector3 that XML and the serializers can write.
using System.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Serialization
{
	public struct SerializableVector3
	{
		public SerializableVector3(Vector3 vector)
		{
			this.X = vector.x;
			this.Y = vector.y;
			this.Z = vector.z;
		}

		[XmlAttribute("X")]
		public float X { get; set; }

		[XmlAttribute("Y")]
		public float Y { get; set; }

		[XmlAttribute("Z")]
		public float Z { get; set; }

		public static implicit operator Vector3(SerializableVector3 value)
		{
			return new Vector3(value.X, value.Y, value.Z);
		}

		public static implicit operator SerializableVector3(Vector3 value)
		{
			return new SerializableVector3(value);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", this.X, this.Y, this.Z);
		}
	}
}
