// Stand-in for the Cyrotor framework: a curve from a data file, read by straight lines between its keys.
using System;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Framework
{
	public class AnimationCurve : DatatableElement
	{
		[XmlElement("Key")]
		public Key[] Keys { get; set; }

		public float Evaluate(float time)
		{
			if (this.Keys == null || this.Keys.Length == 0)
			{
				return 0f;
			}

			Key[] keys = (Key[])this.Keys.Clone();
			Array.Sort(keys, (a, b) => a.Time.CompareTo(b.Time));
			if (time <= keys[0].Time)
			{
				return keys[0].Value;
			}

			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].Time)
				{
					float span = keys[i].Time - keys[i - 1].Time;
					float ratio = span > 0f ? (time - keys[i - 1].Time) / span : 1f;
					return keys[i - 1].Value + ((keys[i].Value - keys[i - 1].Value) * ratio);
				}
			}

			return keys[keys.Length - 1].Value;
		}

		public class Key
		{
			[XmlAttribute("Time")]
			public float Time { get; set; }

			[XmlAttribute("Value")]
			public float Value { get; set; }
		}
	}
}
